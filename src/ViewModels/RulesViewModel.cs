/*
 * Backs the firewall rules panel: it loads rules from Manager.Instance.ProxyClient on a background
 * worker, copies the subset chosen by Display and Filter into the bound RuleItems collection,
 * flags rules whose program file is gone and rebuilds the group list. Typing into SearchText
 * schedules DoSearch through DeferredAction, which installs FilterPredicate on the collection's
 * default view. Assigning SelectedItems, and each toggle, delete or modify, runs
 * SelectedItemsChanged, which recomputes the Can* flags and button labels from the selection.
 * Create and merge open the properties view and treat Manager.Instance.Response as its acceptance
 * signal, clearing it before and after; create, duplicate and merge reload the whole list, while
 * toggle, delete and group changes update the loaded rule objects in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.Views;

namespace WindowsFirewallControl.ViewModels
{
    using System.Collections.ObjectModel;
    using System.IO;

    /// <summary>
    /// Panel view model whose state lives in three lists: m_RuleItemsFromService holds the last
    /// service result, m_RuleItems the rows shown, and m_SelectedItems what the view reports as
    /// selected. The Can* and *Text properties are derived from the selection and raise change
    /// notifications for the bound buttons.
    /// </summary>
    internal class RulesViewModel : BaseViewModel, IRulesPanelViewModel
    {
        #region Variables

        /// <summary>
        /// Number of rows shown; only ExecuteFindInvalidRulesCommand and RemoveRules write it,
        /// through ItemsCount.
        /// </summary>
        private int m_ItemsCount = 0;
        private DelegateCommand<object> m_RefreshCommand;
        private DelegateCommand<object> m_FindInvalidRulesCommand;
        private DelegateCommand<object> m_ClearSearchTextCommand;
        private DelegateCommand<string> m_CreateNewRuleCommand;
        private DelegateCommand<string> m_BrowseRuleCommand;
        private DelegateCommand<string> m_ClickRuleCommand;
        private DelegateCommand<string> m_ToggleRuleCommand;
        private DelegateCommand<object> m_DeleteRuleCommand;
        private DelegateCommand<object> m_ModifyRuleCommand;
        private DelegateCommand<object> m_DuplicateRuleCommand;
        private DelegateCommand<string> m_PolicyCommand;
        private DelegateCommand<object> m_MergeRuleCommand;
        private DelegateCommand<string> m_CustomCommand;
        private DelegateCommand<string> m_GroupCommand;
        /// <summary>
        /// Shared loader behind RefreshCommand, created on first use by Worker; group changes and
        /// duplication start their own short-lived workers instead.
        /// </summary>
        private BackgroundWorker m_Worker;
        private bool m_CanExecute = false;
        private bool m_IsLoadingAnimation = false;
        private bool m_CanAllowRule = false;
        private bool m_CanBlockRule = false;
        private bool m_CanEnableRule = false;
        private bool m_CanDisableRule = false;
        private bool m_CanDeleteRule = false;
        private bool m_CanModifyRule = false;
        private bool m_CanDuplicateRule = false;
        private bool m_CanMergeRule = false;
        /// <summary>
        /// Per-selection tallies, zeroed and refilled by SelectedItemsChanged; only its
        /// multi-selection branch counts into them.
        /// </summary>
        private int m_CountAll = 0;
        private int m_CountAllow = 0;
        private int m_CountBlock = 0;
        private int m_CountEnabled = 0;
        private int m_CountDisabled = 0;
        /// <summary>
        /// The four labels start as the plain texts used when zero or one rule is selected; a count
        /// in parentheses is appended only for multiple selections.
        /// </summary>
        private string m_DeleteRuleText = Lang.Items["765"];
        private string m_DuplicateRuleText = Lang.Items["767"];
        private string m_MergeRuleText = Lang.Items["830"];
        private string m_ExportSelectedRulesText = Lang.Items["745"];
        /// <summary>
        /// Read by FilterPredicate each time the view evaluates a row, so the filter follows the
        /// latest text once DoSearch reapplies it.
        /// </summary>
        private string m_SearchText = string.Empty;
        /// <summary>
        /// Readonly so the bound view and its default collection view always see the same instance;
        /// loads clear and refill it rather than replace it.
        /// </summary>
        private readonly ObservableCollection<RuleData> m_RuleItems = new ObservableCollection<RuleData>();
        /// <summary>
        /// Source for group choices; ReloadGroups always puts null in the first slot, ahead of the
        /// sorted names.
        /// </summary>
        private ObservableCollection<string> m_Groups = new ObservableCollection<string>();
        /// <summary>
        /// Written by WorkerDoWork on the worker thread and consumed by WorkerCompleted on the UI
        /// thread, which sets it to null after copying a non-empty result.
        /// </summary>
        private List<RuleData> m_RuleItemsFromService = new List<RuleData>();
        private List<RuleData> m_SelectedItems = new List<RuleData>();
        /// <summary>
        /// False while a rule load or a group change is running; both set it back to true on
        /// completion.
        /// </summary>
        private bool m_CanQuery = true;
        private string m_LoadingText = Lang.Items["792"];
        /// <summary>
        /// Delay passed to DeferredAction.Defer on every SearchText change before DoSearch runs.
        /// </summary>
        private readonly TimeSpan searchDelay = TimeSpan.FromMilliseconds(500);

        #endregion

        #region Initialization

        /// <summary>
        /// Colors are read from Manager once here; the view model does not follow later changes.
        /// </summary>
        public RulesViewModel()
        {
            // Init background colors
            BackgroundColor = Manager.Instance.BackgroundColor;
            ForegroundColor = Manager.Instance.ForegroundColor;
        }

        #endregion

        #region Properties

        public ObservableCollection<RuleData> RuleItems => m_RuleItems;

        /// <summary>
        /// Only assigning a new list triggers SelectedItemsChanged; adding to or removing from the
        /// current list in place leaves the Can* flags and labels as they were.
        /// </summary>
        public List<RuleData> SelectedItems
        {
            get => m_SelectedItems;
            set
            {
                m_SelectedItems = value;
                SelectedItemsChanged();
            }
        }

        public int ItemsCount
        {
            set
            {
                m_ItemsCount = value;
                OnPropertyChanged("ItemsCount");
            }
            get => m_ItemsCount;
        }

        public bool CanQuery
        {
            set
            {
                m_CanQuery = value;
                OnPropertyChanged("CanQuery");
            }
            get => m_CanQuery;
        }

        public bool CanExecute
        {
            set
            {
                m_CanExecute = value;
                OnPropertyChanged("CanExecute");
            }
            get => m_CanExecute;
        }

        /// <summary>
        /// WorkerCompleted sets this to false only after RuleItems is refilled, so the empty-list
        /// check below sees the new contents.
        /// </summary>
        public bool IsLoadingAnimation
        {
            set
            {
                m_IsLoadingAnimation = value;
                OnPropertyChanged("IsLoadingAnimation");
                // While loading the text is 793; when done it is cleared if the list has items,
                // else it returns to the idle text 792.
                LoadingText = value ? Lang.Items["793"] : m_RuleItems.Any() ? string.Empty : Lang.Items["792"];
            }
            get => m_IsLoadingAnimation;
        }

        public string LoadingText
        {
            get => m_LoadingText;
            set
            {
                // Unchanged values raise no notification.
                if (m_LoadingText == value)
                    return;

                m_LoadingText = value;
                OnPropertyChanged("LoadingText");
            }
        }

        public bool CanAllowRule
        {
            set
            {
                m_CanAllowRule = value;
                OnPropertyChanged("CanAllowRule");
            }
            get => m_CanAllowRule;
        }

        public bool CanBlockRule
        {
            set
            {
                m_CanBlockRule = value;
                OnPropertyChanged("CanBlockRule");
            }
            get => m_CanBlockRule;
        }

        public bool CanEnableRule
        {
            set
            {
                m_CanEnableRule = value;
                OnPropertyChanged("CanEnableRule");
            }
            get => m_CanEnableRule;
        }

        public bool CanDisableRule
        {
            set
            {
                m_CanDisableRule = value;
                OnPropertyChanged("CanDisableRule");
            }
            get => m_CanDisableRule;
        }

        public bool CanDeleteRule
        {
            set
            {
                m_CanDeleteRule = value;
                OnPropertyChanged("CanDeleteRule");
            }
            get => m_CanDeleteRule;
        }

        public bool CanModifyRule
        {
            set
            {
                m_CanModifyRule = value;
                OnPropertyChanged("CanModifyRule");
            }
            get => m_CanModifyRule;
        }

        public bool CanDuplicateRule
        {
            set
            {
                m_CanDuplicateRule = value;
                OnPropertyChanged("CanDuplicateRule");
            }
            get => m_CanDuplicateRule;
        }

        public bool CanMergeRule
        {
            set
            {
                m_CanMergeRule = value;
                OnPropertyChanged("CanMergeRule");
            }
            get => m_CanMergeRule;
        }

        public string SearchText
        {
            set
            {
                m_SearchText = value;
                // The deferred action is built on the first change and reused afterwards, so every
                // later change only calls Defer on the same instance.
                DeferredAction ??= DeferredAction.Create(() =>
                {
                    DoSearch();
                });

                DeferredAction.Defer(searchDelay);
                // The notification is raised at once, while the filtering itself runs after the
                // delay.
                OnPropertyChanged("SearchText");
            }
            get => m_SearchText;
        }

        public string DeleteRuleText
        {
            set
            {
                m_DeleteRuleText = value;
                OnPropertyChanged("DeleteRuleText");
            }
            get => m_DeleteRuleText;
        }

        public string DuplicateRuleText
        {
            set
            {
                m_DuplicateRuleText = value;
                OnPropertyChanged("DuplicateRuleText");
            }
            get => m_DuplicateRuleText;
        }

        public string MergeRuleText
        {
            set
            {
                m_MergeRuleText = value;
                OnPropertyChanged("MergeRuleText");
            }
            get => m_MergeRuleText;
        }

        public string ExportSelectedRulesText
        {
            set
            {
                m_ExportSelectedRulesText = value;
                OnPropertyChanged("ExportSelectedRulesText");
            }
            get => m_ExportSelectedRulesText;
        }

        /// <summary>
        /// Event handlers are attached only when the worker is created, so repeated refreshes reuse
        /// one worker without stacking duplicate DoWork or RunWorkerCompleted handlers.
        /// </summary>
        public BackgroundWorker Worker
        {
            get
            {
                if (m_Worker != null)
                    return m_Worker;

                m_Worker = new BackgroundWorker { WorkerSupportsCancellation = true };
                m_Worker.DoWork += WorkerDoWork;
                m_Worker.RunWorkerCompleted += WorkerCompleted;

                return m_Worker;
            }
        }

        /// <summary>
        /// Each command is built on first access and cached, so repeated bindings get the same
        /// instance.
        /// </summary>
        public ICommand RefreshCommand => m_RefreshCommand ??= new DelegateCommand<object>(ExecuteRefreshCommand);
        public ICommand FindInvalidRulesCommand => m_FindInvalidRulesCommand ??= new DelegateCommand<object>(ExecuteFindInvalidRulesCommand);
        public ICommand ClearSearchTextCommand => m_ClearSearchTextCommand ??= new DelegateCommand<object>(ExecuteClearSearchTextCommand);
        public ICommand CreateNewRuleCommand => m_CreateNewRuleCommand ??= new DelegateCommand<string>(ExecuteCreateNewRuleCommand);
        public ICommand BrowseRuleCommand => m_BrowseRuleCommand ??= new DelegateCommand<string>(ExecuteBrowseRuleCommand);
        public ICommand ClickRuleCommand => m_ClickRuleCommand ??= new DelegateCommand<string>(ExecuteClickRuleCommand);
        public ICommand ToggleRuleCommand => m_ToggleRuleCommand ??= new DelegateCommand<string>(ExecuteToggleRuleCommand);
        public ICommand DeleteRuleCommand => m_DeleteRuleCommand ??= new DelegateCommand<object>(ExecuteDeleteRuleCommand);
        public ICommand ModifyRuleCommand => m_ModifyRuleCommand ??= new DelegateCommand<object>(ExecuteModifyRuleCommand);
        public ICommand DuplicateRuleCommand => m_DuplicateRuleCommand ??= new DelegateCommand<object>(ExecuteDuplicateRuleCommand);
        public ICommand PolicyCommand => m_PolicyCommand ??= new DelegateCommand<string>(ExecutePolicyCommand);
        public ICommand MergeRuleCommand => m_MergeRuleCommand ??= new DelegateCommand<object>(ExecuteMergeRuleCommand);
        public ICommand CustomCommand => m_CustomCommand ??= new DelegateCommand<string>(ExecuteCustomCommand);
        public ICommand GroupCommand => m_GroupCommand ??= new DelegateCommand<string>(ExecuteGroupCommand);

        /// <summary>
        /// Direction choice read by WorkerCompleted: 0 keeps all directions, 1 inbound only, 2
        /// outbound only; any other value leaves the list empty.
        /// </summary>
        public int Display { get; set; }

        /// <summary>
        /// State choice read by WorkerCompleted: 0 all, 1 enabled only, 2 disabled only, 3 rules in
        /// DefaultGroup or TemporaryGroup; any other value adds nothing.
        /// </summary>
        public int Filter { get; set; }

        /// <summary>
        /// Rule to create when a merge is accepted; ExecuteMergeRuleCommand reads it after the
        /// properties view reports success and sets it back to null afterwards.
        /// </summary>
        public RuleData MergedRule { get; set; }

        /// <summary>
        /// Called with 0, 1 or 2 by refresh, search and the invalid-rule command without a null
        /// check, so the panel has to set it before any of them runs.
        /// </summary>
        public Action<int> UpdateView { get; set; }
        public ObservableCollection<string> Groups => m_Groups;
        /// <summary>
        /// Created lazily by the SearchText setter while it is null.
        /// </summary>
        public DeferredAction DeferredAction { get; set; }
        public IRulesPanelView View { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Refresh list view, if bringIntoView is true, navigate to tab.
        /// </summary>
        /// <param name="bringIntoView"></param>
        public void Refresh(bool bringIntoView = false)
        {
            // Starts a reload that returns before the rules arrive, so UpdateView(2) runs while
            // the worker is still loading.
            ExecuteRefreshCommand(null);
            if (bringIntoView)
                UpdateView(2);
        }

        /// <summary>
        ///     Selects the first rule from selected items collection and runs the modify rule command.
        /// </summary>
        public void ModifyRule()
        {
            // Opens the first selected rule only; with no selection nothing happens.
            ExecuteModifyRuleCommand(null);
        }

        /// <summary>
        /// Passes null, so the confirmation dialog is shown unless the registry value turns it off.
        /// </summary>
        public void DeleteRule()
        {
            ExecuteDeleteRuleCommand(null);
        }

        /// <summary>
        /// The panel disposes DeferredAction itself; nothing else is held here.
        /// </summary>
        public void OnClosing()
        {
        }

        /// <summary>
        /// Recomputes every Can* flag and the four button labels from SelectedItems. One selected
        /// rule enables the opposite action and state buttons; several rules enable a button unless
        /// every rule already has that value. Example: three writable rules, two Allow and one
        /// Block, all enabled, give CanAllowRule and CanBlockRule true, CanEnableRule false and
        /// CanDisableRule true.
        /// </summary>
        private void SelectedItemsChanged()
        {
            // Reset.
            m_CountAll = 0;
            m_CountAllow = 0;
            m_CountBlock = 0;
            m_CountEnabled = 0;
            m_CountDisabled = 0;
            // Change buttons.
            switch (SelectedItems.Count)
            {
                // Nothing selected: plain labels and every action disabled.
                case 0:
                    // Button texts.
                    DeleteRuleText = Lang.Items["765"];
                    DuplicateRuleText = Lang.Items["767"];
                    ExportSelectedRulesText = Lang.Items["745"];
                    MergeRuleText = Lang.Items["830"];
                    // Button states.
                    CanAllowRule = false;
                    CanBlockRule = false;
                    CanEnableRule = false;
                    CanDisableRule = false;
                    CanDeleteRule = false;
                    CanModifyRule = false;
                    CanMergeRule = false;
                    CanDuplicateRule = false;
                    break;

                case 1:
                    // Button texts.
                    DeleteRuleText = Lang.Items["765"];
                    DuplicateRuleText = Lang.Items["767"];
                    ExportSelectedRulesText = Lang.Items["745"];
                    MergeRuleText = Lang.Items["830"];
                    // Button states.
                    CanMergeRule = false;

                    var rule = SelectedItems[0];
                    // A read-only rule may still be opened in the properties view, but nothing
                    // here can change, duplicate or remove it.
                    if (rule.IsReadOnly)
                    {
                        CanAllowRule = false;
                        CanBlockRule = false;
                        CanEnableRule = false;
                        CanDisableRule = false;
                        CanDeleteRule = false;
                        CanModifyRule = true;
                        CanDuplicateRule = false;
                    }
                    else
                    {
                        // Only the opposite action is offered; an Allow rule enables Block and
                        // disables Allow, and any other action enables Allow.
                        if (rule.Action == RuleAction.Allow)
                        {
                            CanAllowRule = false;
                            CanBlockRule = true;
                        }
                        else
                        {
                            CanAllowRule = true;
                            CanBlockRule = false;
                        }

                        // Likewise only the opposite state is offered: an enabled rule gets
                        // Disable, anything else Enable.
                        if (rule.Enabled == RuleEnabled.Yes)
                        {
                            CanEnableRule = false;
                            CanDisableRule = true;
                        }
                        else
                        {
                            CanEnableRule = true;
                            CanDisableRule = false;
                        }

                        CanDeleteRule = true;
                        CanModifyRule = true;
                        CanDuplicateRule = true;
                    }

                    break;

                // Several rules: labels carry the count, and one read-only rule anywhere in the
                // selection disables every action.
                default:
                    m_CountAll = SelectedItems.Count;
                    foreach (var selectedRule in SelectedItems)
                    {
                        // Returns from the method straight away, so the tallies and the flags
                        // below are left as set here.
                        if (selectedRule.IsReadOnly)
                        {
                            if (SelectedItems.Count == 1)
                            {
                                DeleteRuleText = Lang.Items["765"];
                                DuplicateRuleText = Lang.Items["767"];
                                ExportSelectedRulesText = Lang.Items["745"];
                                MergeRuleText = Lang.Items["830"];
                            }
                            else
                            {
                                DeleteRuleText = $"{Lang.Items["765"]} ({m_CountAll})";
                                DuplicateRuleText = $"{Lang.Items["767"]} ({m_CountAll})";
                                ExportSelectedRulesText = $"{Lang.Items["745"]} ({m_CountAll})";
                                MergeRuleText = $"{Lang.Items["830"]} ({m_CountAll})";
                            }

                            CanAllowRule = false;
                            CanBlockRule = false;
                            CanEnableRule = false;
                            CanDisableRule = false;
                            CanDeleteRule = false;
                            CanModifyRule = false;
                            CanDuplicateRule = false;
                            CanMergeRule = false;
                            return;
                        }

                        // Checks and counts.
                        if (selectedRule.Action == RuleAction.Allow)
                            m_CountAllow++;
                        else
                            m_CountBlock++;

                        if (selectedRule.Enabled == RuleEnabled.Yes)
                            m_CountEnabled++;
                        else
                            m_CountDisabled++;
                    }

                    // Check count test.
                    if (m_CountAll == m_CountAllow)
                    {
                        // Every selected rule allows traffic, so only Block is offered; a mixed
                        // selection offers both.
                        CanAllowRule = false;
                        CanBlockRule = true;
                    }
                    else if (m_CountAll == m_CountBlock)
                    {
                        CanAllowRule = true;
                        CanBlockRule = false;
                    }
                    else
                    {
                        CanAllowRule = true;
                        CanBlockRule = true;
                    }

                    if (m_CountAll == m_CountEnabled)
                    {
                        CanEnableRule = false;
                        CanDisableRule = true;
                    }
                    else if (m_CountAll == m_CountDisabled)
                    {
                        CanEnableRule = true;
                        CanDisableRule = false;
                    }
                    else
                    {
                        CanEnableRule = true;
                        CanDisableRule = true;
                    }

                    // Delete stays available for any all-writable multi-selection, even a mixed
                    // one.
                    CanDeleteRule = true;

                    DeleteRuleText = $"{Lang.Items["765"]} ({m_CountAll})";
                    DuplicateRuleText = $"{Lang.Items["767"]} ({m_CountAll})";
                    ExportSelectedRulesText = $"{Lang.Items["745"]} ({m_CountAll})";
                    MergeRuleText = $"{Lang.Items["830"]} ({m_CountAll})";
                    // Modify works on a single rule, so it is off for any multi-selection.
                    CanModifyRule = false;
                    // Merging needs one shared program, compared case-insensitively with rules
                    // lacking a program skipped, plus one direction, action and protocol. Example:
                    // two outbound Allow rules of the same protocol for app.exe and APP.EXE
                    // qualify; if every program is null the distinct count is 0 and merge stays
                    // off.
                    CanMergeRule =
                        m_SelectedItems.Where(x => x.Program != null)
                            .Select(x => x.Program.ToUpperInvariant()).Distinct().Count() == 1 &&
                        m_SelectedItems.Select(x => x.Direction).Distinct().Count() == 1 &&
                        m_SelectedItems.Select(x => x.Action).Distinct().Count() == 1 &&
                        m_SelectedItems.Select(x => x.Protocol).Distinct().Count() == 1;
                    break;
            }
        }

        // Navigate and filter list view by search text.
        private void DoSearch()
        {
            // Assigning Filter on the default view makes it re-run FilterPredicate over every row,
            // so the new text takes effect even though the predicate itself is the same method.
            var view = CollectionViewSource.GetDefaultView(m_RuleItems);
            if (view != null)
                view.Filter = FilterPredicate;
            UpdateView(1);
        }

        // Search text filter.
        private bool FilterPredicate(object item)
        {
            // Accepts a rule when the search text occurs, ignoring case, in any of seven fields
            // checked in order. An empty search text is found at position 0 of any non-null field,
            // so clearing the text shows every rule that has at least one of these fields set; a
            // null field yields null, which fails the >= 0 test.
            if (!(item is RuleData rule))
                return false;

            if (rule.Program?.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (rule.Name?.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (rule.Group?.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (rule.LocalPorts?.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (rule.LocalAddresses?.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            if (rule.RemotePorts?.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
                return true;
            return rule.RemoteAddresses?.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Runs on a worker thread; an exception from GetRules is not caught here and reaches
            // WorkerCompleted as its Error property.
            m_RuleItemsFromService = Manager.Instance.ProxyClient.GetRules();
        }

        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // The list is cleared first. When the service returns no rules, the screen stays empty
            // and the groups are not reloaded; when its call failed, the user is told so.
            RuleItems.Clear();
            // On error the list stays cleared and the previous rules are not put back.
            if (runWorkerCompletedEventArgs.Error != null)
                MessageBox.Show(Lang.Items["940"], App.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);
            else if (m_RuleItemsFromService.Any())
            {
                // Display picks the direction and Filter the state or group; each branch copies
                // the matching rules in service order.
                switch (Display)
                {
                    // Display all.
                    case 0:
                        switch (Filter)
                        {
                            case 0:
                                m_RuleItemsFromService.ForEach(x => { m_RuleItems.Add(x); });
                                break;

                            case 1:
                                m_RuleItemsFromService.Where(x => x.Enabled == RuleEnabled.Yes).ToList()
                                    .ForEach(x => { m_RuleItems.Add(x); });
                                break;

                            case 2:
                                m_RuleItemsFromService.Where(x => x.Enabled == RuleEnabled.No).ToList()
                                    .ForEach(x => { m_RuleItems.Add(x); });
                                break;

                            // Case 3 keeps rules in either the default or the temporary group,
                            // whatever their enabled state.
                            case 3:
                                m_RuleItemsFromService
                                    .Where(x => x.Group == ProfilesService.DefaultGroup ||
                                                x.Group == ProfilesService.TemporaryGroup)
                                    .ToList()
                                    .ForEach(x => { m_RuleItems.Add(x); });
                                break;
                        }

                        break;

                    // Filter inbound rules.
                    case 1:
                        // Inbound branch: the same four filters as above, each also requiring
                        // RuleDirection.In.
                        switch (Filter)
                        {
                            case 0:
                                m_RuleItemsFromService.Where(x => x.Direction == RuleDirection.In).ToList()
                                    .ForEach(x => m_RuleItems.Add(x));
                                break;

                            case 1:
                                m_RuleItemsFromService
                                    .Where(x => x.Direction == RuleDirection.In && x.Enabled == RuleEnabled.Yes)
                                    .ToList().ForEach(x => m_RuleItems.Add(x));
                                break;

                            case 2:
                                m_RuleItemsFromService
                                    .Where(x => x.Direction == RuleDirection.In && x.Enabled == RuleEnabled.No)
                                    .ToList().ForEach(x => m_RuleItems.Add(x));
                                break;

                            case 3:
                                m_RuleItemsFromService
                                    .Where(x => (x.Group == ProfilesService.DefaultGroup ||
                                                 x.Group == ProfilesService.TemporaryGroup) &&
                                                x.Direction == RuleDirection.In)
                                    .ToList()
                                    .ForEach(x => { m_RuleItems.Add(x); });
                                break;
                        }

                        break;

                    // Filter outbound rules.
                    case 2:
                        // Outbound counterpart of the inbound branch, requiring RuleDirection.Out.
                        switch (Filter)
                        {
                            case 0:
                                m_RuleItemsFromService.Where(x => x.Direction == RuleDirection.Out).ToList()
                                    .ForEach(x => m_RuleItems.Add(x));
                                break;

                            case 1:
                                m_RuleItemsFromService
                                    .Where(x => x.Direction == RuleDirection.Out && x.Enabled == RuleEnabled.Yes)
                                    .ToList().ForEach(x => m_RuleItems.Add(x));
                                break;

                            case 2:
                                m_RuleItemsFromService
                                    .Where(x => x.Direction == RuleDirection.Out && x.Enabled == RuleEnabled.No)
                                    .ToList().ForEach(x => m_RuleItems.Add(x));
                                break;

                            case 3:
                                m_RuleItemsFromService
                                    .Where(x => (x.Group == ProfilesService.DefaultGroup ||
                                                 x.Group == ProfilesService.TemporaryGroup) &&
                                                x.Direction == RuleDirection.Out
                                    )
                                    .ToList().ForEach(x => { m_RuleItems.Add(x); });
                                break;
                        }

                        break;
                }

                // Dropped once copied; the next load assigns a fresh list. Afterwards every shown
                // rule with a non-empty program other than system whose path File.Exists cannot
                // find is flagged IsInvalid, which ExecuteFindInvalidRulesCommand later filters
                // on.
                m_RuleItemsFromService = null;

                // Mark rules whose program no longer exists.
                foreach (var rule in m_RuleItems.Where(x => !string.IsNullOrEmpty(x.Program) && !File.Exists(x.Program) && !x.Program.Equals("system", StringComparison.InvariantCultureIgnoreCase)))
                    rule.IsInvalid = true;

                // Sort groups.
                ReloadGroups();
            }

            // Clear.
            CanQuery = true;
            // These run on every completion, error or not, so the query buttons come back and the
            // loading text reflects the new list.
            UpdateView(1);
            IsLoadingAnimation = false;
        }

        private void ReloadGroups()
        {
            m_Groups.Clear();
            m_Groups.Add(null);
            m_RuleItems.Select(x => x.Group).Where(x => x != null && !x.StartsWith("@")).Distinct()
                .OrderBy(x => x).ToList()
                .ForEach(x => { m_Groups.Add(x); });
        }

        /// <summary>
        /// Only the id OpenFile is handled; it expects at least one selected rule and opens the
        /// location of the first one's program.
        /// </summary>
        private void ExecuteCustomCommand(string id)
        {
            switch (id)
            {
                case "OpenFile":
                    Manager.Instance.OpenFileLocation(SelectedItems[0].Program);
                    break;
            }
        }

        /// <summary>
        /// Moves each writable selected rule into the given group on a background worker, calling
        /// ModifyRule per rule. The list is not reloaded; the rule objects change in place and
        /// ReloadGroups runs when the worker completes.
        /// </summary>
        private void ExecuteGroupCommand(string group)
        {
            // Set query status.
            CanQuery = false;

            // Set loading animation.
            IsLoadingAnimation = true;

            // Query thread worker.
            var worker = new BackgroundWorker();

            // Do work.
            worker.DoWork += (s, args) =>
            {
                foreach (var rule in SelectedItems)
                {
                    // Rules already in the target group cause no service call.
                    if (rule.IsReadOnly || rule.Group == group) continue;

                    // A rule the service does not change keeps its former group.
                    var previous = rule.Group;
                    rule.Group = group;
                    if (!Manager.Instance.ProxyClient.ModifyRule(rule))
                        rule.Group = previous;
                }
            };

            // ReloadGroups on completion makes a newly used group name appear in the group list.
            worker.RunWorkerCompleted += (s, args) =>
            {
                CanQuery = true;
                IsLoadingAnimation = false;
                ReloadGroups();
            };

            // Run thread worker.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// The search text is cleared first, so the reloaded list is not hidden by an old filter
        /// once DoSearch runs. When a load is already running the call returns early; that load's
        /// completion resets CanQuery and the loading state.
        /// </summary>
        private void ExecuteRefreshCommand(object obj)
        {
            // Refresh command.
            IsLoadingAnimation = true;
            SearchText = string.Empty;

            // Query status.
            CanQuery = false;

            if (Worker.IsBusy) return;
            Worker.RunWorkerAsync();
        }

        /// <summary>
        /// Narrows the shown list to rules flagged IsInvalid by the last load, without contacting
        /// the service. The other rules return only through a refresh; when none is flagged the
        /// list ends up empty.
        /// </summary>
        private void ExecuteFindInvalidRulesCommand(object obj)
        {
            SearchText = string.Empty;
            var collection = m_RuleItems.Where(x => x.IsInvalid).ToList();
            RuleItems.Clear();
            foreach (var item in collection)
                RuleItems.Add(item);

            UpdateView.Invoke(0);
            // Only the allow, block, enable and disable buttons are turned off; delete, modify and
            // the labels keep their selection-based values.
            CanAllowRule = false;
            CanBlockRule = false;
            CanEnableRule = false;
            CanDisableRule = false;
            ItemsCount = m_RuleItems.Count;
        }

        private void ExecuteClearSearchTextCommand(object obj)
        {
            SearchText = string.Empty;
        }

        /// <summary>
        /// The action text must name a RuleAction member exactly, or Enum.Parse throws. The new
        /// rule starts outbound, in the default group, with an empty program, and is handed to the
        /// properties view for editing.
        /// </summary>
        private void ExecuteCreateNewRuleCommand(string action)
        {
            // Response is cleared before the properties view opens, so only an acceptance during
            // this call leads to the refresh below.
            Manager.Instance.Response = false;

            var rule = new RuleData
            {
                Program = string.Empty,
                Action = (RuleAction) Enum.Parse(typeof(RuleAction), action),
                Location = RuleServices.GetLocation(),
                Direction = RuleDirection.Out,
                Group = ProfilesService.DefaultGroup,
                // Any recognized protocol
                Protocol = 0x100
            };

            Manager.Instance.ViewManager.OpenProperties(rule, ViewPurpose.Create);

            if (!Manager.Instance.Response) return;
            Manager.Instance.Response = false;
            // Refresh is marshalled to the UI dispatcher with Invoke, which waits for it to run.
            Application.Current.Dispatcher.Invoke(new Action(() => { Refresh(); }), null);
        }

        /// <summary>
        /// Parses the action the same way as ExecuteCreateNewRuleCommand and leaves the rest to
        /// RuleServices, with the rules panel as owner.
        /// </summary>
        private void ExecuteBrowseRuleCommand(string action)
        {
            RuleServices.BrowseAndCreateRule(Manager.Instance.ViewManager.RulesPanel,
                (RuleAction) Enum.Parse(typeof(RuleAction), action));
        }

        /// <summary>
        /// Same parsing as the browse command; rule creation itself happens in
        /// RuleServices.ClickAndCreateRule.
        /// </summary>
        private void ExecuteClickRuleCommand(string action)
        {
            RuleServices.ClickAndCreateRule(Manager.Instance.ViewManager.RulesPanel,
                (RuleAction) Enum.Parse(typeof(RuleAction), action));
        }

        /// <summary>
        /// Parameter values other than Allow, Block, Enable and Disable change nothing. Read-only
        /// rules are skipped, and each ToggleRule call is synchronous on the calling thread.
        /// </summary>
        private void ExecuteToggleRuleCommand(string parameter)
        {
            // Each rule is changed locally before the service call. When the service rejects a
            // change, the rule gets its former action and state back.
            foreach (var rule in SelectedItems)
            {
                if (rule.IsReadOnly) continue;
                var action = rule.Action;
                var enabled = rule.Enabled;
                switch (parameter)
                {
                    case "Allow":
                        rule.Action = RuleAction.Allow;
                        if (!Manager.Instance.ProxyClient.ToggleRule(rule))
                            rule.Action = action;
                        break;

                    case "Block":
                        rule.Action = RuleAction.Block;
                        if (!Manager.Instance.ProxyClient.ToggleRule(rule))
                            rule.Action = action;
                        break;

                    case "Enable":
                        rule.Enabled = RuleEnabled.Yes;
                        if (!Manager.Instance.ProxyClient.ToggleRule(rule))
                            rule.Enabled = enabled;
                        break;

                    case "Disable":
                        rule.Enabled = RuleEnabled.No;
                        if (!Manager.Instance.ProxyClient.ToggleRule(rule))
                            rule.Enabled = enabled;
                        break;
                }
            }

            // Recomputed so the buttons follow the new actions and states; after blocking an Allow
            // rule, for example, Allow becomes available again.
            SelectedItemsChanged();
        }

        private void ExecuteDeleteRuleCommand(object obj)
        {
            // The merge path removes the originals without a dialog.
            if (obj is string parameter && parameter == "merge")
            {
                RemoveRules();
                return;
            }

            // Confirmation dialog.
            if (RegistryServices.GetValue(RegValue.UserConfirmDeletion) != "1")
            {
                // The dialog is shown unless the registry value equals 1; its Action tells whether
                // to go ahead.
                var deleteConfirmationDialog = new ActionDialogConfirmation(RegValue.UserConfirmDeletion)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Manager.Instance.ViewManager.RulesPanel
                };
                deleteConfirmationDialog.ShowDialog();
                if (deleteConfirmationDialog.Action)
                    RemoveRules();
            }
            else
            {
                RemoveRules();
            }
        }

        /// <summary>
        /// Deletes writable selected rules one by one, removing each from RuleItems when the
        /// service confirms. On the first failure it stops and reloads the whole list; rules
        /// deleted before that stay deleted, and the rest are not tried.
        /// </summary>
        private void RemoveRules()
        {
            // ToList takes a snapshot of the filtered selection before the loop starts.
            foreach (var rule in SelectedItems.Where(x => !x.IsReadOnly).ToList())
            {
                // Remove the rule.
                if (Manager.Instance.ProxyClient.DeleteRule(rule))
                {
                    RuleItems.Remove(rule);
                }
                else
                {
                    Refresh();
                    return;
                }
            }

            // Reached only when every deletion succeeded; after a failure the reload rebuilds the
            // list instead.
            SelectedItemsChanged();
            ItemsCount = m_RuleItems.Count;
        }

        /// <summary>
        /// Opens the first selected rule in the properties view. A rule whose EdgeTraversal is 3
        /// first needs confirmation unless the registry value equals 1; declining leaves the rule
        /// unopened.
        /// </summary>
        private void ExecuteModifyRuleCommand(object obj)
        {
            var rule = SelectedItems.FirstOrDefault();
            if (rule == null) return;
            if (rule.EdgeTraversal == 3 &&
                RegistryServices.GetValue(RegValue.UserConfirmRule) != "1")
            {
                var modifyRuleConfirmationDialog = new ActionDialogConfirmation(RegValue.UserConfirmRule)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Manager.Instance.ViewManager.RulesPanel
                };
                modifyRuleConfirmationDialog.ShowDialog();
                if (modifyRuleConfirmationDialog.Action)
                    Manager.Instance.ViewManager.OpenProperties(rule, ViewPurpose.Modify);
            }
            else
            {
                Manager.Instance.ViewManager.OpenProperties(rule, ViewPurpose.Modify);
            }

            // Update.
            SelectedItemsChanged();
            // Runs whether or not the view was opened, so button states and groups pick up any
            // edits made there.
            ReloadGroups();
        }

        /// <summary>
        /// The writable selection is snapshotted on the UI thread before the worker starts. Each
        /// rule is sent back to CreateRule with IsDuplicate set; return values are not checked, and
        /// the list is reloaded when the worker finishes.
        /// </summary>
        private void ExecuteDuplicateRuleCommand(object obj)
        {
            var rulesToDuplicate = SelectedItems.Where(x => !x.IsReadOnly).ToList();
            var worker = new BackgroundWorker();
            worker.DoWork += (s, args) =>
            {
                foreach (var rule in rulesToDuplicate)
                {
                    // Allow duplicate rule creation.
                    rule.IsDuplicate = true;
                    Manager.Instance.ProxyClient.CreateRule(rule);
                }
            };

            worker.RunWorkerCompleted += (s, args) => { Refresh(); };

            // Run thread worker.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Import, export, restore and restore-recommended go to Manager with the rules panel as
        /// owner; unknown parameters do nothing.
        /// </summary>
        private void ExecutePolicyCommand(string parameter)
        {
            switch (parameter)
            {
                case "Import":
                    Manager.Instance.ImportPolicy(Manager.Instance.ViewManager.RulesPanel);
                    break;

                case "Export":
                    Manager.Instance.ExportPolicy(Manager.Instance.ViewManager.RulesPanel);
                    break;

                case "ExportSelected":
                    // Rules named like the profile inbound and outbound rules are left out of the
                    // export.
                    PolicyServices.ExportSelectedRules(Manager.Instance.ViewManager.RulesPanel,
                        SelectedItems.Where(rule =>
                            rule.Name != ProfilesService.OutboundRule && rule.Name != ProfilesService.InboundRule)
                            .ToList());
                    break;

                case "Restore":
                    Manager.Instance.RestorePolicy(Manager.Instance.ViewManager.RulesPanel);
                    break;

                case "RestoreRecommended":
                    Manager.Instance.RestoreRecommendedRules(Manager.Instance.ViewManager.RulesPanel);
                    break;
            }
        }

        /// <summary>
        /// Builds a combined rule from the selection, shows it in the properties view for the merge
        /// purpose, and on acceptance creates MergedRule and deletes the originals. The first
        /// selected rule supplies program, action, direction and protocol, so m_SelectedItems must
        /// not be empty, since First throws on an empty list. The name gets the text keyed 831
        /// appended in parentheses, and the description lists every source name, one per line.
        /// </summary>
        private void ExecuteMergeRuleCommand(object obj)
        {
            var sample = m_SelectedItems.First();
            var newRule = new RuleData
            {
                // Base on sample.
                Program = sample.Program,
                Name = $"{sample.Name} ({Lang.Items["831"]})",
                Action = sample.Action,
                Direction = sample.Direction,
                Description = string.Join("\n", m_SelectedItems.Select(x => x.Name)),
                Group = ProfilesService.DefaultGroup,
                Location = RuleServices.GetLocation(),
                Protocol = sample.Protocol
            };

            // Combine the local address filters. A rule without them allows any address, and so
            // does the merged rule then.
            var localAddress = string.Join(",", m_SelectedItems.Where(x => !string.IsNullOrEmpty(x.LocalAddresses))
                .Select(x => x.LocalAddresses)).Split(',').Distinct()
                .ToList();
            newRule.LocalAddresses = m_SelectedItems.All(x => !string.IsNullOrEmpty(x.LocalAddresses))
                ? string.Join(",",
                    localAddress.OrderBy(x => x.Length).ThenBy(x => x))
                : null;

            // Combine the local port filters. A rule without them allows any port, and so does the
            // merged rule then.
            var localPort = string.Join(",", m_SelectedItems.Where(x => !string.IsNullOrEmpty(x.LocalPorts))
                .Select(x => x.LocalPorts))
                .Split(',').Distinct().OrderBy(x => x).ToArray();
            // Sorts by length first, then by text, so plain port numbers come out in numeric
            // order. Example: 8080,80 and 443,80 give 8080, 80, 443 after Distinct, and this sort
            // turns them into 80,443,8080.
            Array.Sort(localPort, (a, b) => a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.Compare(a, b));
            newRule.LocalPorts = m_SelectedItems.All(x => !string.IsNullOrEmpty(x.LocalPorts)) ? string.Join(",", localPort) : null;

            // Combine the remote address filters. A rule without them allows any address, and so
            // does the merged rule then.
            var remoteAddress = string.Join(",", m_SelectedItems.Where(x => !string.IsNullOrEmpty(x.RemoteAddresses))
                .Select(x => x.RemoteAddresses)).Split(',').Distinct()
                .ToList();
            newRule.RemoteAddresses =
                m_SelectedItems.All(x => !string.IsNullOrEmpty(x.RemoteAddresses))
                    ? string.Join(",",
                        remoteAddress.OrderBy(x => x.Length).ThenBy(x => x))
                    : null;

            // Combine the remote port filters. A rule without them allows any port, and so does the
            // merged rule then.
            var remotePort = string.Join(",", m_SelectedItems.Where(x => !string.IsNullOrEmpty(x.RemotePorts))
                .Select(x => x.RemotePorts))
                .Split(',').Distinct().OrderBy(x => x).ToArray();
            // Same length-then-text ordering as the local ports.
            Array.Sort(remotePort, (a, b) => a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.Compare(a, b));
            newRule.RemotePorts = m_SelectedItems.All(x => !string.IsNullOrEmpty(x.RemotePorts)) ? string.Join(",", remotePort) : null;
            Manager.Instance.Response = false;
            Manager.Instance.ViewManager.OpenProperties(newRule, ViewPurpose.Merge);

            // MergedRule must be non-null here, since its Action is assigned without a check.
            if (Manager.Instance.Response)
            {
                Manager.Instance.Response = false;
                // Take the action of the first selected rule.
                MergedRule.Action = m_SelectedItems.First().Action;
                // The merged rule is created first. Only once the service has it are the originals
                // deleted, skipping the confirmation dialog through the "merge" parameter; then the
                // list is reloaded.
                if (Manager.Instance.ProxyClient.CreateRule(MergedRule))
                    ExecuteDeleteRuleCommand("merge");
                // Runs after acceptance even when CreateRule failed, so the list shows the
                // service's current rules either way.
                Application.Current.Dispatcher.Invoke(new Action(() => { Refresh(); }), null);
            }

            // Cleared after both outcomes, so a later merge starts without a leftover rule.
            MergedRule = null;
        }

        #endregion
    }
}
