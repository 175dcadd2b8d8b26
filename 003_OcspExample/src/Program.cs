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

         X509CertificateParser localX509CertificateParser = new X509CertificateParser();
         X509Certificate localX509Certificate1 = localX509CertificateParser.ReadCertificate(cc);
         X509Certificate localX509Certificate2 = localX509CertificateParser.ReadCertificate(cd);


         Byte[] arrayOfBytes1 = new Byte[32];
         Asn1OctetString localAsn1OctetString =
            (Asn1OctetString)localX509Certificate1.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier);
         if (localAsn1OctetString != null)
         {
            AuthorityKeyIdentifier localAuthorityKeyIdentifier =
               AuthorityKeyIdentifier.GetInstance(Asn1Object.FromByteArray(localAsn1OctetString.GetOctets()));
            if (localAuthorityKeyIdentifier.GetKeyIdentifier() != null)
            {
               arrayOfBytes1 = localAuthorityKeyIdentifier.GetKeyIdentifier();
            }
         }


         X509Name localX509Name1 = localX509Certificate2.IssuerDN;
         CertificateID localCertificateID = new CertificateID("1.3.6.1.4.1.6801.1.1.1", localX509Certificate2,
                                                              localX509Certificate1.SerialNumber);

         OcspReqGenerator localOcspReqGenerator = new OcspReqGenerator();
         localOcspReqGenerator.AddRequest(localCertificateID);
         localOcspReqGenerator.SetRequestorName(localX509Certificate1.SubjectDN);
         X509Certificate[] localObject =
            new X509Certificate[1] {
                                      localX509Certificate1
                                   };
         OcspReq localOcspReq = localOcspReqGenerator.Generate(GammaObjectIdentifiers.GostR3410x2001.Id,
                                                               null, localObject);


         FileInfo localFileInfo = new FileInfo("req.bin");
         FileStream localFileStream = localFileInfo.Create();
         localFileStream.Write(localOcspReq.GetEncoded(), 0, localOcspReq.GetEncoded().Length);
         localFileStream.Close();


         var localLdapDirectoryIdentifier = new LdapDirectoryIdentifier(Environment.GetEnvironmentVariable("LDAP_HOST") ?? "192.168.7.6", 62222);
         var localLdapConnection = new LdapConnection(localLdapDirectoryIdentifier);
         localLdapConnection.AuthType = AuthType.Basic;
         localLdapConnection.Bind();
         var localExtendedRequest = new ExtendedRequest("1.3.6.1.4.1.6801.11.1.1", localOcspReq.GetEncoded());
         DirectoryResponse localDirectoryResponse = localLdapConnection.SendRequest(localExtendedRequest);
         var localExtendedResponse = (ExtendedResponse)localDirectoryResponse;
         localLdapConnection.Dispose();


         OcspResp localOcspResp = new OcspResp(localExtendedResponse.ResponseValue);
         OCSPHelper localOCSPHelper = new OCSPHelper();
         if (localOcspResp.Status == 0)
         {
            Console.WriteLine("Done");
         }
         else
         {
            Console.WriteLine("Error");
         }

         BasicOcspResp localBasicOcspResp = (BasicOcspResp)localOcspResp.GetResponseObject();
         SingleResp[] arrayOfSingleResp = localBasicOcspResp?.Responses ?? new SingleResp[0];
         int[] arrayOfInt1 = new int[arrayOfSingleResp.Length];
         for (int i = 0; i < arrayOfSingleResp.Length; i++)
         {

            try
            {
               CertStatus localCertStatus = (CertStatus)arrayOfSingleResp[i].GetCertStatus();
               arrayOfInt1[i] = 0;
            }
            catch (InvalidCastException localInvalidCastException1)
            {                
               try
               {
                  RevokedStatus localRevokedStatus = (RevokedStatus)arrayOfSingleResp[i].GetCertStatus();
                  arrayOfInt1[i] = 1;
               }
               catch (InvalidCastException localInvalidCastException2)
               {
                  arrayOfInt1[i] = 2;
               }

            }
         }

         for (int i = 0; i < arrayOfInt1.Length; i++)
         {
            if (arrayOfInt1[i] != 0)
               Console.WriteLine("Status not OK");
            else
               Console.WriteLine("Status OK");
         }


         FileInfo localFileInfo1 = new FileInfo("resp.bin");
         FileStream localFileStream1 = localFileInfo1.Create();
         localFileStream1.Write(localOcspResp.GetEncoded(), 0, localOcspResp.GetEncoded().Length);
         localFileStream1.Close();

         Console.ReadKey();
      }
   }
}
