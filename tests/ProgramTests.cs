// Runs each program as the README starts it: in a fresh copy of stubs/data, the directory stand-in listening there.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests : IDisposable
{
    /// <summary>
    /// Four levels up from the test binaries' folder, as in tests/bin/Debug/net8.0, is the root
    /// that holds stubs/data and every project started here.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>
    /// xUnit builds a new instance per test, so every test gets its own temp folder, filled by the
    /// constructor and deleted in Dispose.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly Process server;

    public ProgramTests()
    {
        foreach (var file in Directory.GetFiles(Path.Combine(Root, "stubs/data")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        // Fails at once if something already answers on port 62222, since that process would
        // otherwise be tested in the server's place.
        Assert.False(Listening(), "port 62222 is taken");
        // Started with no arguments, LdapServer reads its CRLs from its working directory, which
        // Start sets to this test's folder.
        server = Start("stubs/LdapServer", "LdapServer");
        for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
    }

    public void Dispose()
    {
        // Waiting for exit frees port 62222 for the next test's constructor check before the
        // folder is removed.
        server.Kill();
        server.WaitForExit();
        Directory.Delete(folder, true);
    }

    static bool Listening()
    {
        try { new TcpClient("127.0.0.1", 62222).Dispose(); return true; }
        catch (SocketException) { return false; }
    }

    Process Start(string project, string name)
    {
        // The relative output path, e.g. bin/Debug/net8.0, is reused under each project, so every
        // project must be built with the same configuration and framework.
        string bin = Path.GetRelativePath(Path.Combine(Root, "tests"), AppContext.BaseDirectory);
        var info = new ProcessStartInfo("dotnet", Path.Combine(Root, project, bin, name + ".dll"))
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        info.Environment["LDAP_HOST"] = "127.0.0.1";
        info.Environment["LDAPVERSION"] = "3";
        return Process.Start(info);
    }

    (string Output, string Error, int Exit) Run(string project, string name)
    {
        using var run = Start(project, name);
        // Closing stdin at once gives a program that reads the console an end of input instead of
        // a wait.
        run.StandardInput.Close();
        // Reading stderr asynchronously while stdout is read to its end keeps a full stderr pipe
        // from blocking the child while this side waits on stdout.
        var error = run.StandardError.ReadToEndAsync();
        string output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        return (output, error.Result, run.ExitCode);
    }

    string[] RunUntilReadKey(string project, string name)
    {
        var (output, error, _) = Run(project, name);
        // With input redirected, Console.ReadKey throws, and the unhandled exception's stack trace
        // on stderr names ReadKey; that shows the program got that far, and the failing exit code
        // it causes is ignored.
        Assert.Contains("ReadKey", error);
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    Pkcs12Store Store(string file, string password)
    {
        var store = new Pkcs12StoreBuilder().Build();
        store.Load(File.OpenRead(Path.Combine(folder, file)), password.ToCharArray());
        return store;
    }

    void WriteCrl(string file, string issuer, BigInteger serial)
    {
        var store = Store("1.p12", "<pkcs12-password>");
        var generator = new X509V2CrlGenerator();
        // The issuer name is taken as given, not from the signing certificate, so the CRL can
        // claim any issuer, such as a base DN a search asks for.
        generator.SetIssuerDN(new X509Name(issuer));
        generator.SetThisUpdate(DateTime.UtcNow);
        generator.AddCrlEntry(serial, DateTime.UtcNow, CrlReason.KeyCompromise);
        var crl = generator.Generate(new Asn1SignatureFactory("GOST3411WITHECGOST3410", store.GetKey(store.Aliases.Single()).Key));
        // LdapServer rereads every *.crl in this folder on each request, so the file takes effect
        // without a restart.
        File.WriteAllBytes(Path.Combine(folder, file), crl.GetEncoded());
    }

    [Fact]
    public void ExampleCrlSignsItsCrlReadsItBackAndFetchesItFromTheDirectory()
    {
        WriteCrl("root.crl", "C=KZ,O=Security,CN=Test Root", BigInteger.One);
        var (output, error, exit) = Run("001_ExampleCRL/src", "ExampleCRL");

        Assert.True(exit == 0, error);
        Assert.Contains("Certificate with serial number 140c6c031ef45a5617cc9249daa098868fed13b6f30cd0ce1dbe95775146c554is revoked", output);
        // On Linux the Windows-style path is a plain file name, so Combine puts it in the test
        // folder; on Windows Combine returns the rooted path itself.
        var crl = new X509CrlParser().ReadCrl(File.ReadAllBytes(Path.Combine(folder, "c:\\crl.crl")));
        Assert.Equal("1.3.6.1.4.1.6801.1.5.8", crl.SigAlgOid);
        // Sorting both sides makes the check independent of entry order; a leading minus is a
        // serial whose DER INTEGER reads as negative.
        Assert.Equal(["-a3bc297556a7ef33606dfce9bcde0784654305a0091ad5f1227607efdc03d24", "140c6c031ef45a5617cc9249daa098868fed13b6f30cd0ce1dbe95775146c554"],
            crl.GetRevokedCertificates().Select(entry => entry.SerialNumber.ToString(16)).Order());
        var store = Store("1.p12", "<pkcs12-password>");
        var signer = store.GetCertificateChain(store.Aliases.Single())[0].Certificate;
        Assert.Equal(signer.SubjectDN, crl.IssuerDN);
        var verifier = SignerUtilities.GetSigner("GOST3411WITHECGOST3410");
        verifier.Init(false, signer.GetPublicKey());
        // The signature is checked with BouncyCastle directly over the TBS part, not through the
        // Kz.GammaTech classes.
        verifier.BlockUpdate(crl.GetTbsCertList());
        Assert.True(verifier.VerifySignature(crl.GetSignature()));
    }

    [Fact]
    public void TestCreatePkcs7SignsAndVerifiesACmsMessage()
    {
        Assert.Equal(["Sign and verify test started", "Success", "1.2.643.2.2.19", "1.2.643.2.2.9", "C=KZ,O=Security,CN=Lumos", "Ready"],
            RunUntilReadKey("002_TestCreatePkcs7/src", "TestCreatePkcs7"));
    }

    [Fact]
    public void OcspExampleGetsTheStatusOfItsCertificateFromTheDirectory()
    {
        const string serial = "-442997ee4ef24453e98f5feaaf9eebc8c24679a505810c221a25e127dec471d9";
        Assert.Equal(["Done", "Status OK"], RunUntilReadKey("003_OcspExample/src", "OcspExample"));
        var request = new OcspReq(File.ReadAllBytes(Path.Combine(folder, "req.bin")));
        Assert.Equal(serial, request.GetRequestList().Single().GetCertID().SerialNumber.ToString(16));
        Assert.Equal(OcspRespStatus.Successful, new OcspResp(File.ReadAllBytes(Path.Combine(folder, "resp.bin"))).Status);

        // LdapServer matches revocations by serial alone across all CRLs, so a CRL naming any
        // issuer, here CN=CA, turns the same request's answer to revoked.
        WriteCrl("revoked.crl", "CN=CA", new BigInteger(serial, 16));
        Assert.Equal(["Done", "Status not OK"], RunUntilReadKey("003_OcspExample/src", "OcspExample"));
    }

    [Fact]
    public void ConsoleApplication24SignsAndVerifiesAnXmlDocument()
    {
        Assert.Equal(["Xml signed", "Xml verifyed", "C=KZ,O=Security,CN=XML Signer"], RunUntilReadKey("004_ConsoleApplication24/src", "ConsoleApplication24"));
    }
}
