using System.Collections.Generic;
using WindowsFirewallControl.Data;

namespace WindowsFirewallControl.Interfaces
{
    /// <summary>
    /// State and commands behind the new-rules wizard.
    /// </summary>
    public interface IWizardViewModel
    {
        List<RuleData> SelectedItems { get; set; }
        void ExecuteCustomizeRuleCommand(string action);
    }
}
