// Stand-in for the CA's directory server: answers LDAP bind, search (the CRLs of its folder) and the OCSP extended operation on 127.0.0.1:62222.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace LdapServer
{
    class Program
    {
        static string folder;
        static AsymmetricCipherKeyPair key;

        static void Main(string[] args)
        {
            folder = args.Length > 0 ? args[0] : ".";
            var keyGenerator = new ECKeyPairGenerator("ECGOST3410");
            keyGenerator.Init(new ECKeyGenerationParameters(CryptoProObjectIdentifiers.GostR3410x2001CryptoProA, new SecureRandom()));
            key = keyGenerator.GenerateKeyPair();
            var listener = new TcpListener(IPAddress.Loopback, 62222);
            listener.Start();
            while (true)
            {
                using var client = listener.AcceptTcpClient();
                try
                {
                    Serve(client.GetStream());
                }
                catch (IOException)
                {
                }
            }
        }

        static void Serve(NetworkStream stream)
        {
            var input = new Asn1InputStream(stream);
            while (input.ReadObject() is Asn1Sequence message && message[1] is Asn1TaggedObject { TagNo: not 2 } operation)
            {
                var request = (Asn1Sequence)operation.GetBaseUniversal(false, Asn1Tags.Sequence);
                foreach (var (tag, body) in Answer(operation.TagNo, request))
                {
                    stream.Write(new DerSequence(message[0], new DerTaggedObject(false, Asn1Tags.Application, tag, body)).GetEncoded());
                }
            }
        }

        static IEnumerable<(int, Asn1Encodable)> Answer(int operation, Asn1Sequence request)
        {
            // Every bind succeeds without the name or password being read, whereas an RFC 4511
            // server rejects wrong credentials.
            if (operation == 0)
            {
                yield return (1, Result());
            }
            else if (operation == 3)
            {
                // Scope, filter and attribute list go unread: each CRL file whose issuer equals
                // the base DN is sent whole, whereas an RFC 4511 server applies the filter.
                var baseDn = (Asn1OctetString)request[0];
                var issuer = new X509Name(Encoding.UTF8.GetString(baseDn.GetOctets()));
                foreach (var crl in Crls())
                {
                    if (crl.IssuerDN.Equivalent(issuer))
                    {
                        var attribute = new DerSequence(new DerOctetString(Encoding.UTF8.GetBytes("certificateRevocationList")), new DerSet(new DerOctetString(crl.GetEncoded())));
                        yield return (4, new DerSequence(baseDn, new DerSequence(attribute)));
                    }
                }
                yield return (5, Result());
            }
            else if (operation == 23)
            {
                byte[] response = Ocsp(Asn1OctetString.GetInstance((Asn1TaggedObject)request[1], false).GetOctets());
                yield return (24, Result(new DerTaggedObject(false, 11, new DerOctetString(response))));
            }
        }

        static IEnumerable<X509Crl> Crls() => Directory.GetFiles(folder, "*.crl").Select(file => new X509Crl(File.ReadAllBytes(file)));

        static byte[] Ocsp(byte[] request)
        {
            var generator = new BasicOcspRespGenerator(key.Public);
            foreach (var single in new OcspReq(request).GetRequestList())
            {
                generator.AddResponse(single.GetCertID(), Status(single.GetCertID().SerialNumber));
            }
            var basic = generator.Generate(new Asn1SignatureFactory("GOST3411WITHECGOST3410", key.Private), null, DateTime.UtcNow);
            return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, basic).GetEncoded();
        }

        /// <summary>
        /// Matches only the serial, across every CRL in the folder; the CertID's issuer hashes go
        /// unchecked, unlike RFC 6960.
        /// </summary>
        static CertificateStatus Status(BigInteger serialNumber)
        {
            var entry = Crls().Select(crl => crl.GetRevokedCertificate(serialNumber)).FirstOrDefault(revoked => revoked != null);
            if (entry == null) return CertificateStatus.Good;
            var reason = entry.GetExtensionValue(X509Extensions.ReasonCode);
            return new RevokedStatus(entry.RevocationDate, reason == null ? CrlReason.Unspecified : DerEnumerated.GetInstance(Asn1Object.FromByteArray(reason.GetOctets())).IntValueExact);
        }

        static DerSequence Result(params Asn1Encodable[] rest) =>
            new(new Asn1Encodable[] { new DerEnumerated(0), DerOctetString.Empty, DerOctetString.Empty }.Concat(rest).ToArray());
    }
}
