// Stand-in for the GOST library's OCSP classes over BouncyCastle's, hashing with GOST R 34.11-94.
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Kz.GammaTech.Crypto;

namespace Kz.GammaTech.Ocsp
{
    /// <summary>
    /// The name and key hashes are always GOST R 34.11-94 whatever hashAlgorithm names, while RFC
    /// 6960 has hashAlgorithm identify the hash used for both.
    /// </summary>
    public class CertificateID(string hashAlgorithm, X509.X509Certificate issuerCert, BigInteger serialNumber) : Org.BouncyCastle.Ocsp.CertificateID(new CertID(
        new AlgorithmIdentifier(new DerObjectIdentifier(hashAlgorithm)),
        new DerOctetString(Gost.Hash(issuerCert.CertificateStructure.Subject.GetEncoded())),
        new DerOctetString(Gost.Hash(issuerCert.CertificateStructure.SubjectPublicKeyInfo.PublicKey.GetBytes())),
        new DerInteger(serialNumber)));

    public class OcspReqGenerator : Org.BouncyCastle.Ocsp.OcspReqGenerator
    {
        public OcspReq Generate(string signingAlgorithm, AsymmetricKeyParameter privateKey, Org.BouncyCastle.X509.X509Certificate[] chain) =>
            new((privateKey == null ? Generate() : Generate(new GostSignatureFactory(signingAlgorithm, privateKey.Key), chain)).GetEncoded());
    }

    public class OcspReq(byte[] request) : Org.BouncyCastle.Ocsp.OcspReq(request);

    public class OcspResp(byte[] response) : Org.BouncyCastle.Ocsp.OcspResp(response)
    {
        public new object GetResponseObject()
        {
            object response = base.GetResponseObject();
            return response is Org.BouncyCastle.Ocsp.BasicOcspResp basic ? new BasicOcspResp(BasicOcspResponse.GetInstance(basic.GetEncoded())) : response;
        }
    }

    public class BasicOcspResp(BasicOcspResponse response) : Org.BouncyCastle.Ocsp.BasicOcspResp(response)
    {
        public new SingleResp[] Responses => response.TbsResponseData.Responses.Select(single => new SingleResp(SingleResponse.GetInstance(single))).ToArray();
    }

    public class SingleResp(SingleResponse response) : Org.BouncyCastle.Ocsp.SingleResp(response)
    {
        public new object GetCertStatus()
        {
            object status = base.GetCertStatus();
            return status is Org.BouncyCastle.Ocsp.RevokedStatus ? new RevokedStatus(RevokedInfo.GetInstance(response.CertStatus.Status)) : status;
        }
    }

    public class RevokedStatus(RevokedInfo info) : Org.BouncyCastle.Ocsp.RevokedStatus(info);

    public class OCSPHelper;
}
