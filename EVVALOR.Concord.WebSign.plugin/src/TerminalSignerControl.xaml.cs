using System.Windows.Controls;

namespace EVVALOR.Concord.WebSign.plugin
{
    /// <summary>
    /// One signer of the document at a passive terminal: name, retrieval code and group.
    /// </summary>
    public partial class TerminalSignerControl : UserControl
    {
        public TerminalSignerControl(string signerName, short groupNum)
        {
            InitializeComponent();

            InitialSignerFieldValue = signerName;
            txtName.Text = signerName;
            txtGroup.Text = groupNum.ToString();
        }

        /// <summary>
        /// The signer name of the document's signature fields.
        /// </summary>
        public string InitialSignerFieldValue { get; }

        public string SignerName => txtName.Text.Trim();

        public string RetrievalCode
        {
            get { return txtRetrievalCode.Text.Trim(); }
            set { txtRetrievalCode.Text = value; }
        }

        public bool IncludeSigner => chkInclude.IsChecked == true;

        public short GroupNum => short.TryParse(txtGroup.Text, out short group) ? group : (short)0;
    }
}
