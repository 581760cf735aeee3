using System.Windows.Controls;

namespace EVVALOR.Concord.WebSign.plugin
{
    /// <summary>
    /// One signer of the document for WebSign: name, email, mobile and order in a sequential send.
    /// </summary>
    public partial class SignerControl : UserControl
    {
        public SignerControl(string signerName, short order)
        {
            InitializeComponent();

            InitialSignerFieldValue = signerName;
            txtName.Text = signerName;
            txtOrder.Text = order.ToString();
        }

        /// <summary>
        /// The signer name of the document's signature fields.
        /// </summary>
        public string InitialSignerFieldValue { get; set; }

        public string InitialSignerName => InitialSignerFieldValue;

        public string SignerName => txtName.Text.Trim();

        public string Email
        {
            get { return txtEmail.Text.Trim(); }
            set { txtEmail.Text = value; }
        }

        public string Mobile
        {
            get { return txtMobile.Text.Trim(); }
            set { txtMobile.Text = value; }
        }

        public bool IncludeSigner
        {
            get { return chkInclude.IsChecked == true; }
            set { chkInclude.IsChecked = value; }
        }

        public short Order => short.TryParse(txtOrder.Text, out short order) ? order : (short)0;

        public void ToggleOrderControl(bool enabled)
        {
            txtOrder.IsEnabled = enabled;
        }
    }
}
