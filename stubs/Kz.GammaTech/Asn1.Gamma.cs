// Stand-in for the GOST library's object identifiers.
using Org.BouncyCastle.Asn1;

namespace Kz.GammaTech.Asn1.Gamma
{
    public static class GammaObjectIdentifiers
    {
        public static readonly DerObjectIdentifier GostR3410x2001 = new("1.3.6.1.4.1.6801.1.5.8");
    }
}
