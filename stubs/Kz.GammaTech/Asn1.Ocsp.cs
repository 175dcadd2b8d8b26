// Stand-in for the GOST library's Asn1.Ocsp namespace over BouncyCastle's.
namespace Kz.GammaTech.Asn1.Ocsp
{
    public class CertStatus : Org.BouncyCastle.Asn1.Ocsp.CertStatus;
}
