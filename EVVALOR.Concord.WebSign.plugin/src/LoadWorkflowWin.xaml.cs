/*
 * Lets the user pick a saved signer workflow that matches the owner window's current signer list,
 * and applies it to that window at once. The constructor records the owner's SignerControl
 * children and parallel choice. It then scans the directory for wf_*.xml files and lists those
 * whose profile name equals the current initial signer names joined by "-". Selecting an entry
 * rereads that file and rebuilds the owner's signer stack and send-method radios. OK keeps that
 * state, while Cancel puts the recorded setup back if a selection was made. The owner must be a
 * WebMultiSignWin.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Xml.Serialization;

namespace EVVALOR.Concord.WebSign.plugin
{
    public partial class LoadWorkflowWin : Window
    {
        private static Logger logger = LogManager.GetLogger("LoadWorkflowWin");

        private string wfDirectory;
        private IList<SignerControl> originalsigners;
        private bool? originalParallel;
        /// <summary>
        /// Captures the text between "wf_" and ".xml", so "wf_Monthly.xml" gives "Monthly" as the
        /// combo box label.
        /// </summary>
        private Regex rgxWfName = new Regex(@"wf_(.*)\.xml", RegexOptions.Compiled);

        public LoadWorkflowWin(Window owner, string wfDirectory)
        {
            this.InitializeComponent();
            this.Owner = owner;

            this.wfDirectory = wfDirectory;
            // Recorded before any selection replaces the stack, so Cancel can put back these same
            // control instances.
            this.originalsigners = ((owner as WebMultiSignWin).signersStack.Children).OfType<SignerControl>().ToList();
            this.originalParallel = (owner as WebMultiSignWin).rdoParallel.IsChecked;

            // For initial names A, B and C this gives "A-B-C"; only workflows saved with exactly
            // this profile, ignoring case, are listed.
            string currentwfName = string.Join("-", this.originalsigners.Select(sc => sc.InitialSignerName));
            logger.Debug("Current [signers list] profile: {0}", currentwfName);

            var serializer = new XmlSerializer(typeof(WebSignWorkFlow));
            // Only the top directory is searched, and each match is fully deserialized, so a
            // malformed file throws here.
            string[] files = Directory.GetFiles(this.wfDirectory, "wf_*.xml", SearchOption.TopDirectoryOnly);
            foreach (string fname in files)
            {
                using (TextReader reader = new StreamReader(fname))
                {
                    var wf = (WebSignWorkFlow)serializer.Deserialize(reader);
                    if (wf.ProfileName.Equals(currentwfName, StringComparison.OrdinalIgnoreCase))
                    {
                        // valid Workflow fro currentwfname
                        string wfName = rgxWfName.Match(System.IO.Path.GetFileName(fname)).Groups[1].Value;
                        // Tag keeps the full path so the selection handler can reload the file.
                        this.cmboWFNames.Items.Add(new ComboBoxItem() { Content = wfName, Tag = fname });
                    }
                }
            }
            logger.Debug("After loading the Workflow names to the ComboBox");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'Window_Loaded()'");
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'OkButton_Click()'");
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'CancelButton_Click()'");
            // OK is enabled only by a selection, so this shows whether the owner's stack has been
            // replaced.
            if (this.btnOk.IsEnabled)
            {
                // Workflow Loaded; so restore current Signers setup
                WebMultiSignWin owner = this.Owner as WebMultiSignWin;
                owner.signersStack.Children.Clear();
                foreach (SignerControl sc in this.originalsigners)
                {
                    owner.signersStack.Children.Add(sc);
                }
                owner.rdoParallel.IsChecked = this.originalParallel;
                // originalParallel is nullable, so if it was null both radios are set to null.
                owner.rdoSequential.IsChecked = !this.originalParallel;
            }

            this.Close();
        }

        private void CmboWFNames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            logger.Trace("=> 'CmboWFNames_SelectionChanged()'");
            this.btnOk.IsEnabled = true;

            WebSignWorkFlow wf = null;
            var serializer = new XmlSerializer(typeof(WebSignWorkFlow));
            // The file is read again rather than cached, so changes made since the dialog opened
            // are picked up.
            using (TextReader reader = new StreamReader((((sender as ComboBox).SelectedItem as ComboBoxItem).Tag as string)))
            {
                wf = (WebSignWorkFlow)serializer.Deserialize(reader);
            }

            WebMultiSignWin owner = this.Owner as WebMultiSignWin;
            // Any other SendMethod value leaves the radios as they are.
            switch (wf.SendMethod)
            {
                case SendMethod.Parallel:
                    owner.rdoParallel.IsChecked = true;
                    owner.rdoSequential.IsChecked = false;
                    break;
                case SendMethod.Sequential:
                    owner.rdoParallel.IsChecked = false;
                    owner.rdoSequential.IsChecked = true;
                    break;
            }


            owner.signersStack.Children.Clear();
            var initialnames = this.originalsigners.Select(sc => sc.InitialSignerName).ToArray(); // the profile name matched them joined by '-'
            logger.Trace(string.Join(", ", initialnames));
            for (int i = 0; i < wf.Signers.Length; i++)
            {
                WebSignWorkFlowSigner signer = wf.Signers[i];
                SignerControl sc = new SignerControl(signer.Name, signer.order);
                // Pairs the i-th saved signer with the i-th original initial name; the matching
                // profile name is what ties the two lists in order.
                sc.InitialSignerFieldValue = initialnames[i];
                sc.Email = signer.Email;
                sc.Mobile = signer.Mobile;
                sc.IncludeSigner = signer.include;

                owner.signersStack.Children.Add(sc);
            }
        }
    }
}
