using System;
using System.Text;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Parameters;
using Kz.GammaTech.Cms;

namespace TestCreatePkcs7
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Sign and verify test started");

            //Create a stream for certificate file
            StreamReader pkcs12File = new StreamReader("lumos.p12");
            // GenerateCMS reads the container through this base stream; the reader is closed after it.
            Stream pkcs12 = pkcs12File.BaseStream;

            //Create cms object
            Kz.GammaTech.Cms.GostCMS cms = new GostCMS();

            cms.pkcs12 = pkcs12;
            cms.input = Encoding.ASCII.GetBytes("test");
            cms.password = "12345";

            //Create a PKCS#7
            cms.GenerateCMS();
            pkcs12File.Close();

            //Our PKCS#7 is in cms.output
            byte[] output = cms.output;

            //Verify our PKCS#7
            //To run verification convert our signature to signed content
            //and assign it to cms.input
            cms.input = cms.output;
            // Verification reads cms.input, so it must be reassigned to the generated message
            // first; skipping that verifies the plain text instead.
            if (cms.VerifyCMS()) Console.WriteLine("Success");
            else Console.WriteLine("Fail");


            //some details about the signature
            Console.WriteLine(cms.SignatureOID);
            // These properties are read after VerifyCMS, so they reflect the verified message.
            Console.WriteLine(cms.DigestOID);
            Console.WriteLine(cms.SignerCertificate.SubjectDN);
            byte[] signature = cms.Signature;
            byte[] hash = cms.Hash;
            byte[] content = cms.Content;

            Console.WriteLine("Ready");
            // Keeps the console window open until a key is pressed.
            Console.ReadKey();
        }
    }
}
