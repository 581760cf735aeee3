/*
 * Saves the owner window's current signer setup as a named workflow XML file that the load dialog
 * can offer later. OK checks that the trimmed name is a valid file name and asks before
 * overwriting wf_<name>.xml. It then builds a WebSignWorkFlow from the owner's SignerControl
 * children and radio choice and serializes it. The stored profile name is the initial signer names
 * joined by "-", which is the key the load dialog matches on. The owner must be a WebMultiSignWin.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
using System.Xml.Serialization;

namespace EVVALOR.Concord.WebSign.plugin
{
    public partial class SaveWorkflowWin : Window
    {
        private static Logger logger = LogManager.GetLogger("SaveWorkflowWin");

        private string wfDirectory;

        public SaveWorkflowWin(Window owner, string wfDirectory)
        {
            this.InitializeComponent();
            this.Owner = owner;

            this.wfDirectory = wfDirectory;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'Window_Loaded()'");
            this.txtWFName.Focus();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'OkButton_Click()'");

            string wfName = this.txtWFName.Text.Trim();
            // Blank names never get here because TextBox_TextChanged keeps OK disabled for them;
            // this rejects names containing characters not allowed in file names.
            if (wfName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show(this, "'" + wfName + "' can't be a file name, please choose another name", "Workflow Name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // For example, "Monthly" becomes wf_Monthly.xml in the workflow directory.
            string filename = System.IO.Path.Combine(this.wfDirectory, "wf_" + wfName + ".xml");

            if (File.Exists(filename))
            {
                if (MessageBox.Show(this, "Workflow named '" + wfName + "' already exists, overwrite  it?", "Workflow Name", MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.No)
                    return;
            }

            WebMultiSignWin owner = this.Owner as WebMultiSignWin;
            string[] currentNames = (owner.signersStack.Children).OfType<SignerControl>().Select(sc => sc.InitialSignerName).ToArray();

            WebSignWorkFlow wf = new WebSignWorkFlow();
            wf.ProfileName = string.Join("-", currentNames);
            // A null radio state is saved as sequential.
            wf.SendMethod = (owner.rdoParallel.IsChecked == true) ? SendMethod.Parallel : SendMethod.Sequential;
            IList<WebSignWorkFlowSigner> wfsigners = new List<WebSignWorkFlowSigner>();
            foreach (SignerControl sc in (owner.signersStack.Children).OfType<SignerControl>())
            {
                wfsigners.Add(new WebSignWorkFlowSigner()
                {
                    Name = sc.SignerName,
                    Email = sc.Email,
                    Mobile = sc.Mobile,
                    include = sc.IncludeSigner,
                    order = sc.Order
                });
            }
            wf.Signers = wfsigners.ToArray();

            var serializer = new XmlSerializer(typeof(WebSignWorkFlow));
            // StreamWriter replaces any existing file, which is why overwriting is confirmed
            // above.
            using (TextWriter writer = new StreamWriter(filename))
                serializer.Serialize(writer, wf);

            // The window closes before the confirmation appears, so the message box is shown
            // without an owner.
            this.Close();
            MessageBox.Show("Workflow '" + wfName + "' saved successfully", "Workflow", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'CancelButton_Click()'");
            this.Close();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text made only of whitespace counts as empty.
            this.btnOk.IsEnabled = (sender as TextBox).Text.Trim() != string.Empty;
        }
    }
}
