/*
 * Runs as a tray application that watches a signal folder under ProgramData for new .done files
 * and, for each one, opens the matching PDF from the printer's output folder in the configured
 * main application. The constructor builds the tray menu, loads an optional ICustomAction plugin,
 * clears old signals and starts the FileSystemWatcher. Each Created event flows through
 * ProcessSignal, LaunchMainApp and GetPrintedPdfOutputPath. Shutdown hides the icon and ends the
 * message loop, and Dispose releases the icon and the watcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NLog;
using PDFWatcher.Contracts;
using PDFSignalWatcher.Properties;
using System.Linq;

namespace PDFSignalWatcher
{
    public class WatcherContext : ApplicationContext
    {
        private static readonly Logger logger;

        static WatcherContext()
        {
            logger = LogManager.GetLogger(nameof(WatcherContext));

            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string assemblyName = new AssemblyName(args.Name).Name + ".dll";
                string pluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");
                string assemblyPath = Path.Combine(pluginFolder, assemblyName);

                if (File.Exists(assemblyPath))
                {
                    return Assembly.LoadFrom(assemblyPath);
                }
                return null;
            };
        }

        /// <summary>
        /// Gives the session id attached to the physical console, which is compared with this
        /// process's session when session filtering is on.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = nameof(WTSGetActiveConsoleSessionId))]
        public static extern uint WTSGetActiveConsoleSessionId();

        private FileSystemWatcher _watcher;
        private NotifyIcon _trayIcon;
        private readonly ICustomAction _customAction;

        public WatcherContext()
        {
            logger.Debug($"=> '{nameof(WatcherContext)}()' constructor");
            logger.Debug("PDFPrinter config value: {0}", Settings.Default.PDFPrinter);

            // Setup tray icon
            _trayIcon = new NotifyIcon()
            {
                Icon = Resources.PrinterBridge,
                Text = "PDF Signal Watcher",
                Visible = true
            };

            // Restart starts a new instance and then ends this one's message loop. Exit asks for
            // confirmation and shuts down only on Yes.
            _trayIcon.ContextMenu = new ContextMenu(new MenuItem[] {
                new MenuItem("About", ( s, e ) =>
                {
                    logger.Debug("'About' menu item clicked");
                    _trayIcon.ShowBalloonTip( 3000, "PDF Signal Watcher", $"Active bridge between PDF printer and {Settings.Default.Brand} PDF signing system", ToolTipIcon.Info );
                }),
                new MenuItem("Restart", ( s, e ) =>
                {
                    logger.Debug("'Restart' menu item clicked");
                    Application.Restart();
                    Shutdown();
                }),
                new MenuItem("-"),
                new MenuItem("Exit", ( s, e ) =>
                {
                    logger.Debug("'Exit' menu item clicked");

                    var dr = MessageBox.Show( $"Exiting this utility will terminate the linkage between printing PDF files and " +
                        $"launching them with {Settings.Default.Brand} PDF signing system\n\n" +
                        "Are you sure you want to exit?", 
                        "PDF Signal Watcher", 
                        MessageBoxButtons.YesNo, 
                        MessageBoxIcon.Warning );

                    if ( dr == DialogResult.Yes )
                    {
                        _trayIcon.Visible = false;
                        Shutdown();
                    }
                } )
            });

            // This is null when the plugin file is missing, has no exported class implementing
            // ICustomAction, or fails to load. In that case LaunchMainApp uses the PDF path
            // unchanged.
            _customAction = LoadCustomAssembly();

            // Watch for new signal files
            string signalFolder = Environment.ExpandEnvironmentVariables( @"%ProgramData%\PDFPrinterSignal\Signals\" );
            if ( !Directory.Exists( signalFolder ) )
            {
                logger.Info("Creating directory: {0}", signalFolder);
                Directory.CreateDirectory( signalFolder );
            }
            else // clear previous signals
            {
                // Leftover *.done signals are deleted at startup, and any file that cannot be
                // deleted is skipped silently.
                string[] donefiles = Directory.GetFiles( signalFolder, "*.done" );
                foreach ( string donefile in donefiles )
                {
                    try
                    {
                        File.Delete( donefile );
                    }
                    catch { }
                }
            }
            
            _watcher = new FileSystemWatcher( signalFolder, "*.done" );
            // The handler runs once for each created .done file, and its full path is the only
            // input ProcessSignal gets.
            _watcher.Created += ( s, e ) => ProcessSignal( e.FullPath );
            _watcher.EnableRaisingEvents = true;
        }

        private ICustomAction LoadCustomAssembly()
        {
            logger.Debug($"=> '{nameof(LoadCustomAssembly)}()'");

            string pluginFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", 
                Settings.Default.CustomPluginName);
            if ( !File.Exists( pluginFile ) )
            {
                logger.Info("Custom plugin file not found: {0}", pluginFile);
                return null;
            }
            try
            {
                Assembly assembly = Assembly.LoadFrom(pluginFile);
                // Takes the first exported class assignable to ICustomAction.
                // Activator.CreateInstance needs it to have a public parameterless constructor.
                Type type = assembly.GetExportedTypes().FirstOrDefault(t => typeof(ICustomAction).IsAssignableFrom(t) && t.IsClass);
                if (type != null)
                {
                    logger.Info("Custom plugin assembly loaded successfully");
                    return Activator.CreateInstance(type) as ICustomAction;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to load compiled plugin DLL.");
            }
            return null;
        }

        private void ProcessSignal( string signalPath )
        {
            logger.Debug($"=> '{nameof(ProcessSignal)}({{0}})'", signalPath);

            try
            {
                // The signal's base name picks the PDF, so 'Invoice42.done' maps to
                // 'Invoice42.pdf'.
                string pdffile = Path.GetFileNameWithoutExtension( signalPath ) + ".pdf";
                bool launched = LaunchMainApp( pdffile );
                if ( launched )
                {
                    // The signal file is removed only after a successful launch and a one-second
                    // pause. When LaunchMainApp returns false, the .done file stays in the folder.
                    Thread.Sleep( 1000 );

                    if ( File.Exists( signalPath ) )
                    {
                        try
                        {
                            File.Delete( signalPath );
                        }
                        catch { }
                    }
                }
            }
            catch ( Exception ex )
            {
                logger.Error( ex, $"Exception occurred during '{nameof( ProcessSignal )}()'" );

                // Any exception from the launch path is logged and shown with ServiceNotification,
                // so the box appears on the active desktop.
                MessageBox.Show( ex.Message, 
                    "Error on PDF Signal Watcher",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error,
                    MessageBoxDefaultButton.Button1,
                    MessageBoxOptions.ServiceNotification
                    );
            }
        }

        private bool LaunchMainApp( string pdfName )
        {
            logger.Debug($"=> '{nameof(LaunchMainApp)}({{0}})'", pdfName );

            // A null result means no output folder could be read, so nothing is launched.
            string docuOutputPath = GetPrintedPdfOutputPath();
            if ( docuOutputPath == null )
            {
                logger.Debug("Failed to get registry OutputPath");
                return false;
            }

            string pdfPath = Path.Combine(docuOutputPath, pdfName);

            // A single 250 ms wait gives the PDF one more chance to appear after its signal.
            if ( !File.Exists( pdfPath ) ) Thread.Sleep( 250 );
            if ( File.Exists(pdfPath) )
            {
                if ( Settings.Default.UseSessionFiltering )
                {
                    logger.Debug( "'UseSessionFiltering' config key is ON" );

                    uint activeSession = WTSGetActiveConsoleSessionId();
                    int currentSession = Process.GetCurrentProcess().SessionId;

                    // With filtering on, only an instance running in the console session launches
                    // the app. Instances in other sessions return false, so their signal file is
                    // kept.
                    if ( (int)activeSession != currentSession )
                    {
                        logger.Debug( "Current session Id, not equal to the Active Console session Id, skipping application launch" );
                        return false;
                    }
                }

                // The plugin gets the path and user name and returns the path to open. A null or
                // empty result suppresses the launch, yet the method still returns true, so the
                // signal is deleted.
                if ( _customAction != null )
                    pdfPath = _customAction.Run( pdfPath, Environment.UserName );

                // The path is quoted so that spaces in it stay a single argument to the
                // MainAppLaunch program.
                if ( !string.IsNullOrEmpty(pdfPath) ) Process.Start( Settings.Default.MainAppLaunch, "\"" + pdfPath + "\"" );
                return true;
            }
            else
            {
                logger.Info("PDF file not found: {0}", pdfPath);
                return false;
            }
        }

        private string GetPrintedPdfOutputPath()
        {
            logger.Trace($"=> '{nameof(GetPrintedPdfOutputPath)}()'");

            try
            {
                // Reads OutputPath from a fixed per-user key. The result is null when the key is
                // absent, the value is not a string, or the read throws.
                using ( RegistryKey key = Registry.CurrentUser.OpenSubKey( @"Software\NEEVIA\Neevia docuPrinter" ) )
                {
                    if ( key != null )
                        return key.GetValue( "OutputPath" ) as string;
                    return null;
                }
            }
            catch ( Exception ex )
            {
                logger.Error( ex, $"Exception occurred during '{nameof(GetPrintedPdfOutputPath)}()'" );
                return null;
            }
        }

        public void Shutdown()
        {
            logger.Debug($"=> '{nameof(Shutdown)}()'");

            // Called from the menu and from ShutdownListener. Hiding the icon first keeps it from
            // lingering in the tray.
            if ( _trayIcon != null ) _trayIcon.Visible = false;
            ExitThread();
        }

        protected override void Dispose( bool disposing )
        {
            logger.Debug($"=> '{nameof(Dispose)}({disposing})'");

            // Managed resources are released only on explicit disposal.
            if ( disposing )
            {
                _trayIcon?.Dispose();
                _watcher?.Dispose();
            }
            base.Dispose( disposing );
        }
    }
}
