// Stand-in for the GOST library's Base64 encoder, handed on to BouncyCastle.
namespace Kz.GammaTech.Utilities.Encoders
{
    public static class Base64
    {
        public static byte[] Decode(string data) => Org.BouncyCastle.Utilities.Encoders.Base64.Decode(data);
    }
}
