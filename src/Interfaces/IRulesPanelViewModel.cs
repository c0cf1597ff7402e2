namespace WindowsFirewallControl.Interfaces
{
    /// <summary>
    /// State and commands behind the rules panel: the rules list's, with the panel itself.
    /// </summary>
    public interface IRulesPanelViewModel : IRulesViewModel
    {
        IRulesPanelView View { get; set; }
        void OnClosing();
    }
}
