using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Pelralin.Send2SignPlugin;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>This test assembly is the host application: its Resources.resx holds the host's strings.</summary>
    public class Send2SignPluginTests
    {
        [Fact]
        public void LocalizedValuesComeFromTheHostsResourcesInTheUICulture()
        {
            // the host's config names it; under the test host, the setting is given here
            Pelralin.Send2SignPlugin.Properties.Settings.Default["PluginHosApp"] = "Enterprise.Tests";
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                Assert.Equal("Send to sign", LocalizationProvider.GetLocalizedValue<string>("SendToSign"));
                Assert.Equal("Document a.pdf was sent to 2 signers", LocalizationProvider.GetLocalizedValueFormat("DocumentSent", "a.pdf", 2));
                Assert.Null(LocalizationProvider.GetLocalizedValue<string>("NoSuchKey"));

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.Equal("Envoyer pour signature", LocalizationProvider.GetLocalizedValue<string>("SendToSign"));
                Assert.Equal("Document a.pdf was sent to 2 signers", LocalizationProvider.GetLocalizedValueFormat("DocumentSent", "a.pdf", 2));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        [Fact]
        public void RijndaelRoundTripsWithAFreshKeyAndWithTheBuiltInKey()
        {
            var data = Encoding.UTF8.GetBytes("contract.pdf signed by Dana Levi");
            using (var crypto = new RijndaelCryptoHelper())
            {
                var cipher = crypto.Encrypt(data, out byte[] key, out byte[] iv);
                Assert.Equal(32, key.Length);
                Assert.NotEqual(data, cipher);
                Assert.Equal(data, crypto.Decrypt(cipher, key, iv).ToArray());
                Assert.NotEqual(cipher, crypto.Encrypt(data, out _, out _));

                var builtIn = crypto.Encrypt(data);
                Assert.Equal(builtIn, crypto.Encrypt(data, null, null));
                Assert.Equal(data, crypto.Decrypt(builtIn).ToArray());
                Assert.Equal(data, crypto.Decrypt(builtIn, null, null).ToArray());
            }
        }
    }
}
