// Runs each program as the README starts it: in a fresh copy of stubs/data, the directory stand-in listening there.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests : IDisposable
{
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly Process server;

    public ProgramTests()
    {
        foreach (var file in Directory.GetFiles(Path.Combine(Root, "stubs/data")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        server = Start("stubs/LdapServer", "LdapServer");
        for (int i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
    }

    public void Dispose()
    {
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
        run.StandardInput.Close();
        var error = run.StandardError.ReadToEndAsync();
        string output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();
        return (output, error.Result, run.ExitCode);
    }

    string[] RunUntilReadKey(string project, string name)
    {
        var (output, error, _) = Run(project, name);
        Assert.Contains("ReadKey", error);
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void ExampleCrlSignsItsCrlReadsItBackAndFetchesItFromTheDirectory()
    {
        var (output, error, exit) = Run("001_ExampleCRL/src", "ExampleCRL");

        Assert.True(exit == 0, error);
        Assert.Contains("Certificate with serial number 140c6c031ef45a5617cc9249daa098868fed13b6f30cd0ce1dbe95775146c554is revoked", output);
        var crl = new X509CrlParser().ReadCrl(File.ReadAllBytes(Path.Combine(folder, "c:\\crl.crl")));
        Assert.Equal("1.3.6.1.4.1.6801.1.5.8", crl.SigAlgOid);
        Assert.Equal(["-a3bc297556a7ef33606dfce9bcde0784654305a0091ad5f1227607efdc03d24", "140c6c031ef45a5617cc9249daa098868fed13b6f30cd0ce1dbe95775146c554"],
            crl.GetRevokedCertificates().Select(entry => entry.SerialNumber.ToString(16)).Order());
        var store = new Pkcs12StoreBuilder().Build();
        store.Load(File.OpenRead(Path.Combine(folder, "1.p12")), "<pkcs12-password>".ToCharArray());
        var verifier = SignerUtilities.GetSigner("GOST3411WITHECGOST3410");
        verifier.Init(false, store.GetCertificateChain(store.Aliases.Single())[0].Certificate.GetPublicKey());
        verifier.BlockUpdate(crl.GetTbsCertList());
        Assert.True(verifier.VerifySignature(crl.GetSignature()));
    }

    [Fact]
    public void TestCreatePkcs7SignsAndVerifiesACmsMessage()
    {
        Assert.Equal(["Sign and verify test started", "Success", "1.2.643.2.2.19", "1.2.643.2.2.9", "C=KZ,O=Security,CN=Lumos", "Ready"],
            RunUntilReadKey("002_TestCreatePkcs7/src", "TestCreatePkcs7"));
    }
}
