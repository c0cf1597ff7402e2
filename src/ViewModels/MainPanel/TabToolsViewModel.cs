/*
 * Backs the tools tab; its constructor only copies IsAvailable from Manager.Instance.
 */
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Interfaces;

namespace WindowsFirewallControl.ViewModels.MainPanel {
    public class TabToolsViewModel : BaseViewModel, ITabViewModel {
        public TabToolsViewModel() {
            IsAvailable = Manager.Instance.IsAvailable;
        }
    }
}
