using System.Drawing;
using System.Windows.Forms;
using ConcordConfigUI.Models;
using ConcordConfigUI.Services;

namespace ConcordConfigUI
{
    /// <summary>
    /// Shows the settings of one config file for editing and saves them back into it.
    /// </summary>
    public class MainForm : Form
    {
        private readonly ConfigService configService = new ConfigService();
        private readonly ConcordConfig config;

        public MainForm(string filePath)
        {
            configService.Load(filePath);
            config = configService.Parse();

            Text = "Concord Config - " + filePath;
            ClientSize = new Size(640, 720);

            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = config };
            var saveButton = new Button { Text = "Save", Dock = DockStyle.Bottom, Height = 32 };
            saveButton.Click += (s, e) => configService.Save(config);

            Controls.Add(grid);
            Controls.Add(saveButton);
        }
    }
}
