// Stand-in for the GOST library's CMS (PKCS#7) signer over BouncyCastle's CMS classes.
using System.IO;
using System.Linq;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Utilities.Collections;
using Kz.GammaTech.Pkcs;
using Kz.GammaTech.X509;

namespace Kz.GammaTech.Cms
{
    public class GostCMS
    {
        public Stream pkcs12;
        public string password;
        public byte[] input;
        public byte[] output;

        public string SignatureOID { get; private set; }
        public string DigestOID { get; private set; }
        public X509Certificate SignerCertificate { get; private set; }
        public byte[] Signature { get; private set; }
        public byte[] Hash { get; private set; }
        public byte[] Content { get; private set; }

        public void GenerateCMS()
        {
            var signer = Pkcs12Store.ReadSigner(pkcs12, password);
            var generator = new CmsSignedDataGenerator();
            generator.AddSigner(signer.Key, signer.Certificate, CmsSignedGenerator.DigestGost3411);
            generator.AddCertificates(CollectionUtilities.CreateStore(new[] { signer.Certificate }));
            output = generator.Generate(new CmsProcessableByteArray(input), true).GetEncoded();
        }

        public bool VerifyCMS()
        {
            var message = new CmsSignedData(input);
            var signer = message.GetSignerInfos().GetSigners().First();
            var certificate = message.GetCertificates().EnumerateMatches(signer.SignerID).First();
            bool verified;
            try
            {
                verified = signer.Verify(certificate);
            }
            catch (CmsException)
            {
                verified = false;
            }
            SignatureOID = signer.SignatureAlgorithm.Algorithm.Id;
            DigestOID = signer.DigestAlgorithmID.Algorithm.Id;
            SignerCertificate = new X509Certificate(certificate.CertificateStructure);
            Signature = signer.GetSignature();
            Hash = signer.GetContentDigest();
            var content = new MemoryStream();
            message.SignedContent.Write(content);
            Content = content.ToArray();
            return verified;
        }
    }
}
