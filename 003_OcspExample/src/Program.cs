/*
 * Builds an OCSP status request for one embedded certificate, sends it to a directory server as an
 * LDAP extended operation, and reports the answer on the console. Four Base64 certificates are
 * decoded, and two of them are parsed as the subject and its issuer, which together identify the
 * certificate being asked about. The encoded request is written to req.bin and then carried as the
 * extended operation's value. The returned bytes are parsed as an OCSP response, each single
 * response is classified into a status code, and the raw response is saved to resp.bin.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using Kz.GammaTech.Utilities.Encoders;
using Kz.GammaTech.X509;
using Kz.GammaTech.Ocsp;
using Kz.GammaTech.Asn1.Ocsp;
using Kz.GammaTech.Crypto;
using Kz.GammaTech.Asn1.Gamma;
using System.IO;
using Kz.GammaTech.Asn1.X509;
using System.DirectoryServices.Protocols;
using Kz.GammaTech.Asn1;

namespace OcspExample
{
   class Program
   {
      static void Main(string[] args)
      {
         string str1 = "MIIDCTCCArKgAwIBAgIg9cQ9aKqVgQzJ+SAxZDIfh7mrz6X/blKg7difgQI/wtwwDgYKKwYBBAG1EQECAgUAMC0xCzAJBgNVBAMTAkNBMREwDwYDVQQKEwhERUNFTUJFUjELMAkGA1UEBhMCS1owIhgPMjAwOTAxMDgxMTI1MzBaGA8yMDEwMDEwODExMjUzMFowKjEMMAoGA1UEAxMDMTI4MQ0wCwYDVQQKEwRMRU5BMQswCQYDVQQGEwJLWjBjMA4GCisGAQQBtREBBQgFAANRAAYCAAA6qgAAAEVDMQACAABZYQwWwBPerAqztrmsXKnpkCF6NXhPJgzqvZOo+isHcuOvIkUOvsi1VdhIENUm2yAgT7l6Z5ZBTku92JwV+Ov5o4IBkzCCAY8wCwYDVR0PBAQDAgbAMBMGA1UdJQQMMAoGCCsGAQUFBwMEMEEGCCsGAQUFBwEBBDUwMzAxBggrBgEFBQcwAYYlaHR0cDovLzE5Mi4xNjguNy40Mzo2MjI4MC9jZ2kvc3RhdHVzADApBgNVHQ4EIgQg9cQ9aKqVgQzJ+SAxZDIfh7mrz6X/blKg7difgQI/wtwwgYAGA1UdIwR5MHeAIC/wr3HUOhoNvruGyzL2+Xc4KX8mhA/XZg7M3qxCLJqnoTGkLzAtMQswCQYDVQQDEwJDQTERMA8GA1UEChMIREVDRU1CRVIxCzAJBgNVBAYTAktagiAv8K9x1DoaDb67hssy9vl3OCl/JoQP12YOzN6sQiyapzB6BgNVHSAEczBxMG8GCisGAQQBtRELAQUwYTAfBggrBgEFBQcCARYTaHR0cDovL3d3dy5nYW1tYS5rejA+BggrBgEFBQcCAjAyMBIWC1Rlc3QgUG9saWN5MAMCAQEaHENlcnRpZmljYXRlIFBvbGljZXMgU3RhdG1lbnQwDgYKKwYBBAG1EQECAgUAA0EAQPjCa20Hh2+q7aMceuoW2spEJA9kURP568MWTNliejAGRwcOOgYfnpCj9yU5dZhtMU8cx22Kozxii4w95RUBXw==";
         byte[] ca = Base64.Decode(str1);
         string str2 = "MIICajCCAhOgAwIBAgIgxTI11QcLhjew5CvHFslx1Uv1K7mCS9OcC20GwoO/Iu8wDgYKKwYBBAG1EQECAgUAMCkxCzAJBgNVBAMTAkNBMQ0wCwYDVQQKEwRLSVNDMQswCQYDVQQGEwJLWjAiGA8yMDA5MTAwOTA0MzMzMloYDzIwMDkxMDIzMDQzMzMyWjAsMQ4wDAYDVQQDEwVMZW5hMjENMAsGA1UEChMES0lTQzELMAkGA1UEBhMCS1owYzAOBgorBgEEAbURAQUIBQADUQAGAgAAOqoAAABFQzEAAgAAlnc3yjY8GLOIRAzgOiQstWpRagrxysjKAhwHfX10xqc1NJ+cw6oSpP+lo1dpoShiA/FqEa4aR18DCLMYLxr9NaOB9zCB9DALBgNVHQ8EBAMCBsAwEwYDVR0lBAwwCgYIKwYBBQUHAwQwOgYDVR0fBDMwMTAvoC2gK4YpaHR0cHM6Ly8xOTIuMTY4LjcuNjo2MjI4MC9jZ2kvUmV2TGlzdC5jcmwwKQYDVR0OBCIEIMUyNdUHC4Y3sOQrxxbJcdVL9Su5gkvTnAttBsKDvyLvMGkGA1UdIwRiMGCAILqRYBzlPl2EpoHNaK0VnCK7jCLNb/HV17GjmeAzmiUloRqGGGh0dHA6Ly8xOTIuMTY4LjcuNjo2MjI4MIIgupFgHOU+XYSmgc1orRWcIruMIs1v8dXXsaOZ4DOaJSUwDgYKKwYBBAG1EQECAgUAA0EApY3FC/3mBTNE1MeWNzfVeIKoeZ/KFeE7Q9PBuTPetWt30puflUtpXL4RjMAJ0H0ywT5qxWirLfr0ldtQfAHWjw==";
         byte[] cb = Base64.Decode(str2);
         String str3 = "MIICajCCAhOgAwIBAgIgu9ZoEbENu6wWcKAVUGEUNz25hlr6fvPd5doe2CE7jicwDgYKKwYBBAG1EQECAgUAMCkxCzAJBgNVBAMTAkNBMQ0wCwYDVQQKEwRLSVNDMQswCQYDVQQGEwJLWjAiGA8yMDA5MTAwOTA0MzMyOFoYDzIwMDkxMDIzMDQzMzI4WjAsMQ4wDAYDVQQDEwVMZW5hMTENMAsGA1UEChMES0lTQzELMAkGA1UEBhMCS1owYzAOBgorBgEEAbURAQUIBQADUQAGAgAAOqoAAABFQzEAAgAA+3EC6QRkvXa1AHgV3vV3o03TvPqhscr8psqg3ziy2g7fE9O6/MUV2uilMIgdfohUqsnCTVWwiSnNPFHrXJTYzaOB9zCB9DALBgNVHQ8EBAMCBsAwEwYDVR0lBAwwCgYIKwYBBQUHAwQwOgYDVR0fBDMwMTAvoC2gK4YpaHR0cHM6Ly8xOTIuMTY4LjcuNjo2MjI4MC9jZ2kvUmV2TGlzdC5jcmwwKQYDVR0OBCIEILvWaBGxDbusFnCgFVBhFDc9uYZa+n7z3eXaHtghO44nMGkGA1UdIwRiMGCAILqRYBzlPl2EpoHNaK0VnCK7jCLNb/HV17GjmeAzmiUloRqGGGh0dHA6Ly8xOTIuMTY4LjcuNjo2MjI4MIIgupFgHOU+XYSmgc1orRWcIruMIs1v8dXXsaOZ4DOaJSUwDgYKKwYBBAG1EQECAgUAA0EAemvKC1evAdoSAajWW4hCxKjDpemJR2Fvg6Q+ir8ECqNhRUoona5K5/bcT38S37sLKG9zI5FiCVmpJg5+0nGCaQ==";
         byte[] cc = Base64.Decode(str3);
         String str4 = "MIICPDCCAeWgAwIBAgIgupFgHOU+XYSmgc1orRWcIruMIs1v8dXXsaOZ4DOaJSUwDgYKKwYBBAG1EQECAgUAMCkxCzAJBgNVBAMTAkNBMQ0wCwYDVQQKEwRLSVNDMQswCQYDVQQGEwJLWjAeFw0wOTAzMDIxMzAxNTBaFw0xOTAyMjgxMzAxNTBaMCkxCzAJBgNVBAMTAkNBMQ0wCwYDVQQKEwRLSVNDMQswCQYDVQQGEwJLWjBjMA4GCisGAQQBtREBBQgFAANRAAYCAAA6qgAAAEVDMQACAABBg40oAsCcHx3ZhJesrDh04ZzVEEciAZiAsQcmt8IVWjjGDeEGuEBjuorGlFtIm+Sqmo1Uuzn0KvxdPRloXU/so4HQMIHNMBIGA1UdEwEB/wQIMAYBAf8CAQMwDgYDVR0PAQH/BAQDAgEGMCkGA1UdDgQiBCC6kWAc5T5dhKaBzWitFZwiu4wizW/x1dexo5ngM5olJTB8BgNVHSMEdTBzgCC6kWAc5T5dhKaBzWitFZwiu4wizW/x1dexo5ngM5olJaEtpCswKTELMAkGA1UEAxMCQ0ExDTALBgNVBAoTBEtJU0MxCzAJBgNVBAYTAktagiC6kWAc5T5dhKaBzWitFZwiu4wizW/x1dexo5ngM5olJTAOBgorBgEEAbURAQICBQADQQCl0CeYNVU9rDUMKYHTCGU+uUci/Bni+pn0zHt+k8vgaU1d9+fQzwxamWnKjh1P8Hx7OhHhhUZVYifRyo4dYK9U";
         byte[] cd = Base64.Decode(str4);

         X509CertificateParser certParser = new X509CertificateParser();
         // The certificate decoded from the third string is the one being checked.
         X509Certificate cert = certParser.ReadCertificate(cc);
         // The fourth string's certificate serves as the issuer, which supplies the issuer fields
         // of the request identifier.
         X509Certificate issuerCert = certParser.ReadCertificate(cd);


         // Starts as a 32-byte buffer and is replaced only when the certificate carries an
         // authority key identifier that has a key identifier part.
         Byte[] keyIdentifier = new Byte[32];
         Asn1OctetString extensionValue =
            (Asn1OctetString)cert.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier);
         // The guard skips parsing when the certificate returns no value for this extension.
         if (extensionValue != null)
         {
            // The extension value is an octet string wrapping DER, so its octets are unwrapped and
            // parsed again before being read as an authority key identifier.
            AuthorityKeyIdentifier authorityKeyIdentifier =
               AuthorityKeyIdentifier.GetInstance(Asn1Object.FromByteArray(extensionValue.GetOctets()));
            if (authorityKeyIdentifier.GetKeyIdentifier() != null)
            {
               keyIdentifier = authorityKeyIdentifier.GetKeyIdentifier();
            }
         }


         X509Name issuerName = issuerCert.IssuerDN;
         // The identifier pairs data from the issuer certificate with the subject's serial number,
         // so the request asks about that one certificate under that issuer.
         CertificateID certId = new CertificateID("1.3.6.1.4.1.6801.1.1.1", issuerCert,
                                                  cert.SerialNumber);

         OcspReqGenerator reqGenerator = new OcspReqGenerator();
         reqGenerator.AddRequest(certId);
         // The requestor is named by the subject certificate's distinguished name.
         reqGenerator.SetRequestorName(cert.SubjectDN);
         // The chain passed to the generator holds only the subject certificate.
         X509Certificate[] chain =
            new X509Certificate[1] {
                                      cert
                                   };
         // Generation must follow AddRequest and SetRequestorName, because the request is built
         // from what was added before this call.
         OcspReq ocspReq = reqGenerator.Generate(GammaObjectIdentifiers.GostR3410x2001.Id,
                                                 null, chain);


         FileInfo reqFile = new FileInfo("req.bin");
         // FileInfo.Create makes a new file or truncates an existing one, so each run replaces
         // req.bin.
         FileStream reqStream = reqFile.Create();
         reqStream.Write(ocspReq.GetEncoded(), 0, ocspReq.GetEncoded().Length);
         reqStream.Close();


         // The host comes from the LDAP_HOST environment variable and falls back to a fixed
         // default when that variable is unset, while port 62222 is always used.
         var identifier = new LdapDirectoryIdentifier(Environment.GetEnvironmentVariable("LDAP_HOST") ?? "192.168.7.6", 62222);
         var connection = new LdapConnection(identifier);
         connection.AuthType = AuthType.Basic;
         connection.Bind();
         // The DER-encoded OCSP request travels as the value of an extended operation named by
         // this object identifier.
         var request = new ExtendedRequest("1.3.6.1.4.1.6801.11.1.1", ocspReq.GetEncoded());
         var response = (ExtendedResponse)connection.SendRequest(request);
         // The connection is disposed here, but the response bytes stay available in the response
         // object for parsing below.
         connection.Dispose();


         OcspResp ocspResp = new OcspResp(response.ResponseValue);
         OCSPHelper helper = new OCSPHelper();
         // A response status of 0 is the OCSP "successful" code, and any other value prints Error.
         // Parsing continues either way.
         if (ocspResp.Status == 0)
         {
            Console.WriteLine("Done");
         }
         else
         {
            Console.WriteLine("Error");
         }

         BasicOcspResp basicResp = (BasicOcspResp)ocspResp.GetResponseObject();
         // If the response object is not a basic response, the cast yields null. The fallback
         // empty array then produces no status lines.
         SingleResp[] responses = basicResp?.Responses ?? new SingleResp[0];
         int[] statuses = new int[responses.Length];
         for (int i = 0; i < responses.Length; i++)
         {

            // Each status is classified by trial casts. A successful cast to CertStatus gives 0,
            // and a null status also passes this cast. A successful cast to RevokedStatus gives 1,
            // and anything else gives 2.
            try
            {
               CertStatus certStatus = (CertStatus)responses[i].GetCertStatus();
               statuses[i] = 0;
            }
            catch (InvalidCastException)
            {                
               try
               {
                  RevokedStatus revokedStatus = (RevokedStatus)responses[i].GetCertStatus();
                  statuses[i] = 1;
               }
               catch (InvalidCastException)
               {
                  statuses[i] = 2;
               }

            }
         }

         // One line is printed per single response. Both revoked (1) and unrecognised (2) print
         // "Status not OK".
         for (int i = 0; i < statuses.Length; i++)
         {
            if (statuses[i] != 0)
               Console.WriteLine("Status not OK");
            else
               Console.WriteLine("Status OK");
         }


         FileInfo respFile = new FileInfo("resp.bin");
         // As with the request file, resp.bin is overwritten on each run with the encoded
         // response.
         FileStream respStream = respFile.Create();
         respStream.Write(ocspResp.GetEncoded(), 0, ocspResp.GetEncoded().Length);
         respStream.Close();

         // Waits for a key press so the console output stays visible.
         Console.ReadKey();
      }
   }
}
