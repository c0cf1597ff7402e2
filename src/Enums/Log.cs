/*
 * Log filter choices: all, allowed only, blocked only, or none.
 */
namespace WindowsFirewallControl.Enums
{
    public enum Log
    {
        All = 0,
        Allowed,
        Blocked,
        None,
    }
}
