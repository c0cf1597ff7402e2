/*
 * Traffic directions; the default value 0 is Outbound, not NotSet.
 */
namespace WindowsFirewallControl.Proxy {
    public enum Direction {
        Outbound,
        Inbound,
        BothWays,
        NotSet
    }
}
