using System;
using EVVALOR.Gemini.Common.CertTools;
using EVVALOR.Gemini.Common.CertTools.Bouncy;
using Xunit;

namespace Enterprise.Tests
{
    public class CertificateGeneratorTests
    {
        [Fact]
        public void MakesASelfSignedCertificateWithItsPrivateKey()
        {
            var details = new CertificateDetails { Name = "Dana Levi", Email = "dana@example.org", Organization = "Example Ltd" };

            var cert = new CertificateGenerator().GenerateSelfSignedCertificate(details, 1024);

            Assert.Contains("CN=Dana Levi", cert.Subject);
            Assert.Contains("E=dana@example.org", cert.Subject);
            Assert.Contains("O=Example Ltd", cert.Subject);
            Assert.Equal(cert.Subject, cert.Issuer);
            Assert.Equal(1024, cert.PublicKey.Key.KeySize);
            Assert.Equal(3, cert.NotAfter.Year - cert.NotBefore.Year);
            Assert.True(Math.Abs((DateTime.Now - cert.NotBefore).TotalMinutes) < 5);
            Assert.True(cert.HasPrivateKey);
        }

        [Fact]
        public void KeyStrengthZeroTakesTheSetting()
        {
            var cert = new CertificateGenerator().GenerateSelfSignedCertificate(new CertificateDetails { Name = "Yossi Cohen" });

            Assert.Equal("CN=Yossi Cohen", cert.Subject);
            Assert.Equal(2048, cert.PublicKey.Key.KeySize);
        }
    }
}
