/*
 * Supplies the About tab with availability and activation flags, copied once from Manager at
 * construction, and a version line combining the product name with App.ApplicationVersion.
 */
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Interfaces;

namespace WindowsFirewallControl.ViewModels.MainPanel
{
    public class TabAboutViewModel : BaseViewModel, ITabViewModel
    {
        public TabAboutViewModel()
        {
            IsAvailable = Manager.Instance.IsAvailable;
            IsActivated = Manager.Instance.IsActivated;
        }

        public string Version { get { return string.Format("Windows Firewall Control {0}", App.ApplicationVersion); } }
    }
}
