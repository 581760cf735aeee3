using System;
using System.Windows.Forms;

namespace ConcordConfigUI
{
    static class Program
    {
        /// <summary>
        /// Opens the Concord EE config file named by the first argument, or chosen in a dialog.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string filePath = args.Length > 0 ? args[0] : null;
            if (filePath == null)
            {
                using (var dialog = new OpenFileDialog { Filter = "Config files (*.config)|*.config|All files (*.*)|*.*" })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return;
                    filePath = dialog.FileName;
                }
            }

            MainForm form;
            try
            {
                form = new MainForm(filePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Can't load " + filePath + ": " + ex.Message, "Concord Config", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Application.Run(form);
        }
    }
}
