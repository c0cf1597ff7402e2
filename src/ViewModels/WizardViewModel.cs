/*
 * Scans a chosen folder tree for executables on a background worker and lets the user turn the
 * selected ones into firewall rules. Refresh or Browse starts Worker; WorkerDoWork walks the
 * folder with Search and builds a RuleData per file, named by GetFileName, into a staging list,
 * and WorkerCompleted copies that list into FoundItems and resets the query and loading flags. The
 * view assigns SelectedItems, whose setter recomputes CanExecute and CanCustomize.
 * CreateRuleCommand stamps an action, direction and protocol onto every selected item and hands
 * them to RuleServices in one call, while CustomizeRuleCommand builds a new rule from the first
 * selected item and opens it in the properties view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.ViewModels {
    using System.Diagnostics;
    using System.Windows.Forms;

    using Interfaces;

    using Environment = System.Environment;

    internal class WizardViewModel : BaseViewModel, IWizardViewModel
    {
        #region Private Members

        private int m_ItemsCount;
        private DelegateCommand<object> m_RefreshCommand;
        private DelegateCommand<object> m_BrowseCommand;
        private DelegateCommand<string> m_CreateRuleCommand;
        private DelegateCommand<string> m_CustomizeRuleCommand;
        private BackgroundWorker m_Worker;
        private bool m_CanExecute;
        private bool m_CanCustomize;
        /// <summary>
        /// Starting folder for the first scan; it changes only through FolderPath, which the browse
        /// dialog sets.
        /// </summary>
        private string m_FolderPath = @"C:\Program Files";

        /// <summary>
        /// Bound to the view and never replaced, only cleared and refilled, so bindings keep the
        /// same instance.
        /// </summary>
        private readonly ObservableCollection<RuleData> m_FoundItems =
            new ObservableCollection<RuleData>();

        /// <summary>
        /// Only the SelectedItems setter calls SelectedItemsChanged, so adding to this list in
        /// place would leave CanExecute and CanCustomize stale.
        /// </summary>
        private List<RuleData> m_SelectedItems = new List<RuleData>();
        /// <summary>
        /// Staging list filled inside DoWork and drained in WorkerCompleted, so FoundItems itself
        /// is changed only in the completion handler.
        /// </summary>
        private readonly List<RuleData> m_FilesInFolder = new List<RuleData>();
        private bool m_CanQuery = true;
        /// <summary>
        /// Initialized directly rather than through the setter, so LoadingText keeps its own
        /// initial value until IsLoadingAnimation is first assigned.
        /// </summary>
        private bool m_IsLoadingAnimation = true;
        private string m_LoadingText = Lang.Items["792"];

        #endregion

        #region Construction

            public WizardViewModel()
            {
                BackgroundColor = Manager.Instance.BackgroundColor;
                ForegroundColor = Manager.Instance.ForegroundColor;
            }

        #endregion

        #region Public Properties

            public ObservableCollection<RuleData> FoundItems
            {
                get { return m_FoundItems; }
            }

            public List<RuleData> SelectedItems
            {
                get { return m_SelectedItems; }
                set { m_SelectedItems = value; SelectedItemsChanged(); }
            }

            public int ItemsCount
            {
                get { return m_ItemsCount; }
                set { m_ItemsCount = value; OnPropertyChanged("ItemsCount"); }
            }

            public bool CanQuery
            {
                get { return m_CanQuery; }
                set { m_CanQuery = value; OnPropertyChanged("CanQuery"); }
            }

            public bool CanExecute
            {
                get { return m_CanExecute; }
                set { m_CanExecute = value; OnPropertyChanged("CanExecute"); }
            }

            public bool CanCustomize
            {
                get { return m_CanCustomize; }
                set { m_CanCustomize = value; OnPropertyChanged("CanCustomize"); }
            }

            public bool IsLoadingAnimation
            {
                get { return m_IsLoadingAnimation; }
                set
                {
                    m_IsLoadingAnimation = value;
                    OnPropertyChanged("IsLoadingAnimation");
                    // While loading the text is 793; when done it is derived from the current list,
                    // so clearing this before FoundItems is updated would show the previous result.
                    LoadingText = value ? Lang.Items["793"] : m_FoundItems.Any() ? string.Empty :  Lang.Items["792"];
                }
            }

            public string LoadingText
            {
                get
                {
                    return m_LoadingText;
                }
                set
                {
                    // The equality guard skips PropertyChanged when the text is unchanged, for
                    // example on two scans in a row that both find nothing.
                    if (m_LoadingText == value) return;
                    m_LoadingText = value;
                    OnPropertyChanged("LoadingText");
                }
            }

            public string FolderPath
            {
                get
                {
                    return m_FolderPath;
                }
                set
                {
                    if (m_FolderPath == value) return;
                    m_FolderPath = value;
                    OnPropertyChanged("FolderPath");
                }
            }

        #endregion

        #region Commands

        /// <summary>
        /// Created on first access with both handlers attached once; later accesses reuse the same
        /// worker, so the handlers are never attached twice.
        /// </summary>
        public BackgroundWorker Worker
        {
            get
            {
                if (m_Worker == null)
                {
                    m_Worker = new BackgroundWorker {WorkerSupportsCancellation = true};
                    m_Worker.DoWork += WorkerDoWork;
                    m_Worker.RunWorkerCompleted += WorkerCompleted;
                }

                return m_Worker;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                // Each command is created on its first get and cached in its field.
                return m_RefreshCommand ??
                       (m_RefreshCommand = new DelegateCommand<object>(ExecuteRefreshCommand));
            }
        }

        public ICommand BrowseCommand
        {
            get
            {
                return m_BrowseCommand ??
                       (m_BrowseCommand = new DelegateCommand<object>(ExecuteBrowseCommand));
            }
        }

        public ICommand CreateRuleCommand
        {
            get
            {
                return m_CreateRuleCommand ??
                       (m_CreateRuleCommand = new DelegateCommand<string>(ExecuteCreateRuleCommand));
            }
        }

        public ICommand CustomizeRuleCommand
        {
            get
            {
                return m_CustomizeRuleCommand ??
                       (m_CustomizeRuleCommand = new DelegateCommand<string>(ExecuteCustomizeRuleCommand));
            }
        }

        #endregion

        #region Public Methods

        public void Refresh()
        {
            // Runs the same path as the refresh command, without a parameter.
            ExecuteRefreshCommand(null);
        }

        #endregion

        #region Private Methods

        private void WorkerDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            m_FilesInFolder.Clear();
            // Search yields lazily, so the directory walk runs as this loop pulls items, inside
            // DoWork on the worker thread.
            var files = Search(FolderPath, "*.exe");
            foreach (var file in files)
            {
                m_FilesInFolder.Add(new RuleData {
                    Name = GetFileName(file),
                    Program = file
                });
            }
        }

        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // Example: 5 old items and a scan finding 3 end with FoundItems holding 3 and
            // ItemsCount 3; a scan finding none ends with an empty list and ItemsCount 0.
            FoundItems.Clear();
            if (m_FilesInFolder.Any())
            {
                m_FilesInFolder.ForEach(x => m_FoundItems.Add(x));
                m_FilesInFolder.Clear();
            }
            CanQuery = true;
            // Set after FoundItems is filled, because the setter picks LoadingText from whether
            // any items were found: empty text when there are results, message 792 when there are
            // none.
            IsLoadingAnimation = false;
            ItemsCount = m_FoundItems.Count;
        }

        private void ExecuteRefreshCommand(object obj)
        {
            IsLoadingAnimation = true;
            CanQuery = false;
            // If a scan is already running no second one starts; the flags set above are reset
            // when the running scan completes.
            if (Worker.IsBusy) return;
            Worker.RunWorkerAsync();
        }

        private void ExecuteBrowseCommand(object obj)
        {
            using (var dlg = new FolderBrowserDialog()) {
                dlg.Description = Lang.Items["790"];
                dlg.RootFolder = Environment.SpecialFolder.MyComputer;
                dlg.ShowNewFolderButton = false;
                // Seeding SelectedPath makes the dialog open at the folder currently being
                // scanned.
                dlg.SelectedPath = FolderPath;
                // Cancel leaves the folder and the list unchanged; only OK stores the new path and
                // rescans.
                if (dlg.ShowDialog() != DialogResult.OK) return;
                FolderPath = dlg.SelectedPath;
                ExecuteRefreshCommand(null);
            }
        }

        private void ExecuteCreateRuleCommand(string action)
        {
            CanExecute = false;
            if (m_SelectedItems.Count > 0)
            {
                foreach (var rule in m_SelectedItems)
                {
                    // The action string must match a RuleAction member name; Enum.Parse with this
                    // overload is case-sensitive and throws ArgumentException otherwise.
                    rule.Action = (RuleAction)Enum.Parse(typeof(RuleAction), action);
                    rule.Direction = RuleServices.GetDirection();
                    rule.Protocol = 256;
                }
                // All selected items go to RuleServices together in a single call, after each was
                // updated above.
                RuleServices.CreateRule(m_SelectedItems, false);
            }
            CanExecute = true;
        }

        public void ExecuteCustomizeRuleCommand(string action)
        {
            // Takes the first selected item; CanCustomize is true only when exactly one is
            // selected. Example: Name "Editor" and Program "C:\Apps\ed.exe" give the rule name
            // "Editor (ed.exe)".
            var data =  SelectedItems.First();
            var rule = new RuleData
            {
                Program = data.Program,
                Name = $"{data.Name} ({Path.GetFileName(data.Program)})",
                Action = RuleAction.Allow,
                Direction = RuleDirection.Out,
                Location = RuleServices.GetLocation(),
                Group = ProfilesService.DefaultGroup,
                Protocol = 256
            };
            Manager.Instance.ViewManager.OpenProperties(rule, ViewPurpose.Customize);
        }

        private void SelectedItemsChanged()
        {
            // Example: 0 selected gives false and false; 1 gives true and true; 3 give true for
            // CanExecute and false for CanCustomize.
            CanExecute = m_SelectedItems.Any();
            CanCustomize = m_SelectedItems.Count == 1;
        }

        /// <summary>
        /// Walks the tree breadth-first with a queue instead of recursion, yielding a directory's
        /// files before its subdirectories are listed and queued.
        /// </summary>
        private static IEnumerable<string> Search(string root, string searchPattern)
        {
            var dirs = new Queue<string>();
            dirs.Enqueue(root);
            while (dirs.Count > 0)
            {
                var dir = dirs.Dequeue();
                string[] paths = null;
                // A directory that cannot be read is passed over by the empty catch; paths stays
                // null and the walk goes on with the next queued directory.
                try
                {
                    paths = Directory.GetFiles(dir, searchPattern);
                }
                catch
                {
                }
                if (paths != null && paths.Length > 0)
                {
                    foreach (var file in paths) yield return file;
                }
                // Reset so that if GetDirectories fails, the file list from above is not mistaken
                // for subdirectories and queued.
                paths = null;
                try
                {
                    paths = Directory.GetDirectories(dir);
                }
                catch
                {
                }
                if (paths != null && paths.Length > 0)
                {
                    foreach (var subDir in paths) dirs.Enqueue(subDir);
                }
            }
        }

        /// <summary>
        /// Prefers the file description from the version resource and falls back to the bare file
        /// name when it is empty or cannot be read, e.g. "ed.exe" for a file without a description.
        /// </summary>
        private static string GetFileName(string appPath)
        {
            try
            {
                var fi = FileVersionInfo.GetVersionInfo(appPath);
                var appName = fi.FileDescription;
                if (!string.IsNullOrEmpty(appName)) return appName;
            }
            catch { }
            return Path.GetFileName(appPath);
        }

        #endregion
    }
}
