using System.Windows;
using EVVALOR.Concord.WebSign.plugin.Enums;
using NLog;

namespace EVVALOR.Concord.WebSign.plugin
{
    /// <summary>
    /// Asks for the WebSign user name and password, and keeps them in the user's settings (the password encrypted).
    /// </summary>
    public partial class CredentialsWin : Window
    {
        private static readonly Logger logger = LogManager.GetLogger("CredentialsWin");

        public CredentialsWin(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            txtUsername.Text = Properties.Settings.Default.CSUsername;
        }

        public CredentialsWinStatus CredentialsStatus { get; private set; } = CredentialsWinStatus.Cancel;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'OkButton_Click()'");

            Properties.Settings.Default.CSUsername = txtUsername.Text.Trim();
            Properties.Settings.Default.CSPassEnc = pwdPassword.Password.UserEncrypt();
            Properties.Settings.Default.Save();
            RestClientExtensions.ResetToken();

            CredentialsStatus = CredentialsWinStatus.Ok;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            logger.Trace("=> 'CancelButton_Click()'");
            Close();
        }
    }
}
