// Stand-in for the GOST library's Asn1 namespace over BouncyCastle's.
namespace Kz.GammaTech.Asn1
{
    public class Asn1OctetString(Org.BouncyCastle.Asn1.Asn1OctetString octets)
    {
        public byte[] GetOctets() => octets.GetOctets();
    }

    public static class Asn1Object
    {
        public static Org.BouncyCastle.Asn1.Asn1Object FromByteArray(byte[] data) => Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(data);
    }
}
