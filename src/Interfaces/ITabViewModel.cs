namespace WindowsFirewallControl.Interfaces
{
    /// <summary>
    /// The view model behind one tab of the main panel.
    /// </summary>
    public interface ITabViewModel
    {
    }
}
