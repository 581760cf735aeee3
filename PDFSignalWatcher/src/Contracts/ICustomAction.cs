namespace PDFWatcher.Contracts
{
    /// <summary>
    /// A custom action plug-in (Plugins\CustomPluginName): gets the printed PDF before the main application
    /// is started, and returns the path to start it with (null or empty: start nothing).
    /// </summary>
    public interface ICustomAction
    {
        string Run(string pdfPath, string userName);
    }
}
