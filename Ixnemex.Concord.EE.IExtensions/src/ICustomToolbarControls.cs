/*
 * Exposes a WPF Panel for extra toolbar controls.
 */
using System.Windows.Controls;

namespace Ixnemex.Concord.EE.IExtensions
{
    public interface ICustomToolbarControls
    {
        Panel Container { get; }
    }
}
