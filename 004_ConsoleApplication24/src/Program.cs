/*
 * Reads input.xml into memory, signs it with a PKCS#12 key file through XmlSigned, then checks the
 * signed result with the same object and prints the outcome and the signer's name. Signing writes
 * into an in-memory stream, and its bytes are copied out before verification.
 */
using Kz.GammaTech.Xml;
using System;
using System.IO;

namespace ConsoleApplication24
{
    class Program
    {
        static void Main(string[] args)
        {
            FileStream fs = new System.IO.FileStream(@"input.xml", FileMode.Open);
            byte[] origBytes = new byte[fs.Length];
            int len = fs.Read(origBytes, 0, (int)fs.Length);
            fs.Close();
            // The whole file is buffered so the signer gets a seekable in-memory stream instead of
            // an open file handle.
            MemoryStream msInput = new MemoryStream(origBytes);
            Kz.GammaTech.Xml.XmlSigned signature = new Kz.GammaTech.Xml.XmlSigned();
            System.IO.StreamReader sr = new System.IO.StreamReader(@"data.xsl", new System.Text.UTF8Encoding());
            System.IO.Stream msData = sr.BaseStream;

            MemoryStream msSignedXml = new MemoryStream();
            System.IO.StreamReader SrKey = new System.IO.StreamReader(@"123456789.p12");

            System.IO.Stream KeyData = SrKey.BaseStream;
            // Signs the input stream into msSignedXml, reading the key from the .p12 stream
            // unlocked by the password argument.
            signature.SignXmlFile(msInput, msSignedXml, KeyData, "123456789");
            // The key reader is closed only after signing, because its base stream is read during
            // the call.
            SrKey.Close();
            sr.Close();
            Console.WriteLine("Xml signed");
            byte[] content = msInput.ToArray();
            // ToArray copies only the written length, whereas GetBuffer can include unused
            // trailing capacity.
            byte[] signedxml = msSignedXml.ToArray();
            long mspos = msSignedXml.Seek(0, SeekOrigin.Begin);
            byte[] bytes = msSignedXml.GetBuffer();


            FileStream fs1 = new System.IO.FileStream(@"data.sign.xsl", FileMode.Open);
            byte[] origBytes1 = new byte[fs1.Length];
            int len1 = fs1.Read(origBytes1, 0, (int)fs1.Length);
            fs1.Close();


            // A new stream over the signed bytes starts at position 0, so verification reads the
            // document from its beginning.
            MemoryStream msSignedXml1 = new MemoryStream(signedxml);
            bool isValidXmlFile = signature.VerifyXmlFile(msSignedXml1);
            if (isValidXmlFile)
            {
                Console.WriteLine("Xml verifyed");
            }
            else
            {
                Console.WriteLine("Xml not verifyed");
            }
            // SignerName is read after verification.
            Console.WriteLine(signature.SignerName);
            Console.ReadKey();
        }
    }
}
