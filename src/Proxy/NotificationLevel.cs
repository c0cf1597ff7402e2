/*
 * Notification levels from High down to Disabled, each shown as one radio flag.
 */
namespace WindowsFirewallControl.Proxy {
    public enum NotificationLevel {
        High,
        Medium,
        Low,
        Disabled
    }
}
