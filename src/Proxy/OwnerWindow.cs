/*
 * Two owner window choices: the current window or the desktop.
 */
namespace WindowsFirewallControl.Proxy {
    public enum OwnerWindow {
        Current,
        Desktop
    }
}
