/*
 * Which connections are logged: all, only allowed, only blocked, or none.
 */
namespace WindowsFirewallControl.Proxy {
    public enum Log {
        All,
        Allowed,
        Blocked,
        None
    }
}
