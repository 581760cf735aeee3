using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NLog;
using PDFPrinterBridge.Properties;

namespace PDFPrinterBridge
{
    static class Program
    {
        private static readonly Logger logger = LogManager.GetLogger("PDFPrinterBridge");
        private static readonly Logger secondInstanceLogger = LogManager.GetLogger("PDFPrinterBridge2");
        private const string mutexName = "AB296E83-FE20-41D5-8C01-530FD5D092C2";
        private static Mutex _mutexApplication = null;
        private static NamedPipeManager<string[]> _namedPipeManager = new NamedPipeManager<string[]>();

        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(params string[] args)
        {
            _mutexApplication = new Mutex(true, mutexName + "_" + Environment.UserName, out bool createNew);

            logger.Trace("=> 'Main({0})'", string.Join(", ", args));

            if (createNew)
            {
                logger.Info(Assembly.GetExecutingAssembly().GetName().FullName);
                logger.Info("Username: {0}\\{1}", Environment.UserDomainName, Environment.UserName);
                logger.Info("Date: {0}, Destination application: {1}", DateTime.Now.ToShortDateString(), Environment.ExpandEnvironmentVariables(Settings.Default.DestinationPath));

                logger.Debug("First application instance");

                if (args.Any(ar => ar.Equals("-q", StringComparison.OrdinalIgnoreCase)))
                {
                    logger.Info("First instance with '-q' argument, quiting...");
                    return;
                }

                _namedPipeManager.StartServerListener(ExecuteDestinationProgram);

                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path)));

                string file = Assembly.GetEntryAssembly().Location;
                var fsw = new FileSystemWatcher(Path.GetDirectoryName(file), Path.GetFileName(file) + ".config")
                {
                    EnableRaisingEvents = true,
                };
                fsw.Changed += (s, eArgs) =>
                {
                    fsw.EnableRaisingEvents = false;
                    if (eArgs.ChangeType == WatcherChangeTypes.Changed)
                    {
                        Process.Start(new ProcessStartInfo()
                        {
                            Arguments = "/C ping 127.0.0.1 -n 2 && \"" + Application.ExecutablePath + "\"",
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            FileName = "cmd.exe"
                        });
                        Application.Exit();
                    }
                };

                if (Settings.Default.UseInvisibleWindow)
                {
                    Application.Run(new InvisibleWindow());
                }
                else
                {
                    Application.Run(new ApplicationContext());
                }
            }
            else
            {
                if (args.Any())
                {
                    secondInstanceLogger.Debug("Second instance, sending command args to the first instance.");

                    try
                    {
                        _namedPipeManager.SendData(args);
                    }
                    catch (Exception ex)
                    {
                        secondInstanceLogger.Error(ex);
                    }
                }
                else
                {
                    secondInstanceLogger.Info("Second instance call without parametes");
                }
            }
        }

        /// <summary>
        /// Open destination program using the call arguments from the PDF Printer
        /// </summary>
        private static void ExecuteDestinationProgram(string[] args)
        {
            logger.Debug("=> 'ExecuteDestinationProgram()'");

            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            logger.Debug(arguments);

            if (args.Any(ar => ar.Equals("-q", StringComparison.OrdinalIgnoreCase)))
            {
                logger.Debug("Application exit");
                Application.Exit();
                return;
            }

            string destinationEXE = Environment.ExpandEnvironmentVariables(Settings.Default.DestinationPath);

            string error = null;
            if (string.IsNullOrEmpty(destinationEXE))
            {
                error = "Configuration error: 'DestinationPath' key value is not set";
            }
            else if (!File.Exists(destinationEXE))
            {
                error = "'DestinationPath' config value (" + destinationEXE + ") could not be found";
            }
            if (error != null)
            {
                logger.Error(error);
                MessageBox.Show(
                    error,
                    "PDF Printer Bridge",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.ServiceNotification
                );
                return;
            }

            try
            {
                Process.Start(destinationEXE, arguments);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                MessageBox.Show(
                    ex.Message,
                    "PDF Printer Bridge",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.ServiceNotification
                );
            }
        }
    }
}
