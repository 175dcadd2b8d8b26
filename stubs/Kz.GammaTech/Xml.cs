// Stand-in for the GOST library's XML signer: enveloped XML signature, GOST R 34.10-2001 over GOST R 34.11-94 through BouncyCastle.
using System;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Kz.GammaTech.Crypto;
using Kz.GammaTech.Pkcs;
using Kz.GammaTech.X509;

namespace Kz.GammaTech.Xml
{
    public class XmlSigned
    {
        private const string Dsig = "http://www.w3.org/2000/09/xmldsig#";
        private const string DsigMore = "http://www.w3.org/2001/04/xmldsig-more#";

        public string SignerName { get; private set; }

        public void SignXmlFile(Stream input, Stream output, Stream pkcs12, string password)
        {
            var signer = Pkcs12Store.ReadSigner(pkcs12, password);
            var document = Read(input);
            string signedInfo = $"<SignedInfo xmlns=\"{Dsig}\"><CanonicalizationMethod Algorithm=\"{SignedXml.XmlDsigC14NTransformUrl}\"/>" +
                $"<SignatureMethod Algorithm=\"{DsigMore}gostr34102001-gostr3411\"/><Reference URI=\"\"><Transforms><Transform Algorithm=\"{SignedXml.XmlDsigEnvelopedSignatureTransformUrl}\"/></Transforms>" +
                $"<DigestMethod Algorithm=\"{DsigMore}gostr3411\"/><DigestValue>{Convert.ToBase64String(Gost.Hash(Canonical(document)))}</DigestValue></Reference></SignedInfo>";
            byte[] signature = Gost.Signer(true, signer.Key, Canonical(new MemoryStream(Encoding.UTF8.GetBytes(signedInfo)))).GenerateSignature();
            var fragment = document.CreateDocumentFragment();
            fragment.InnerXml = $"<Signature xmlns=\"{Dsig}\">{signedInfo}<SignatureValue>{Convert.ToBase64String(signature)}</SignatureValue>" +
                $"<KeyInfo><X509Data><X509Certificate>{Convert.ToBase64String(signer.Certificate.GetEncoded())}</X509Certificate></X509Data></KeyInfo></Signature>";
            document.DocumentElement.AppendChild(fragment);
            document.Save(output);
        }

        /// <summary>
        /// Only the first ds:Signature is checked, and the algorithms and transforms named in its
        /// SignedInfo are not read: GOST and C14N are always used, unlike XML Signature core
        /// validation, which follows SignedInfo.
        /// </summary>
        public bool VerifyXmlFile(Stream input)
        {
            var document = Read(input);
            var names = new XmlNamespaceManager(document.NameTable);
            names.AddNamespace("ds", Dsig);
            var signature = document.SelectSingleNode("//ds:Signature", names);
            var certificate = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(signature.SelectSingleNode("ds:KeyInfo/ds:X509Data/ds:X509Certificate", names).InnerText));
            SignerName = certificate.SubjectDN.ToString();
            var signedInfo = signature.SelectSingleNode("ds:SignedInfo", names);
            string digest = signedInfo.SelectSingleNode("ds:Reference/ds:DigestValue", names).InnerText;
            byte[] value = Convert.FromBase64String(signature.SelectSingleNode("ds:SignatureValue", names).InnerText);
            signature.ParentNode.RemoveChild(signature);
            return digest == Convert.ToBase64String(Gost.Hash(Canonical(document)))
                && Gost.Signer(false, certificate.GetPublicKey(), Canonical(new MemoryStream(Encoding.UTF8.GetBytes(signedInfo.OuterXml)))).VerifySignature(value);
        }

        private static XmlDocument Read(Stream input)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(input);
            return document;
        }

        private static byte[] Canonical(object input)
        {
            var transform = new XmlDsigC14NTransform();
            transform.LoadInput(input);
            return ((MemoryStream)transform.GetOutput()).ToArray();
        }
    }
}
