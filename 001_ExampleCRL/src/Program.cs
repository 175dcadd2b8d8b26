/*
 * Builds a certificate revocation list that revokes two embedded certificates, signs it with the
 * key from a PKCS#12 file and writes it to disk. It then reads the file back and reports whether
 * the first certificate is listed. Finally it binds to an LDAP directory, searches under the root
 * certificate's subject DN and parses every value of the entries' certificaterevocationlist
 * attribute as a CRL. The same CRL parser object handles both the file and the directory values.
 */
using System;
using System.Collections.Generic;
using Kz.GammaTech.X509;
using System.IO;
using Kz.GammaTech.Utilities.Encoders;
using Kz.GammaTech.Pkcs;
using Kz.GammaTech.Crypto;
using Kz.GammaTech.Asn1.Gamma;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Collections;


namespace ExampleCRL
{
    class Program
    {

        static void Main(string[] args)
        {
               // The two embedded certificates are decoded from Base64 to DER bytes; only their
               // serial numbers go into the list.
               byte[] cert1 = Base64.Decode(
            "MIICYTCCAgqgAwIBAgIgFAxsAx70WlYXzJJJ2qCYho/tE7bzDNDOHb6Vd1FGxVQwDgYK" +
            "KwYBBAG1EQECAgUAMFgxCzAJBgNVBAYTAktaMQ8wDQYDVQQIEwZBTE1BVFkxDjAMBgNV" +
            "BAoTBUdBTU1BMQ0wCwYDVQQLEwRURVNUMRkwFwYDVQQDDBDQmtCe0KDQndCV0JLQntCZ" +
            "MCIYDzIwMDgwMjI4MTEwMjQ4WhgPMjAxMzAyMjgxMTAyNDhaMC0xDjAMBgNVBAMTBUtv" +
            "bHlhMQ4wDAYDVQQKEwVHQU1NQTELMAkGA1UEBhMCS1owYzAOBgorBgEEAbURAQICBQAD" +
            "UQAGAgAAOqoAAABFQzEAAgAApSRb0FHBh0v0FVJUPQaNWriI+dhr0TvGAxfY2QqWLDEk" +
            "EpX7MZzJm1+G0Tt4vsrVr7QtQdTR6BpWHnT+7j2HkaOBvjCBuzBVBgNVHSMETjBMgCB+" +
            "3q+PryXXE6FCBDKuC3jwhkIGoOUtbH5Hh+pWmM9jG6EGhwR/AAABgiB+3q+PryXXE6FC" +
            "BDKuC3jwhkIGoOUtbH5Hh+pWmM9jGzApBgNVHQ4EIgQgFAxsAx70WlYXzJJJ2qCYho/t" +
            "E7bzDNDOHb6Vd1FGxVQwDgYDVR0PAQH/BAQDAgEGMAwGA1UdEwQFMAMCAQAwGQYDVR0f" +
            "BBIwEDAOoAigBocEfwAAAYECAWYwDgYKKwYBBAG1EQECAgUAA0EA/8+ze6MMyC9HyTXe" +
            "BIAAriCFGyoFv9Dm/4kJRm6ymb1fQW9eM5FP6s5lL9aI18HJP+YjpITWf/TnQolWd+0K" +
            "tQ==");

        byte[] cert2 = Base64.Decode(
            "MIIDCTCCArKgAwIBAgIg9cQ9aKqVgQzJ+SAxZDIfh7mrz6X/blKg7difgQI/wtwwDgYK" +
            "KwYBBAG1EQECAgUAMC0xCzAJBgNVBAMTAkNBMREwDwYDVQQKEwhERUNFTUJFUjELMAkG" +
            "A1UEBhMCS1owIhgPMjAwOTAxMDgxMTI1MzBaGA8yMDEwMDEwODExMjUzMFowKjEMMAoG" +
            "A1UEAxMDMTI4MQ0wCwYDVQQKEwRMRU5BMQswCQYDVQQGEwJLWjBjMA4GCisGAQQBtREB" +
            "BQgFAANRAAYCAAA6qgAAAEVDMQACAABZYQwWwBPerAqztrmsXKnpkCF6NXhPJgzqvZOo" +
            "+isHcuOvIkUOvsi1VdhIENUm2yAgT7l6Z5ZBTku92JwV+Ov5o4IBkzCCAY8wCwYDVR0P" +
            "BAQDAgbAMBMGA1UdJQQMMAoGCCsGAQUFBwMEMEEGCCsGAQUFBwEBBDUwMzAxBggrBgEF" +
            "BQcwAYYlaHR0cDovLzE5Mi4xNjguNy40Mzo2MjI4MC9jZ2kvc3RhdHVzADApBgNVHQ4E" +
            "IgQg9cQ9aKqVgQzJ+SAxZDIfh7mrz6X/blKg7difgQI/wtwwgYAGA1UdIwR5MHeAIC/w" +
            "r3HUOhoNvruGyzL2+Xc4KX8mhA/XZg7M3qxCLJqnoTGkLzAtMQswCQYDVQQDEwJDQTER" +
            "MA8GA1UEChMIREVDRU1CRVIxCzAJBgNVBAYTAktagiAv8K9x1DoaDb67hssy9vl3OCl/" +
            "JoQP12YOzN6sQiyapzB6BgNVHSAEczBxMG8GCisGAQQBtRELAQUwYTAfBggrBgEFBQcC" +
            "ARYTaHR0cDovL3d3dy5nYW1tYS5rejA+BggrBgEFBQcCAjAyMBIWC1Rlc3QgUG9saWN5" +
            "MAMCAQEaHENlcnRpZmljYXRlIFBvbGljZXMgU3RhdG1lbnQwDgYKKwYBBAG1EQECAgUA" +
            "A0EAQPjCa20Hh2+q7aMceuoW2spEJA9kURP568MWTNliejAGRwcOOgYfnpCj9yU5dZht" +
            "MU8cx22Kozxii4w95RUBXw==");

            // One parser instance reads both embedded certificates and the root certificate.
            Kz.GammaTech.X509.X509CertificateParser certParser = new Kz.GammaTech.X509.X509CertificateParser();
            Kz.GammaTech.X509.X509Certificate x509Cert1 = certParser.ReadCertificate(cert1);

            Kz.GammaTech.X509.X509Certificate x509Cert2 = certParser.ReadCertificate(cert2);
            Kz.GammaTech.X509.X509V2CrlGenerator crlGen = new X509V2CrlGenerator();

            // The PKCS#12 file and root.cer are opened relative to the working directory, so the
            // program must run where both files exist.
            FileInfo fi = new FileInfo("1.p12");
            FileStream fs = fi.OpenRead();
            // read the file into a byte array
            byte[] data = new byte[fs.Length];
            fs.Read(data, 0, (int)fs.Length);
            fs.Close();


            FileInfo fi2 = new FileInfo("root.cer");
            FileStream fs2 = fi2.OpenRead();
            // read the file into a byte array
            byte[] data2 = new byte[fs2.Length];
            fs2.Read(data2, 0, (int)fs2.Length);

            // The root certificate's subject DN is used later as the LDAP search base.
            X509Certificate rootCert = certParser.ReadCertificate(data2);

            fs2.Close();
            
            string password="<pkcs12-password>";

            char[] pass = password.ToCharArray();   //Now we need a char array.

            // A non-writable stream over the PKCS#12 bytes; the store decrypts it with the
            // password char array.
            MemoryStream msp = new MemoryStream(data,false);
            Kz.GammaTech.Pkcs.Pkcs12Store store = new Kz.GammaTech.Pkcs.Pkcs12Store(msp, pass);

            string kName = null;
            // The loop keeps the last alias that holds a key, not the first; if no alias holds a
            // key, kName stays null when passed to GetKey and GetCertificateChain.
            foreach (string s in store.Aliases)
            {
                if (store.IsKeyEntry(s))
                {
                    kName = s;
                }
            }

            AsymmetricKeyEntry key = store.GetKey(kName);
            AsymmetricKeyParameter privateKey = key.Key;
            X509CertificateEntry[] chain = store.GetCertificateChain(kName);

            // The first chain element is the certificate of the signing key, and its subject DN
            // becomes the list's issuer.
            X509Certificate signerCert = chain[0].Certificate;
            int pathLength = signerCert.GetBasicConstraints();



            // Each entry is keyed by serial number and stamped with the current time; the third
            // argument differs, 2 for the first certificate and 3 for the second.
            crlGen.AddCrlEntry(x509Cert1.SerialNumber, System.DateTime.Now, 2);
            crlGen.AddCrlEntry(x509Cert2.SerialNumber, System.DateTime.Now, 3);
            crlGen.SetIssuerDN(signerCert.SubjectDN);
            
            // The signature algorithm is given as an object identifier string and is applied with
            // privateKey when Generate runs.
            crlGen.SetSignatureAlgorithm(GammaObjectIdentifiers.GostR3410x2001.Id);
            crlGen.SetThisUpdate(DateTime.Now);

            // Generate signs the list with privateKey, using the issuer DN, algorithm, this-update
            // time and entries set above, so those calls must come first.
            X509Crl ret = crlGen.Generate(privateKey); //done
            byte[] crlBytes = ret.GetEncoded();

           
            // FileInfo.Create overwrites any existing crl.crl at this fixed path on drive C.
            FileInfo fic = new FileInfo("c:\\crl.crl");
            FileStream fsc = fic.Create();
            fsc.Write(crlBytes, 0, crlBytes.Length);
            fsc.Close();


            //проверка
            FileInfo fi3 = new FileInfo("c:\\crl.crl");
            FileStream fs3 = fi3.OpenRead();
            // read the file into a byte array
            byte[] data3 = new byte[fs3.Length];

            // he receives the count of bytes actually read into data3.
            int he = fs3.Read(data3, 0, (int)fs3.Length);

            fs3.Close();

          
            X509CrlParser prs = new X509CrlParser();
            X509Crl crl1 = prs.ReadCrl(data3);

            foreach (X509CrlEntry ent in crl1.GetRevokedCertificates())
            {
                // Serial numbers are compared as decimal strings, while the message below prints
                // the serial in hexadecimal via ToString(16).
                if (ent.SerialNumber.ToString() == x509Cert1.SerialNumber.ToString())
                {
                    Console.WriteLine("Certificate with serial number " + x509Cert1.SerialNumber.ToString(16) + "is revoked"  );
                }
            }


            // The host comes from the LDAP_HOST environment variable, with a fixed fallback host;
            // the port is always 62222.
            LdapDirectoryIdentifier identifier = new LdapDirectoryIdentifier(Environment.GetEnvironmentVariable("LDAP_HOST") ?? "192.168.7.6", 62222);
            NetworkCredential credential = new NetworkCredential();
            credential.UserName = "t=R";

            LdapConnection connection = new LdapConnection(identifier);
            connection.Credential = credential;
            // Basic authentication sends the credential set above; Bind must succeed before
            // SendRequest.
            connection.AuthType = AuthType.Basic;
            connection.Bind();

            SearchRequest request = new SearchRequest();
            request.DistinguishedName = rootCert.SubjectDN.ToString();

            SearchResponse response = (SearchResponse)connection.SendRequest(request);


            foreach (SearchResultEntry res in response.Entries)
            {
                foreach (DictionaryEntry de in res.Attributes)
                {
                    String name = (String)de.Key;
                    // Only the attribute whose key is exactly certificaterevocationlist is read;
                    // each of its values is cast to raw bytes.
                    if (name == "certificaterevocationlist")
                    {
                        DirectoryAttribute diratt = (DirectoryAttribute)de.Value;
                        int j = diratt.Count;
                        IEnumerator iter = diratt.GetEnumerator();
                        iter.Reset();
                        // The inner while loop walks the enumerator to its end on the first pass,
                        // so every value is parsed then and later passes of the for loop find no
                        // more values; l counts the values seen.
                        for (int i = 0; i < j; i++)
                        {
                            int l = 0;
                            while (iter.MoveNext())
                            {
                                l++;
                                byte[] value = (byte[])iter.Current;
                                X509Crl publishedCrl = prs.ReadCrl(value);
                                
                            }
                        }
                    }
                }
            }
            // The connection is disposed only after every search entry has been processed.
            connection.Dispose();
        }
    }
}
