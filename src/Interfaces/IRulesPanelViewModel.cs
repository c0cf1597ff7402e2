using System.Collections.Generic;
using System.Collections.ObjectModel;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Interfaces
{
    /// <summary>
    /// State and commands behind the rules panel.
    /// </summary>
    public interface IRulesPanelViewModel
    {
        IRulesPanelView View { get; set; }
        ObservableCollection<RuleData> RuleItems { get; }
        List<RuleData> SelectedItems { get; set; }
        int ItemsCount { get; set; }
        int Display { get; set; }
        int Filter { get; set; }
        DeferredAction DeferredAction { get; set; }
        void Refresh(bool bringIntoView = false);
        void ModifyRule();
        void DeleteRule();
        void OnClosing();
    }
}
