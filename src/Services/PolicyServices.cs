using System.Collections.Generic;
using System.Windows;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Views;

namespace WindowsFirewallControl.Services
{
    /// <summary>
    /// Policy jobs on part of the rules; the whole policy is imported, exported and restored by
    /// Manager.
    /// </summary>
    internal static class PolicyServices
    {
        /// <summary>
        /// Asks for a file, has the service write the given rules to it as a partial policy and
        /// reports the result as Manager does for the whole policy.
        /// </summary>
        internal static void ExportSelectedRules(Window owner, List<RuleData> rules)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = Manager.PolicyFilter };
            if (dialog.ShowDialog(owner) != true) return;
            var result = Manager.Instance.ProxyClient.ExportPartialPolicy(rules, dialog.FileName) ? ResultType.PolicyPartialExported : ResultType.PolicyExportFailed;
            new ResultDialog(result, owner, dialog.FileName).ShowDialog();
        }
    }
}
