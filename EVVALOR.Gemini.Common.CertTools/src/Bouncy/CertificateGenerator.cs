using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using EVVALOR.Gemini.Common.CertTools.Bouncy.Properties;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace EVVALOR.Gemini.Common.CertTools.Bouncy
{
    /// <summary>
    /// Generates self-signed certificates with BouncyCastle: key strength, validity years and
    /// signature algorithm come from the settings.
    /// </summary>
    public class CertificateGenerator : ICertificateGenerator
    {
        #region ICertificateGenerator members

        public X509Certificate2 GenerateSelfSignedCertificate(CertificateDetails certificateDetails, int keyStrength = 0)
        {
            if (certificateDetails == null)
            {
                throw new ArgumentNullException(nameof(certificateDetails));
            }

            var random = new SecureRandom();

            var keyPairGenerator = new RsaKeyPairGenerator();
            keyPairGenerator.Init(new KeyGenerationParameters(random, keyStrength == 0 ? Settings.Default.KeyStrength : keyStrength));
            AsymmetricCipherKeyPair keyPair = keyPairGenerator.GenerateKeyPair();

            var subject = new X509Name(certificateDetails.FormattedSubject);
            var notBefore = DateTime.UtcNow;

            var certificateGenerator = new X509V3CertificateGenerator();
            certificateGenerator.SetSerialNumber(BigIntegers.CreateRandomInRange(BigInteger.One, BigInteger.ValueOf(long.MaxValue), random));
            certificateGenerator.SetIssuerDN(string.IsNullOrEmpty(certificateDetails.IssuerName) ? subject : new X509Name("CN=" + certificateDetails.IssuerName));
            certificateGenerator.SetSubjectDN(subject);
            certificateGenerator.SetNotBefore(notBefore);
            certificateGenerator.SetNotAfter(notBefore.AddYears(Settings.Default.TotalYears));
            certificateGenerator.SetPublicKey(keyPair.Public);

            var certificate = certificateGenerator.Generate(new Asn1SignatureFactory(Settings.Default.SigAlgorithm, keyPair.Private, random));

            // certificate and private key through PKCS#12
            string friendlyName = certificateDetails.FriendlyName ?? certificateDetails.Name;
            string password = ToPlainString(certificateDetails.Password);

            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(keyPair.Private), new[] { new X509CertificateEntry(certificate) });

            using (var stream = new MemoryStream())
            {
                store.Save(stream, password.ToCharArray(), random);

                return new X509Certificate2(stream.ToArray(), password, X509KeyStorageFlags.Exportable);
            }
        }

        #endregion

        #region private methods

        private static string ToPlainString(SecureString secureString)
        {
            if (secureString == null)
            {
                return string.Empty;
            }

            IntPtr bstr = Marshal.SecureStringToBSTR(secureString);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(bstr);
            }
        }

        #endregion
    }
}
