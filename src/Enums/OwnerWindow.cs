/*
 * Owner choice: the current window or the desktop.
 */
namespace WindowsFirewallControl.Enums
{
    public enum OwnerWindow
    {
        Current = 0,
        Desktop
    }
}
