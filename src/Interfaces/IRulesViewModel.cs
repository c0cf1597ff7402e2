using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Interfaces
{
    /// <summary>
    /// State and commands behind the rules list.
    /// </summary>
    public interface IRulesViewModel
    {
        ObservableCollection<RuleData> RuleItems { get; }
        List<RuleData> SelectedItems { get; set; }
        int ItemsCount { get; set; }
        int Display { get; set; }
        int Filter { get; set; }
        DeferredAction DeferredAction { get; set; }

        /// <summary>
        /// Asks the view to select all (0), show the count (1) or scroll to the top (2).
        /// </summary>
        Action<int> UpdateView { get; set; }

        void Refresh(bool bringIntoView = false);
        void ModifyRule();
        void DeleteRule();
    }
}
