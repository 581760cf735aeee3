using System.Configuration;
using System.Reflection;
using Xunit;

namespace Enterprise.Tests
{
    public class PrinterBridgeTests
    {
        private static readonly Assembly bridge = typeof(PDFPrinterBridge.InvisibleWindow).Assembly;

        /// <summary>The callback that Main hands to the NamedPipeManager, called as the pipe would.</summary>
        private static void ExecuteDestinationProgram(string destinationPath, params string[] args)
        {
            var settings = (ApplicationSettingsBase)bridge.GetType("PDFPrinterBridge.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["DestinationPath"] = destinationPath;
            bridge.GetType("PDFPrinterBridge.Program")
                .GetMethod("ExecuteDestinationProgram", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { args });
        }

        [Fact]
        public void HandedArgumentsStartTheDestinationQuoted()
        {
            var concord = TestFiles.ConcordEEStandIn();

            ExecuteDestinationProgram(concord, "/tmp/My Documents/invoice.pdf", "-print");

            Assert.Equal(new[] { "[/tmp/My Documents/invoice.pdf][-print]" }, TestFiles.StandInLog(concord, 1));
        }

        [Fact]
        public void QuitArgumentStartsNothing()
        {
            var concord = TestFiles.ConcordEEStandIn();

            ExecuteDestinationProgram(concord, "invoice.pdf", "-Q");

            Assert.Empty(TestFiles.StandInLog(concord, 1));
        }
    }
}
