/*
 * Purpose of a properties view. ViewManager makes Customize views children of the connections
 * panel.
 */
namespace WindowsFirewallControl.Enums
{
    public enum ViewPurpose
    {
        Create = 0,
        Customize,
        Merge,
        Modify
    }
}
