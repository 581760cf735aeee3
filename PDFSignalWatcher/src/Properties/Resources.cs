namespace PDFSignalWatcher.Properties {
    
    
    /// <summary>
    ///   The program's resources, embedded in its assembly.
    /// </summary>
    internal class Resources {
        
        /// <summary>
        ///   The tray icon (a blank placeholder).
        /// </summary>
        internal static global::System.Drawing.Icon PrinterBridge {
            get {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("PDFSignalWatcher.Resources.PrinterBridge.ico")) {
                    return new global::System.Drawing.Icon(stream);
                }
            }
        }
    }
}
