// Stand-in for the CA's directory server: answers LDAP bind and search (the CRLs of its folder) on 127.0.0.1:62222.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;

namespace LdapServer
{
    class Program
    {
        static string folder;

        static void Main(string[] args)
        {
            folder = args.Length > 0 ? args[0] : ".";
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
            if (operation == 0)
            {
                yield return (1, Result());
            }
            else if (operation == 3)
            {
                var baseDn = (Asn1OctetString)request[0];
                foreach (var file in Directory.GetFiles(folder, "*.crl"))
                {
                    var crl = new X509Crl(File.ReadAllBytes(file));
                    if (crl.IssuerDN.Equivalent(new X509Name(Encoding.UTF8.GetString(baseDn.GetOctets()))))
                    {
                        var attribute = new DerSequence(new DerOctetString(Encoding.UTF8.GetBytes("certificateRevocationList")), new DerSet(new DerOctetString(crl.GetEncoded())));
                        yield return (4, new DerSequence(baseDn, new DerSequence(attribute)));
                    }
                }
                yield return (5, Result());
            }
        }

        static DerSequence Result(params Asn1Encodable[] rest) =>
            new(new Asn1Encodable[] { new DerEnumerated(0), DerOctetString.Empty, DerOctetString.Empty }.Concat(rest).ToArray());
    }
}
