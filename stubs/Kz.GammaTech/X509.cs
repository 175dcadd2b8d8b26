// Stand-in for the GOST library's X509 namespace over BouncyCastle's certificate and CRL classes.
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Kz.GammaTech.Crypto;

namespace Kz.GammaTech.X509
{
    public class X509Certificate(X509CertificateStructure structure) : Org.BouncyCastle.X509.X509Certificate(structure)
    {
        public new Asn1.X509.X509Name IssuerDN => new(base.IssuerDN);

        public new Asn1.X509.X509Name SubjectDN => new(base.SubjectDN);

        public new Asn1.Asn1OctetString GetExtensionValue(DerObjectIdentifier oid) => base.GetExtensionValue(oid) is { } value ? new(value) : null;
    }

    public class X509CertificateParser
    {
        public X509Certificate ReadCertificate(byte[] input) => new(X509CertificateStructure.GetInstance(input));
    }

    public class X509Crl(CertificateList list) : Org.BouncyCastle.X509.X509Crl(list)
    {
        public new IEnumerable<X509CrlEntry> GetRevokedCertificates() => base.GetRevokedCertificates().Select(entry => new X509CrlEntry(entry.CrlEntry));
    }

    public class X509CrlEntry(CrlEntry entry) : Org.BouncyCastle.X509.X509CrlEntry(entry);

    public class X509CrlParser
    {
        public X509Crl ReadCrl(byte[] input) => new(CertificateList.GetInstance(input));
    }

    public class X509V2CrlGenerator : Org.BouncyCastle.X509.X509V2CrlGenerator
    {
        private string signatureAlgorithm;

        public void SetSignatureAlgorithm(string oid) => signatureAlgorithm = oid;

        public X509Crl Generate(AsymmetricKeyParameter key) => new(Generate(new GostSignatureFactory(signatureAlgorithm, key.Key)).CertificateList);
    }
}
