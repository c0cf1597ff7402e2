/*
 * Builds the main panel's eight tabs once in the constructor. Each has a translated title and two
 * numbers, and the first tab starts selected.
 */
using System.Collections.Generic;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Model;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.ViewModels.MainPanel
{
    /// <summary>
    /// The main panel's tabs, one for each TabFactory index. Index 1 is the notifications tab.
    /// </summary>
    internal class MainPanelViewModel : BaseViewModel
    {
        internal MainPanelViewModel()
        {
            TabItems = new List<TabItem>
            {
                new TabItem(TranslationService.GetValue("100"), 10, 20) { IsSelected = true },
                new TabItem(TranslationService.GetValue("200"), 11, 21),
                new TabItem(TranslationService.GetValue("300"), 12, 23),
                new TabItem(TranslationService.GetValue("400"), 13, 22),
                new TabItem(TranslationService.GetValue("450"), 14, 24),
                new TabItem(TranslationService.GetValue("500"), 15, 25),
                new TabItem(TranslationService.GetValue("600"), 16, 26),
                new TabItem(TranslationService.GetValue("070"), 17, 11)
            };
        }

        /// <summary>
        /// Get-only and assigned once in the constructor, so the list object itself is never
        /// replaced, though its entries are still mutable through List.
        /// </summary>
        public List<TabItem> TabItems { get; }
    }
}
