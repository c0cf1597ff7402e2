/*
 * Contract for a tab entry: its selection state, view model, name, icon and help page number.
 */
namespace WindowsFirewallControl.Interfaces
{
    public interface ITabItem
    {
        bool IsSelected { get; set; }

        ITabViewModel Tab { get; }

        string TabName { get; set; }

        string TabIcon { get; }

        int HelpPage { get; }
    }
}
