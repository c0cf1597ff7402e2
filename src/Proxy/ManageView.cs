namespace WindowsFirewallControl.Proxy
{
    /// <summary>
    /// Exactly one of these three views is shown in the management window at a time.
    /// </summary>
    public enum ManageView
    {
        /// <summary>Manage Rules view is active.</summary>
        ManageRules,

        /// <summary>Connections Log view is active.</summary>
        ConnectionsLog,

        /// <summary>New Rules Wizard view is active.</summary>
        NewRulesWizard
    }
}
