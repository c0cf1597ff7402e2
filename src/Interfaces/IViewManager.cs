/*
 * The calls App and Manager use to bring up windows; for example, a tray click or a hot key opens
 * the main panel.
 */
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Update;

namespace WindowsFirewallControl.Interfaces
{
    /// <summary>
    /// Opens the program's windows and dialogs.
    /// </summary>
    internal interface IViewManager
    {
        bool IsPropertiesViewOpen { get; set; }
        void OpenMainPanel();
        void OpenRulesPanel();
        void OpenConnectionsPanel();
        /// <summary>
        /// The purpose defaults to Modify, so a caller that edits a rule passes only the rule.
        /// </summary>
        void OpenProperties(RuleData ruleData, ViewPurpose viewPurpose = ViewPurpose.Modify);
        void OpenUninstallDialog();
        void OpenLockDialog();
        bool OpenUpdateDialogResult(UpdateConfig updateConfig);
    }
}
