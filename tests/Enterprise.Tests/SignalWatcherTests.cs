using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using PDFSignalWatcher;
using PDFWatcher.Contracts;
using Xunit;
using WatcherSettings = PDFSignalWatcher.Properties.Settings;

namespace Enterprise.Tests
{
    /// <summary>A custom action plug-in, as a customer writes one: the watcher loads it from Plugins\.</summary>
    public class ArchivingCustomAction : ICustomAction
    {
        public string Run(string pdfPath, string userName) => pdfPath.Replace(".pdf", "-" + userName + ".pdf");
    }

    /// <summary>Runs the watcher as the program does, with the display that the test command gives it.</summary>
    public class SignalWatcherTests
    {
        private readonly string concord = TestFiles.ConcordEEStandIn();
        private readonly string output = TestFiles.NewFolder();
        private readonly string signals;

        public SignalWatcherTests()
        {
            var programData = TestFiles.NewFolder();
            Environment.SetEnvironmentVariable("ProgramData", programData);
            signals = Environment.ExpandEnvironmentVariables(@"%ProgramData%\PDFPrinterSignal\Signals\");
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\NEEVIA\Neevia docuPrinter"))
            {
                key.SetValue("OutputPath", output);
            }
            WatcherSettings.Default["MainAppLaunch"] = concord;
            WatcherSettings.Default["CustomPluginName"] = "none.dll";
        }

        private string Print(string name)
        {
            File.WriteAllText(Path.Combine(output, name + ".pdf"), "%PDF-1.4");
            return Signal(name);
        }

        private string Signal(string name)
        {
            var signal = Path.Combine(signals, name + ".done");
            File.WriteAllText(signal, string.Empty);
            return signal;
        }

        private static void WaitUntilGone(string path)
        {
            for (int i = 0; i < 50 && File.Exists(path); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void EachSignalStartsTheMainAppWithItsPdfAndIsRemoved()
        {
            Directory.CreateDirectory(signals);
            var stale = Signal("stale");

            using (var context = new WatcherContext())
            {
                // Started as Main starts it; not disposed, since Mono's X11 driver can't destroy a plain NativeWindow.
                new ShutdownListener(context);
                Assert.False(File.Exists(stale));

                var signal = Print("Invoice 17");
                Assert.Equal(new[] { "[" + Path.Combine(output, "Invoice 17.pdf") + "]" }, TestFiles.StandInLog(concord, 1));
                WaitUntilGone(signal);
                Assert.False(File.Exists(signal));
            }
        }

        [Fact]
        public void ASignalWithoutItsPdfStartsNothing()
        {
            using (new WatcherContext())
            {
                var signal = Signal("ghost");

                Assert.Empty(TestFiles.StandInLog(concord, 1));
                Assert.True(File.Exists(signal));
            }
        }

        [Fact]
        public void TheCustomActionChangesThePathThatIsStarted()
        {
            var plugins = Path.Combine(TestFiles.BaseDir, "Plugins");
            Directory.CreateDirectory(plugins);
            File.Copy(typeof(ArchivingCustomAction).Assembly.Location, Path.Combine(plugins, "ArchivingAction.dll"), true);
            WatcherSettings.Default["CustomPluginName"] = "ArchivingAction.dll";

            using (new WatcherContext())
            {
                var signal = Print("contract");

                var expected = Path.Combine(output, "contract-" + Environment.UserName + ".pdf");
                Assert.Equal(new[] { "[" + expected + "]" }, TestFiles.StandInLog(concord, 1));
                WaitUntilGone(signal);
            }
        }
    }
}
