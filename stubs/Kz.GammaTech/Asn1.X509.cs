// Stand-in for the GOST library's Asn1.X509 namespace over BouncyCastle's.
using Org.BouncyCastle.Asn1;

namespace Kz.GammaTech.Asn1.X509
{
    public class X509Name(Org.BouncyCastle.Asn1.X509.X509Name name) : Org.BouncyCastle.Asn1.X509.X509Name(Asn1Sequence.GetInstance(name.ToAsn1Object()));
}
