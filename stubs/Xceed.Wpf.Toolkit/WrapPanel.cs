// Stand-in for Xceed.Wpf.Toolkit (not served by any registry here): its WrapPanel, over WPF's own.
namespace Xceed.Wpf.Toolkit.Panels
{
    public class WrapPanel : System.Windows.Controls.WrapPanel
    {
    }
}
