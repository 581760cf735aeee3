using System.Windows.Forms;

namespace PDFPrinterBridge
{
    /// <summary>
    /// The resident instance's window: never shown, out of the taskbar.
    /// </summary>
    public class InvisibleWindow : Form
    {
        public InvisibleWindow()
        {
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            WindowState = FormWindowState.Minimized;
        }

        protected override void SetVisibleCore(bool value)
        {
            if (!IsHandleCreated)
            {
                CreateHandle();
            }
            base.SetVisibleCore(false);
        }
    }
}
