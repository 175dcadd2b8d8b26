// Stand-in for the GOST library's PKCS#12 key store over BouncyCastle's Pkcs12Store.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Pkcs;
using Kz.GammaTech.Crypto;
using Kz.GammaTech.X509;

namespace Kz.GammaTech.Pkcs
{
    public class Pkcs12Store
    {
        private readonly Org.BouncyCastle.Pkcs.Pkcs12Store store = new Pkcs12StoreBuilder().Build();

        public Pkcs12Store(Stream input, char[] password) => store.Load(input, password);

        public IEnumerable<string> Aliases => store.Aliases;

        public bool IsKeyEntry(string alias) => store.IsKeyEntry(alias);

        public AsymmetricKeyEntry GetKey(string alias) => new(new AsymmetricKeyParameter(store.GetKey(alias).Key));

        public X509CertificateEntry[] GetCertificateChain(string alias) =>
            store.GetCertificateChain(alias).Select(entry => new X509CertificateEntry(new X509Certificate(entry.Certificate.CertificateStructure))).ToArray();

        internal static (Org.BouncyCastle.Crypto.AsymmetricKeyParameter Key, X509Certificate Certificate) ReadSigner(Stream input, string password)
        {
            var store = new Pkcs12Store(input, password.ToCharArray());
            string alias = store.Aliases.First(store.IsKeyEntry);
            return (store.GetKey(alias).Key.Key, store.GetCertificateChain(alias)[0].Certificate);
        }
    }

    public record AsymmetricKeyEntry(AsymmetricKeyParameter Key);

    public record X509CertificateEntry(X509Certificate Certificate);
}
