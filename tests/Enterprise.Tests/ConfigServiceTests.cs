using System.IO;
using System.Linq;
using ConcordConfigUI.Services;
using Xunit;

namespace Enterprise.Tests
{
    public class ConfigServiceTests
    {
        [Fact]
        public void EditedValuesAreSavedIntoTheSameFileAndTheRestStays()
        {
            var path = Path.Combine(TestFiles.NewFolder(), "Concord.EE.exe.config");
            File.Copy(TestFiles.RepoFile("stubs/ConcordEE/Concord.EE.exe.config"), path);
            var before = File.ReadAllLines(path);

            var service = new ConfigService();
            service.Load(path);
            var cfg = service.Parse();
            Assert.Equal("455, 443, 148, 34", cfg.PreSigningButtonDecline);
            Assert.Equal(new[] { "mnuAcquireLicense", "mnuStandby" }, cfg.HideControls);
            cfg.SignedReason = "Signed by Concord";
            cfg.DipParserMode = "REGEX";
            cfg.KeyStrength = 4096;
            cfg.WebSignLogJsonElements = true;
            cfg.LogMinLevel = "Info";
            cfg.CertSerialNumber = "0A1B";
            service.Save(cfg);

            var reread = new ConfigService();
            reread.Load(path);
            var back = reread.Parse();
            Assert.Equal("Signed by Concord", back.SignedReason);
            Assert.Equal("REGEX", back.DipParserMode);
            Assert.Equal(4096, back.KeyStrength);
            Assert.True(back.WebSignLogJsonElements);
            Assert.Equal("Info", back.LogMinLevel);
            Assert.Equal("0A1B", back.CertSerialNumber);

            var after = File.ReadAllLines(path);
            Assert.Equal(before.Length, after.Length);
            var changed = Enumerable.Range(0, before.Length).Where(i => before[i] != after[i]).Select(i => after[i].Trim());
            Assert.Equal(new[]
            {
                "<logger name=\"*\" minlevel=\"Info\" writeTo=\"file\" />",
                "<value>Signed by Concord</value>",
                "<value>REGEX</value>",
                "<value>4096</value>",
                "<value>True</value>",
                "<SerialNumber>0A1B</SerialNumber>",
            }, changed);
        }

        [Fact]
        public void CertificateSettingsLackingAnElementAreStillSaved()
        {
            var path = Path.Combine(TestFiles.NewFolder(), "Concord.EE.exe.config");
            File.WriteAllLines(path, File.ReadAllLines(TestFiles.RepoFile("stubs/ConcordEE/Concord.EE.exe.config")).Where(l => !l.Contains("<SerialNumber>")));

            var service = new ConfigService();
            service.Load(path);
            var cfg = service.Parse();
            cfg.CertPassword = "secret";
            service.Save(cfg);

            var saved = File.ReadAllText(path);
            Assert.Contains("<CertPassword>secret</CertPassword>", saved);
            Assert.DoesNotContain("<SerialNumber>", saved);
        }

        [Fact]
        public void AbsentSectionsAndSettingsGiveDefaults()
        {
            var path = Path.Combine(TestFiles.NewFolder(), "app.config");
            File.WriteAllText(path, "<configuration><applicationSettings>"
                + "<EVVALOR.Concord.DipParserPlugin.Properties.Settings><setting name=\"ParserMode\"><value>REGEX</value></setting>"
                + "<setting name=\"RegexIgnoreCase\"><value>maybe</value></setting></EVVALOR.Concord.DipParserPlugin.Properties.Settings>"
                + "</applicationSettings></configuration>");

            var service = new ConfigService();
            service.Load(path);
            var cfg = service.Parse();

            Assert.Equal("REGEX", cfg.DipParserMode);
            Assert.Equal("174, 76", cfg.DipDefaultSigSize);   // setting absent
            Assert.True(cfg.DipRegexIgnoreCase);                // not a bool
            Assert.Equal(2048, cfg.KeyStrength);                // section absent
            Assert.Equal("Document Approved", cfg.SignedReason);
            Assert.Equal("Debug", cfg.LogMinLevel);             // no nlog section
        }
    }
}
