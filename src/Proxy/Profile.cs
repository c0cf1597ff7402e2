/*
 * Profile levels High to Disabled, plus NotSet; the restore selector uses indices 0 to 3.
 */
namespace WindowsFirewallControl.Proxy {
    public enum Profile {
        High,
        Medium,
        Low,
        Disabled,
        NotSet
    }
}
