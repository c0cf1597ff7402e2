/*
 * Two owner parents: the control panel and the rules panel.
 */
namespace WindowsFirewallControl.Proxy {
    public enum OwnerParent {
        ControlPanel,
        RulesPanel
    }
}
