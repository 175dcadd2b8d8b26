// Stand-in for the GOST library's Crypto namespace: GOST R 34.10-2001 over GOST R 34.11-94 through BouncyCastle.
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace Kz.GammaTech.Crypto
{
    public class AsymmetricKeyParameter(Org.BouncyCastle.Crypto.AsymmetricKeyParameter key)
    {
        public Org.BouncyCastle.Crypto.AsymmetricKeyParameter Key => key;
    }

    internal static class Gost
    {
        internal static byte[] Hash(byte[] data) => DigestUtilities.DoFinal(new Gost3411Digest(), data);

        internal static ISigner Signer(bool forSigning, ICipherParameters key, byte[] data = null)
        {
            var signer = new Gost3410DigestSigner(new ECGost3410Signer(), new Gost3411Digest());
            signer.Init(forSigning, key);
            if (data != null) signer.BlockUpdate(data, 0, data.Length);
            return signer;
        }
    }

    /// <summary>
    /// The OID is only a label: signing stays GOST R 34.10-2001 with 34.11-94, while X.509 expects
    /// it to name the algorithm used.
    /// </summary>
    internal class GostSignatureFactory(string oid, ICipherParameters key) : ISignatureFactory
    {
        public object AlgorithmDetails => new AlgorithmIdentifier(new DerObjectIdentifier(oid));

        public IStreamCalculator<IBlockResult> CreateCalculator() => new DefaultSignatureCalculator(Gost.Signer(true, key));
    }
}
