/*
 * Profile levels. NotSet, the last value, stops ViewManager from opening panels.
 */
namespace WindowsFirewallControl.Enums
{
    public enum Profile
    {
        High = 0,
        Medium,
        Low,
        Disabled,
        NotSet
    }
}
