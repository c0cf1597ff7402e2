/*
 * Fetches connection log entries from a service proxy on a background worker, copies them into one
 * bound list (optionally keeping only the first entry per program) and filters that list by a
 * deferred, case-insensitive text search. Selection changes recompute the enabled state of the
 * rule, customize and jump commands, and the commands build rule data, copy fields to the
 * clipboard or open other panels from the selected items. Two checkboxes are mapped onto the
 * stored log setting, and turning off blocked-connection logging also disables notifications. Most
 * shared state, such as colors, log setting, proxy client and panels, is read from and written to
 * Manager.Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.ViewModels.MainPanel;
using WindowsFirewallControl.Views;

namespace WindowsFirewallControl.ViewModels
{
    internal class ConnectionsViewModel : BaseViewModel, IConnectionsViewModel
    {
        #region Constructor

        /// <summary>
        /// The backing fields are set directly instead of the properties, so construction never
        /// calls SetLog, never writes the log setting back and never opens the notification dialog.
        /// </summary>
        internal ConnectionsViewModel()
        {
            BackgroundColor = Manager.Instance.BackgroundColor;

            ForegroundColor = Manager.Instance.ForegroundColor;

            // Starts both checkboxes from the stored log setting; Log.None leaves both unchecked,
            // and any value other than Allowed, Blocked or None checks both.
            switch (Manager.Instance.Log)
            {
                case Log.Allowed:
                    m_AllowedConnections = true;
                    break;
                case Log.Blocked:
                    m_BlockedConnections = true;
                    break;
                case Log.None:
                    break;
                default:
                    m_AllowedConnections = true;
                    m_BlockedConnections = true;
                    break;
            }
        }

        #endregion

        #region Public Properties

        public IConnectionsView ConnectionsView { get; set; }

        public List<RuleData> LogItems
        {
            get { return m_LogItems; }
        }

        private List<RuleData> m_SelectedItems = new List<RuleData>();
        /// <summary>
        /// The command flags are recomputed only when a new list is assigned; adding to or removing
        /// from the current list leaves them stale.
        /// </summary>
        public List<RuleData> SelectedItems
        {
            get { return m_SelectedItems; }
            set
            {
                m_SelectedItems = value;

                // Example: one item enables Execute and Customize; two items with the same Program
                // disable Execute but keep Customize, and Jump then depends on the rules panel;
                // two items with different Programs disable all three. Distinct treats null as a
                // value, so two items with null Program count as one program.
                switch (m_SelectedItems.Count)
                {
                    case 0:
                        CanExecute = false;
                        CanCustomize = false;
                        CanJump = false;
                        break;
                    case 1:
                        CanExecute = true;
                        CanCustomize = true;

                        if (Manager.Instance.ViewManager.RulesPanel?.ViewModel == null)
                        {
                            CanJump = false;
                        }
                        else
                        {
                            // Jump is possible only when the rules panel and its view model exist
                            // and some rule's non-null Program equals the first selected Program,
                            // ignoring case; a null selected Program never matches.
                            CanJump = Manager.Instance.ViewManager.RulesPanel.ViewModel.RuleItems.Any(x => (x.Program != null && x.Program.Equals(m_SelectedItems.First().Program, StringComparison.InvariantCultureIgnoreCase)));
                        }

                        break;
                    default:
                        CanExecute = false;
                        // Customizing needs one program across the whole selection, because
                        // ExecuteCustomizeRuleCommand takes Program, Name and Protocol from the
                        // first item only.
                        CanCustomize = m_SelectedItems.Select(x => x.Program).Distinct().Count() == 1;

                        if (!CanCustomize)
                        {
                            CanJump = false;
                        }
                        else
                        {
                            if (Manager.Instance.ViewManager.RulesPanel?.ViewModel == null)
                            {
                                CanJump = false;
                            }
                            else
                            {
                                CanJump = Manager.Instance.ViewManager.RulesPanel.ViewModel.RuleItems.Any(x => (x.Program != null && x.Program.Equals(m_SelectedItems.First().Program, StringComparison.InvariantCultureIgnoreCase)));
                            }
                        }

                        break;
                }
            }
        }

        private int m_ItemsCount;
        public int ItemsCount
        {
            get { return m_ItemsCount; }
            set
            {
                m_ItemsCount = value;
                OnPropertyChanged("ItemsCount");
            }
        }

        /// <summary>
        /// Starts true so the first query can run; ExecuteRefreshCommand clears it and
        /// WorkerCompleted sets it again.
        /// </summary>
        private bool m_CanQuery = true;
        public bool CanQuery
        {
            get { return m_CanQuery; }
            set
            {
                m_CanQuery = value;
                OnPropertyChanged("CanQuery");
            }
        }

        private bool m_CanExecute;
        public bool CanExecute
        {
            get { return m_CanExecute; }
            set
            {
                m_CanExecute = value;
                OnPropertyChanged("CanExecute");
            }
        }

        private bool m_CanCustomize;
        public bool CanCustomize
        {
            get { return m_CanCustomize; }
            set
            {
                m_CanCustomize = value;
                OnPropertyChanged("CanCustomize");
            }
        }

        private bool m_CanJump;
        public bool CanJump
        {
            get { return m_CanJump; }
            set
            {
                m_CanJump = value;
                OnPropertyChanged("CanJump");
            }
        }

        private bool m_IsLoadingAnimation = true;
        public bool IsLoadingAnimation
        {
            get { return m_IsLoadingAnimation; }
            set
            {
                m_IsLoadingAnimation = value;
                OnPropertyChanged("IsLoadingAnimation");
                // While loading the text is 793; when loading ends with no items it returns to the
                // idle text 792, with items it is cleared.
                LoadingText = value ? Lang.Items["793"] : m_LogItems.Any() ? string.Empty : Lang.Items["792"];
            }
        }

        private string m_LoadingText = Lang.Items["792"];

        public string LoadingText
        {
            get { return m_LoadingText; }
            set
            {
                // Skipping equal values avoids a change notification each time IsLoadingAnimation
                // sets the same text again.
                if (m_LoadingText == value) return;

                m_LoadingText = value;
                OnPropertyChanged("LoadingText");
            }
        }

        private string m_SearchText = string.Empty;
        public string SearchText
        {
            get { return m_SearchText; }
            set
            {
                m_SearchText = value;

                // The deferred action is created on the first change. Each later change asks it
                // again to defer DoSearch by m_SearchDelay, so filtering runs from DoSearch rather
                // than inside this setter.
                if (DeferredAction == null) DeferredAction = DeferredAction.Create(DoSearch);

                DeferredAction.Defer(m_SearchDelay);

                OnPropertyChanged("SearchText");
            }
        }

        private bool m_AllowedConnections;
        /// <summary>
        /// Every assignment rewrites the stored log setting through SetLog, even when the value
        /// does not change.
        /// </summary>
        public bool AllowedConnections
        {
            get { return m_AllowedConnections; }
            set
            {
                m_AllowedConnections = value;
                OnPropertyChanged("AllowedConnections");
                SetLog();
            }
        }

        private bool m_BlockedConnections;
        public bool BlockedConnections
        {
            get { return m_BlockedConnections; }
            set
            {
                // Turning this off always reaches a SetLog branch that calls DisableNotifications,
                // so the user is asked first when the app is activated and notifications are on.
                // Declining returns before the field changes, which leaves the field and the
                // stored log setting as they were. Turning it on never prompts.
                if (!value)
                {
                    if (Manager.Instance.IsActivated)
                    {
                        if (Manager.Instance.NotificationLevel != NotificationLevel.Disabled)
                        {
                            var window = new ActionDialog(DialogAction.DisableNotifications)
                            {
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Owner = Manager.Instance.ViewManager.ConnectionsPanel
                            };
                            window.ShowDialog();
                            if (!window.Action) return;
                        }
                    }
                }

                m_BlockedConnections = value;
                OnPropertyChanged("BlockedConnections");
                SetLog();
            }
        }

        /// <summary>
        /// The list instance never changes, so bindings and the default collection view used in
        /// DoSearch stay attached while it is refilled in place.
        /// </summary>
        private readonly List<RuleData> m_LogItems = new List<RuleData>();

        /// <summary>
        /// Assigned on the worker thread and read in WorkerCompleted; it is emptied after its items
        /// are copied.
        /// </summary>
        private List<RuleData> m_LogItemsFromService = new List<RuleData>();

        private BackgroundWorker m_Worker;
        /// <summary>
        /// The worker is created once and its handlers are attached once; every refresh reuses it.
        /// </summary>
        public BackgroundWorker Worker
        {
            get
            {
                if (m_Worker == null)
                {
                    m_Worker = new BackgroundWorker { WorkerSupportsCancellation = true };
                    m_Worker.DoWork += WorkerDoWork;
                    m_Worker.RunWorkerCompleted += WorkerCompleted;
                }

                return m_Worker;
            }
        }


        public ICommand RefreshCommand
        {
            get { return m_RefreshCommand ?? (m_RefreshCommand = new DelegateCommand<object>(ExecuteRefreshCommand)); }
        }
        private DelegateCommand<object> m_RefreshCommand;


        public ICommand ClearLogCommand
        {
            get { return m_ClearLogCommand ?? (m_ClearLogCommand = new DelegateCommand<object>(ExecuteClearLogCommand)); }
        }
        private DelegateCommand<object> m_ClearLogCommand;

        public ICommand CreateRuleCommand
        {
            get
            {
                return m_CreateRuleCommand ?? (m_CreateRuleCommand = new DelegateCommand<string>(ExecuteCreateRuleCommand));
            }
        }
        private DelegateCommand<string> m_CreateRuleCommand;

        public ICommand CustomizeRuleCommand
        {
            get
            {
                return m_CustomizeRuleCommand ?? (m_CustomizeRuleCommand = new DelegateCommand<string>(ExecuteCustomizeRuleCommand));
            }
        }
        private DelegateCommand<string> m_CustomizeRuleCommand;

        public ICommand CustomCommand
        {
            get { return m_CustomCommand ?? (m_CustomCommand = new DelegateCommand<string>(ExecuteCustomCommand)); }
        }
        private DelegateCommand<string> m_CustomCommand;

        public ICommand JumpToRulesCommand
        {
            get
            {
                return m_JumpToRulesCommand ?? (m_JumpToRulesCommand = new DelegateCommand<object>(ExecuteJumpToRulesCommand));
            }
        }
        private DelegateCommand<object> m_JumpToRulesCommand;


        public ICommand CopyToClipboardCommand
        {
            get { return m_CopyToClipboardCommand ?? (m_CopyToClipboardCommand = new DelegateCommand<string>(ExecuteCopyToClipboardCommand)); }
        }
        private DelegateCommand<string> m_CopyToClipboardCommand;

        public ICommand ClearSearchTextCommand
        {
            get
            {
                return m_ClearSearchTextCommand ?? (m_ClearSearchTextCommand = new DelegateCommand<object>(ExecuteClearSearchTextCommand));
            }
        }
        private DelegateCommand<object> m_ClearSearchTextCommand;

        public bool AutoLoad { get; set; }

        public int LogConnections { get; set; }

        public int LogDirection { get; set; }

        public int LogEntries { get; set; }

        public int LogKind { get; set; }

        #endregion

        #region Private Methods

        private void WorkerDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Runs on a thread-pool thread. An exception thrown here is reported through Error in
            // WorkerCompleted and leaves this field with the earlier list, which is already empty,
            // so nothing is re-added.
            m_LogItemsFromService = Manager.Instance.ProxyClient.GetLogConnections(LogEntries, LogDirection, LogConnections);
        }

        /// <summary>
        /// BackgroundWorker raises this on the UI thread that called RunWorkerAsync, so the bound
        /// list and properties can be changed here.
        /// </summary>
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            CanQuery = true;

            // The bound list is cleared even when the service returns null or nothing, so a failed
            // or empty fetch leaves an empty view; a fetch whose call failed also says so.
            LogItems.Clear();
            if (runWorkerCompletedEventArgs.Error != null)
                MessageBox.Show(Lang.Items["940"], App.ApplicationName, MessageBoxButton.OK, MessageBoxImage.Error);

            if (m_LogItemsFromService != null && m_LogItemsFromService.Any())
            {
                // With LogKind 1 only the first entry of each Program is kept. Example: entries
                // for A, B, A give A (the first one) and B. A null Program is kept once like any
                // other value.
                if (LogKind == 1)
                {
                    var tempList = new List<string>();
                    foreach (var item in m_LogItemsFromService)
                    {
                        if (!tempList.Contains(item.Program))
                        {
                            m_LogItems.Add(item);
                            tempList.Add(item.Program);
                        }
                    }
                }
                else
                {
                    m_LogItemsFromService.ForEach(x => m_LogItems.Add(x));
                }

                m_LogItemsFromService.Clear();

                // The list is the same instance, so bindings only learn of the new contents
                // through this notification.
                OnPropertyChanged("LogItems");
            }

            // Resetting the search queues a deferred DoSearch, which reapplies the filter to the
            // new items. The loading flag is cleared last so that LoadingText sees the filled
            // list.
            SearchText = string.Empty;
            IsLoadingAnimation = false;
        }

        /// <summary>
        /// The flags are cleared before the busy check, so a second refresh during a fetch only
        /// resets them, and the running fetch still restores CanQuery and the loading state. The
        /// selection flags stay off until SelectedItems is assigned again.
        /// </summary>
        private void ExecuteRefreshCommand(object obj)
        {
            IsLoadingAnimation = true;
            CanQuery = false;
            CanJump = false;
            CanExecute = false;
            CanCustomize = false;

            if (Worker.IsBusy) return;

            Worker.RunWorkerAsync();
        }

        private void ExecuteClearLogCommand(object obj)
        {
            var window = new ActionDialog(DialogAction.ClearLog)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Manager.Instance.ViewManager.ConnectionsPanel
            };
            window.ShowDialog();
            if (!window.Action) return;

            // The list is refetched only when the service reports that the log was cleared.
            if (Manager.Instance.ProxyClient.ClearSecurityEventLog())
            {
                ExecuteRefreshCommand(null);
            }
        }

        /// <summary>
        /// One rule is built per selected item. The parameter is parsed by name into RuleAction,
        /// and Enum.Parse throws on a name that does not match. LogDirection 0 gives Out and any
        /// other value gives In. CanExecute is set true again afterwards whether or not any rule
        /// was made.
        /// </summary>
        public void ExecuteCreateRuleCommand(string action)
        {
            CanExecute = false;

            if (m_SelectedItems.Count > 0)
            {
                var rules = new List<RuleData>();
                foreach (var selectedItem in m_SelectedItems)
                {
                    var ruleData = new RuleData
                    {
                        Program = selectedItem.Program,
                        Protocol = 256, // Any
                        Action = (RuleAction)Enum.Parse(typeof(RuleAction), action),
                        Direction = LogDirection == 0 ? RuleDirection.Out : RuleDirection.In,
                    };
                    rules.Add(ruleData);
                }

                RuleServices.CreateRule(rules, false);
            }

            CanExecute = true;
        }

        /// <summary>
        /// Program, Name and Protocol come from the first selected item, and the address and port
        /// fields merge all items, de-duplicated and sorted as strings. Example: Name svc and
        /// Program C:\x\app.exe give the name "svc (app.exe)"; remote ports 80, 443, 80 give
        /// "443,80". LogConnections equal to 5157 gives Block and any other value gives Allow.
        /// </summary>
        public void ExecuteCustomizeRuleCommand(string action)
        {
            var ruleData = new RuleData
            {
                Program = m_SelectedItems[0].Program,
                Name = $"{m_SelectedItems[0].Name} ({Path.GetFileName(m_SelectedItems[0].Program)})",
                Action = LogConnections == 5157 ? RuleAction.Block : RuleAction.Allow,
                Direction = LogDirection == 0 ? RuleDirection.Out : RuleDirection.In,
                Location = RuleServices.GetLocation(),
                Group = ProfilesService.DefaultGroup,
                LocalAddresses = string.Join(",", m_SelectedItems.Select(x => x.LocalAddresses).Distinct().OrderBy(x => x)),
                LocalPorts = string.Join(",", m_SelectedItems.Select(x => x.LocalPorts).Distinct().OrderBy(x => x)),
                RemoteAddresses = string.Join(",", m_SelectedItems.Select(x => x.RemoteAddresses).Distinct().OrderBy(x => x)),
                RemotePorts = string.Join(",", m_SelectedItems.Select(x => x.RemotePorts).Distinct().OrderBy(x => x)),
                Protocol = m_SelectedItems[0].Protocol
            };

            Manager.Instance.ViewManager.OpenProperties(ruleData, ViewPurpose.Customize);
        }

        /// <summary>
        /// Only the first selected item is used, and unknown parameters do nothing.
        /// </summary>
        public void ExecuteCustomCommand(string parameter)
        {
            switch (parameter)
            {
                case "OpenFile":
                    Manager.Instance.OpenFileLocation(SelectedItems[0].Program);
                    break;
                case "CheckFile":
                    Manager.Instance.CheckFile(SelectedItems[0].Program);
                    break;
                case "WhoIs":
                    Manager.Instance.WhoIs(SelectedItems[0].RemoteAddresses);
                    break;
                case "CheckIp":
                    Manager.Instance.CheckIp(SelectedItems[0].RemoteAddresses);
                    break;
            }
        }

        /// <summary>
        /// The rules panel is opened before its search box is filled with the first selected
        /// Program, the same value that CanJump matched against the rule list.
        /// </summary>
        private void ExecuteJumpToRulesCommand(object obj)
        {
            Manager.Instance.ViewManager.OpenRulesPanel();
            Manager.Instance.ViewManager.RulesPanel.SearchBox.Text = m_SelectedItems.First().Program;
        }

        /// <summary>
        /// The id picks which field of the selection is copied, and an unknown id copies nothing.
        /// Entries with an empty Name are skipped, and 521 hands the copy to the view instead.
        /// </summary>
        private void ExecuteCopyToClipboardCommand(string id)
        {
            switch (id)
            {
                case "700":
                    SetClipboardText(SelectedItems.Select(x => x.ProcessId.ToString()));
                    break;
                case "701":
                    SetClipboardText(SelectedItems.Where(x => !string.IsNullOrEmpty(x.Name)).Select(x => x.Name));
                    break;
                case "703":
                    SetClipboardText(SelectedItems.Select(x => x.Program));
                    break;
                case "708":
                    SetClipboardText(SelectedItems.Select(x => x.LocalAddresses));
                    break;
                case "709":
                    SetClipboardText(SelectedItems.Select(x => x.LocalPorts));
                    break;
                case "710":
                    SetClipboardText(SelectedItems.Select(x => x.RemoteAddresses));
                    break;
                case "711":
                    SetClipboardText(SelectedItems.Select(x => x.RemotePorts));
                    break;
                case "712":
                    SetClipboardText(SelectedItems.Select(x => RuleServices.GetProtocol(x.Protocol)).Distinct());
                    break;
                case "715":
                    SetClipboardText(SelectedItems.Select(x => x.TimeGenerated.ToString(CultureInfo.InvariantCulture)));
                    break;
                case "521":
                    ConnectionsView.CopyToClipbboard();
                    break;
            }
        }

        private void ExecuteClearSearchTextCommand(object obj)
        {
            SearchText = string.Empty;
        }

        /// <summary>
        /// Values are de-duplicated, sorted with the default string comparer and comma-joined.
        /// Example: ports 443, 80, 443 give "443,80".
        /// </summary>
        private void SetClipboardText(IEnumerable<string> items)
        {
            Clipboard.SetText(string.Join(",", items.Distinct().OrderBy(x => x)));
        }

        /// <summary>
        /// Both flags on give All, neither gives None, only allowed gives Allowed and only blocked
        /// gives Blocked. Notifications are disabled whenever blocked logging is off, that is in
        /// the None and Allowed cases.
        /// </summary>
        private void SetLog()
        {
            if (m_AllowedConnections && m_BlockedConnections)
            {
                Manager.Instance.Log = Log.All;
                return;
            }

            if (!m_AllowedConnections && !m_BlockedConnections)
            {
                Manager.Instance.Log = Log.None;
                DisableNotifications();
                return;
            }

            if (m_AllowedConnections && !m_BlockedConnections)
            {
                Manager.Instance.Log = Log.Allowed;
                DisableNotifications();
                return;
            }

            if (!m_AllowedConnections && m_BlockedConnections)
            {
                Manager.Instance.Log = Log.Blocked;
            }
        }

        #endregion

        #region Search

        public DeferredAction DeferredAction { get; set; }

        /// <summary>
        /// The delay used by SearchText before DoSearch runs.
        /// </summary>
        private readonly TimeSpan m_SearchDelay = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// The filter is set on the default view of m_LogItems on each run and reads m_SearchText
        /// only when items are evaluated, so it always uses the latest text.
        /// </summary>
        private void DoSearch()
        {
            var view = CollectionViewSource.GetDefaultView(m_LogItems);
            if (view != null)
            {
                view.Filter = FilterPredicate;
            }

            ConnectionsView.UpdateView();
        }

        /// <summary>
        /// An item matches when the search text occurs in any of six fields, compared ordinally and
        /// ignoring case. An empty search text matches every item because IndexOf returns 0 for it.
        /// Example: "443" matches a local port 443 or a remote address that contains 443.
        /// </summary>
        private bool FilterPredicate(object item)
        {
            var logItem = item as RuleData;
            if (logItem == null) return false;

            if (logItem.Program.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (logItem.Name.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (logItem.LocalPorts.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (logItem.LocalAddresses.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (logItem.RemotePorts.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return logItem.RemoteAddresses.IndexOf(m_SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// When the main panel exists, the notifications tab view model (tab index 1) is switched
        /// off, so that tab shows the change. Without the main panel, Manager's NotificationLevel
        /// is written directly.
        /// </summary>
        private static void DisableNotifications()
        {
            if (Manager.Instance.ViewManager.MainPanel != null)
            {
                var mainPanelViewModel = (MainPanelViewModel)Manager.Instance.ViewManager.MainPanel.DataContext;
                var viewModel = mainPanelViewModel.TabItems[1].Tab as TabNotificationsViewModel;
                if (viewModel != null)
                {
                    viewModel.IsDisabled = true;
                }
            }
            else
            {
                Manager.Instance.NotificationLevel = NotificationLevel.Disabled;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Lets other code start the same fetch as RefreshCommand.
        /// </summary>
        public void Refresh()
        {
            ExecuteRefreshCommand(null);
        }
        #endregion
    }
}
