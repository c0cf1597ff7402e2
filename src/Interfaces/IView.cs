/*
 * Contract for views that save user settings and expose a header context menu.
 */
using System.Windows.Controls;

namespace WindowsFirewallControl.Interfaces
{
    public interface IView
    {
        void SaveUserSettings();

        ContextMenu HeaderContextMenu { get; }
    }
}
