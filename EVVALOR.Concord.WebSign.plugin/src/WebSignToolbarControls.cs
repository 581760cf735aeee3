using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using Ixnemex.Concord.EE.IExtensions;
using NLog;

namespace EVVALOR.Concord.WebSign.plugin
{
    /// <summary>
    /// The plug-in's start: the Concord EE host puts its Container into the toolbar and hands it the open document.
    /// </summary>
    [Export(typeof(ICustomToolbarControls))]
    public class WebSignToolbarControls : ICustomToolbarControls
    {
        private static readonly Logger logger = LogManager.GetLogger("WebSignToolbarControls");

        public WebSignToolbarControls()
        {
            var webSignButton = new Button { Content = "WebSign", Margin = new Thickness(2) };
            webSignButton.Click += WebSignButton_Click;

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(webSignButton);
            Container = panel;
        }

        [Import]
        public IDocumentInfo DocumentInfo { get; set; }

        public Panel Container { get; }

        // opens the last used send window for the open document
        private void WebSignButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'WebSignButton_Click()'");

            var elementsInfo = DocumentInfo.GetElementsInfo?.Invoke();
            if (Properties.Settings.Default.TerminalMultiSignWinLastUsed)
            {
                new TerminalMultiSignWin(DocumentInfo.PDFFilePath, DocumentInfo.SignaturesInfo, elementsInfo).ShowDialog();
            }
            else
            {
                new WebMultiSignWin(DocumentInfo.PDFFilePath, DocumentInfo.SignaturesInfo, elementsInfo).ShowDialog();
            }
        }
    }
}
