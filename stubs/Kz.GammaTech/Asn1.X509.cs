// Stand-in for the GOST library's Asn1.X509 namespace over BouncyCastle's.
using Org.BouncyCastle.Asn1;

namespace Kz.GammaTech.Asn1.X509
{
    public class X509Name(Org.BouncyCastle.Asn1.X509.X509Name name) : Org.BouncyCastle.Asn1.X509.X509Name(Asn1Sequence.GetInstance(name.ToAsn1Object()));

    public static class X509Extensions
    {
        public static readonly DerObjectIdentifier AuthorityKeyIdentifier = Org.BouncyCastle.Asn1.X509.X509Extensions.AuthorityKeyIdentifier;
    }

    public class AuthorityKeyIdentifier(Org.BouncyCastle.Asn1.X509.AuthorityKeyIdentifier identifier)
    {
        public static AuthorityKeyIdentifier GetInstance(object obj) => new(Org.BouncyCastle.Asn1.X509.AuthorityKeyIdentifier.GetInstance(obj));

        public byte[] GetKeyIdentifier() => identifier.KeyIdentifier?.GetOctets();
    }
}
