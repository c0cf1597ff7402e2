/*
 * The views that can be active: rules, connections and wizard.
 */
namespace WindowsFirewallControl.Proxy {
    public enum ActiveView {
        Rules,
        Connections,
        Wizard
    }
}
