using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PDFSignalWatcher.Properties;
using NLog;

namespace PDFSignalWatcher
{
    internal static class Program
    {
        private static readonly Logger logger = LogManager.GetLogger(nameof(PDFSignalWatcher) + "." + nameof(Program));

        [STAThread]
        static void Main()
        {
            const string AppMutexIdentifier = @"Local\Contoso.Signing.PDFSignalWatcher"; // avoid Global! 

            logger.Info(Assembly.GetExecutingAssembly().GetName().FullName);
            logger.Info($"Watcher started for User: {Environment.UserName}, in Session: {Process.GetCurrentProcess().SessionId}");

            using (Mutex mutex = new Mutex(false, AppMutexIdentifier))
            {
                try
                {
                    if (!mutex.WaitOne(TimeSpan.FromSeconds(2), false))
                    {
                        logger.Info("Failed to obtain the Mutex (another instance is running?)");
                        return;
                    }

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    //Initialize
                    logger.Trace("Working Directory: {0}", Directory.GetCurrentDirectory());
                    Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                    logger.Info($"Main application absolute path: {Path.GetFullPath(Settings.Default.MainAppLaunch)}");

                    WatcherContext context = new WatcherContext();
                    using (new ShutdownListener(context))
                    {
                        // Run watcher with tray UI
                        Application.Run(context);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }
    }
}
