using WindowsFirewallControl.Common;
using WindowsFirewallControl.Interfaces;

namespace WindowsFirewallControl.ViewModels.MainPanel
{
    /// <summary>
    /// The shield tab; its view is UserControls/MainPanel/TabShield.
    /// </summary>
    internal class TabShieldViewModel : BaseViewModel, ITabViewModel
    {
    }
}
