/*
 * Drives the main settings window of a firewall front end. Initialize pulls every setting from
 * Manager.Instance.ProxyClient into bindable properties and controls; it runs at construction and
 * again after any failed change. Each click, slider or combo handler sends one setting back
 * through the proxy, and when the proxy reports failure it calls Initialize so the UI reverts to
 * the service's state. Rules are created through one of two paths, a file browser or a timed poll
 * of the foreground window, and both end in RuleServices.CreateRule. Policy import and export and
 * the update download run on BackgroundWorker instances whose completion handlers show result
 * dialogs, while hotkey strings are captured from key presses, normalised on key-up, and saved and
 * re-registered when the window closes.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using WindowsFirewallControl.Legacy;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;
using System;

namespace WindowsFirewallControl.Views {
    using System.Windows.Media;

    public partial class MainWindow {
        /// <summary>
        /// Holds the most recent worker for import, export or update download; each of these
        /// operations replaces it with a new BackgroundWorker.
        /// </summary>
        private BackgroundWorker m_Worker;
        /// <summary>
        /// Polling timer that exists only during a click-to-capture rule flow; ClickTo creates it,
        /// and ClickExtension (on success) or ClickCanceled (on cancel) stops, disposes and nulls
        /// it.
        /// </summary>
        private System.Timers.Timer m_Timer;
        /// <summary>
        /// Button tag saved by ClickTo so the timer callback knows whether to create an Allow rule
        /// ("Allow") or a Block rule (anything else).
        /// </summary>
        private string m_TempAction = string.Empty;
        /// <summary>
        /// Direction read from the service in Initialize; it picks which of the three direction
        /// check boxes starts checked.
        /// </summary>
        private RuleType m_RuleTypes;
        private string m_TextBoxSoundFile;
        private bool m_IsActivated;
        private bool m_GrayScaleEffectIsEnabled;
        /// <summary>
        /// Last profile the service accepted; the slider handler compares against it so releasing
        /// the slider on an unchanged position sends nothing.
        /// </summary>
        private Profile m_CurrentProfile = Profile.NotSet;
        private int m_ProfileSlider;
        /// <summary>
        /// Last notification level the service accepted, used the same way by the notification
        /// slider handler.
        /// </summary>
        private NotificationLevel m_CurrentNotificationLevel = NotificationLevel.Disabled;
        private int m_NotificationSlider;
        private bool m_IsShellIntegration;
        /// <summary>
        /// Five localized timeout labels filled in the constructor; the position of the selected
        /// label is the value sent to the service as the timeout.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<string> m_Timeouts = new System.Collections.ObjectModel.ObservableCollection<string>();
        private bool m_IsAdvancedNotificationsEnabled;
        private bool m_IsAdvancedOptionsEnabled = false;
        private bool m_IsAdvancedRulesEnabled;
        /// <summary>
        /// Starts true so the first tab-selection event raised while loading does not reset the
        /// advanced grids; see MainTabControlSelectionChanged.
        /// </summary>
        private bool m_IsComboTimeoutChanged = true;
        private bool m_IsAvailable = true;
        private string m_InstallationId = Lang.Items["958"];
        /// <summary>
        /// Cleared by Initialize when either the profile or the direction comes back NotSet.
        /// </summary>
        private bool m_IsLockEnabled = true;
        private string m_CpHotKeyText;
        private string m_MrHotKeyText;

        public MainWindow() {
            InitializeComponent();
            // The labels are added before Initialize and before the combo index is set, so the
            // stored index below points at an existing item.
            m_Timeouts.Add(Lang.Items["216"]);
            m_Timeouts.Add(Lang.Items["217"]);
            m_Timeouts.Add(Lang.Items["218"]);
            m_Timeouts.Add(Lang.Items["219"]);
            m_Timeouts.Add(Lang.Items["220"]);
            Initialize();
            // The index is assigned before the handler is attached, so loading the stored timeout
            // does not send that value straight back to the service.
            ComboBoxTimeout.SelectedIndex = Manager.Instance.Timeout;
            ComboBoxTimeout.SelectionChanged += ComboBoxTimeoutSelectionChanged;
            // Places the window in the bottom-right corner of the work area with a 6-pixel margin;
            // a saved placement restored in OnSourceInitialized can replace this position.
            Left = SystemParameters.WorkArea.Right - Width - 6;
            Top = SystemParameters.WorkArea.Bottom - Height - 6;
        }

        /// <summary>
        /// Reloads every setting from the service into the UI. Apart from the constructor, every
        /// setter handler calls it as its rollback path when the proxy returns false, so it must
        /// stay safe to run any number of times.
        /// </summary>
        private void Initialize() {
            IsActivated = Manager.Instance.ProxyClient.GetActivationStatus();
            IsActivated = Manager.Instance.ProxyClient.GetActivationStatus();
            IsAvailable = Manager.Instance.ProxyClient.GetLockMode();
            m_CurrentProfile = (Profile)Manager.Instance.Profile;
            // Slider positions run from 1 (Disabled) to 4 (High); Profile.Medium, for example,
            // puts the slider at 3. NotSet leaves the slider where it is and turns off the lock
            // control.
            switch (m_CurrentProfile) {
                case Profile.High:
                    ProfileSlider = 4;
                    break;
                case Profile.Medium:
                    ProfileSlider = 3;
                    break;
                case Profile.Low:
                    ProfileSlider = 2;
                    break;
                case Profile.Disabled:
                    ProfileSlider = 1;
                    break;
                case Profile.NotSet:
                    IsLockEnabled = false;
                    break;
            }
            if (IsActivated) {
                ActivationStatus.Text = Lang.Items["961"];
                // The level is converted by enum name rather than by number, so the member names
                // in the service's type and in the local NotificationLevel must match or
                // Enum.Parse throws.
                m_CurrentNotificationLevel = (NotificationLevel)Enum.Parse(typeof(NotificationLevel), Manager.Instance.ProxyClient.GetNotificationLevel().ToString());
                switch (m_CurrentNotificationLevel) {
                    case NotificationLevel.High:
                        NotificationSlider = 4;
                        break;
                    case NotificationLevel.Medium:
                        NotificationSlider = 3;
                        break;
                    case NotificationLevel.Low:
                        NotificationSlider = 2;
                        break;
                    case NotificationLevel.Disabled:
                        NotificationSlider = 1;
                        break;
                }
            } else {
                // When the install is not activated, the status shows in red and the installation
                // ID is fetched from the service so the user can copy it.
                ActivationStatus.Foreground = Brushes.Red;
                ActivationStatus.Text = Lang.Items["962"];
                NotificationSlider = 1;

                InstallationId = Manager.Instance.ProxyClient.GetInstallationId();
            }
            // Each check box is set from its own proxy getter; shell integration is queried for
            // this executable's path.
            CheckBoxShell.IsChecked = Manager.Instance.ProxyClient.GetShellIntegration(App.ApplicationLocation);
            CheckBoxStart.IsChecked = Manager.Instance.ProxyClient.GetStartWithWindows();
            CheckBoxAlert.IsChecked = Manager.Instance.ProxyClient.GetNotificationSound();
            CheckBoxSecureRules.IsChecked = Manager.Instance.ProxyClient.GetSecureRules();
            // Cast numerically from the service's value. At most one of the three direction boxes
            // is checked here, and NotSet checks none of them.
            m_RuleTypes = (RuleType)Manager.Instance.ProxyClient.GetDirection();
            switch (m_RuleTypes) {
                case RuleType.Outbound:
                    CheckBoxOut.IsChecked = true;
                    break;
                case RuleType.Inbound:
                    CheckBoxIn.IsChecked = true;
                    break;
                case RuleType.BothWays:
                    CheckBoxOutIn.IsChecked = true;
                    break;
                case RuleType.NotSet:
                    IsLockEnabled = false;
                    break;
            }
            // A null or empty stored file selects the default-sound radio button; any other value
            // selects the custom one and shows the path.
            if (string.IsNullOrEmpty(Manager.Instance.NotificationSoundFile)) {
                RadioDefaultSound.IsChecked = true;
            } else {
                RadioCustomSound.IsChecked = true;
                TextBoxSoundFile = Manager.Instance.NotificationSoundFile;
            }
        }


        /// <summary>
        /// Like the properties below it, returns early on an unchanged value, so bindings get a
        /// change notification only when the value really changes.
        /// </summary>
        public string TextBoxSoundFile {
            get { return m_TextBoxSoundFile; }
            set {
                if (m_TextBoxSoundFile == value) {
                    return;
                }
                m_TextBoxSoundFile = value;
                OnPropertyChanged("TextBoxSoundFile");
            }
        }

        /// <summary>
        /// Exposes the timeout labels for binding.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<string> Timeouts {
            get { return m_Timeouts; }
            set { m_Timeouts = value; }
        }

        /// <summary>
        /// Also mirrors the value into Manager.Instance, so code reading activation state there
        /// stays in step with this window.
        /// </summary>
        public bool IsActivated {
            get { return m_IsActivated; }
            set {
                if (m_IsActivated == value) {
                    return;
                }
                m_IsActivated = value;
                Manager.Instance.IsActivated = value;
                OnPropertyChanged("IsActivated");
            }
        }

        public bool GrayScaleEffectIsEnabled {
            get { return m_GrayScaleEffectIsEnabled; }
            set {
                if (m_GrayScaleEffectIsEnabled == value) {
                    return;
                }
                m_GrayScaleEffectIsEnabled = value;
                OnPropertyChanged("GrayScaleEffectIsEnabled");
            }
        }

        /// <summary>
        /// Mirrors the value into Manager.Instance.IsAvailable. While it is false,
        /// CheckForUpdateClick does nothing and the lock hover text switches to its other wording.
        /// </summary>
        public bool IsAvailable {
            get { return m_IsAvailable; }
            set {
                if (m_IsAvailable == value) {
                    return;
                }
                m_IsAvailable = value;
                Manager.Instance.IsAvailable = value;
                OnPropertyChanged("IsAvailable");
            }
        }

        public int ProfileSlider {
            get { return m_ProfileSlider; }
            set {
                if (m_ProfileSlider == value) {
                    return;
                }
                m_ProfileSlider = value;
                OnPropertyChanged("ProfileSlider");
            }
        }

        /// <summary>
        /// Ignores every write while IsActivated is false, so the bound slider value only changes
        /// on an activated install.
        /// </summary>
        public int NotificationSlider {
            get { return m_NotificationSlider; }
            set {
                if (m_NotificationSlider == value || !IsActivated) {
                    return;
                }
                m_NotificationSlider = value;
                OnPropertyChanged("NotificationSlider");
            }
        }

        public bool IsShellIntegration {
            get { return m_IsShellIntegration; }
            set {
                if (m_IsShellIntegration == value) {
                    return;
                }
                m_IsShellIntegration = value;
                OnPropertyChanged("IsShellIntegration");
            }
        }

        /// <summary>
        /// Starts as a localized placeholder and is replaced by the service's ID only when
        /// Initialize finds the install not activated.
        /// </summary>
        public string InstallationId {
            get { return m_InstallationId; }
            set {
                if (m_InstallationId == value) {
                    return;
                }
                m_InstallationId = value;
                OnPropertyChanged("InstallationId");
            }

        }

        public string InstallationIdTooltip {
            get {
                return Lang.Items["957"];
            }
        }

        public string Version {
            get {
                return App.ApplicationVersion;
            }
        }

        public bool IsLockEnabled {
            get { return m_IsLockEnabled; }
            set {
                if (m_IsLockEnabled == value) {
                    return;
                }
                m_IsLockEnabled = value;
                OnPropertyChanged("IsLockEnabled");
            }
        }

        public bool IsAdvancedNotificationsEnabled {
            get { return m_IsAdvancedNotificationsEnabled; }
            set {
                if (m_IsAdvancedNotificationsEnabled == value) {
                    return;
                }
                m_IsAdvancedNotificationsEnabled = value;
                OnPropertyChanged("IsAdvancedNotificationsEnabled");
            }
        }

        public bool IsAdvancedOptionsEnabled {
            get { return m_IsAdvancedOptionsEnabled; }
            set {
                if (m_IsAdvancedOptionsEnabled == value) {
                    return;
                }
                m_IsAdvancedOptionsEnabled = value;
                OnPropertyChanged("IsAdvancedOptionsEnabled");
            }
        }

        public bool IsAdvancedRulesEnabled {
            get { return m_IsAdvancedRulesEnabled; }
            set {
                if (m_IsAdvancedRulesEnabled == value) {
                    return;
                }
                m_IsAdvancedRulesEnabled = value;
                OnPropertyChanged("IsAdvancedRulesEnabled");
            }
        }

        public string CpHotKeyText {
            get { return m_CpHotKeyText; }
            set {
                if (m_CpHotKeyText == value) {
                    return;
                }
                m_CpHotKeyText = value;
                OnPropertyChanged("CpHotKeyText");
            }
        }

        public string MrHotKeyText {
            get { return m_MrHotKeyText; }
            set {
                if (m_MrHotKeyText == value) {
                    return;
                }
                m_MrHotKeyText = value;
                OnPropertyChanged("MrHotKeyText");
            }
        }

        /// <summary>
        /// Escape closes the window, and the key is still passed on to the base handler afterwards.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Restores the saved window placement and loads both hotkey strings from the registry; a
        /// missing registry value is shown as "None".
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            WindowPlacement.RestorePosition(this, Enums.RegValue.PlacementMainPanel);
            var cpHotKeyValue = RegistryServices.GetValue(Enums.RegValue.HotKeyMainPanel);
            CpHotKeyText = cpHotKeyValue ?? "None";

            var mrHotKeyValue = RegistryServices.GetValue(Enums.RegValue.HotKeyRulesPanel);
            MrHotKeyText = mrHotKeyValue ?? "None";
        }

        /// <summary>
        /// Mirrors the setup done at load: it detaches the handlers, saves the placement and both
        /// hotkey strings, then unregisters every hotkey and registers the two current strings, so
        /// hotkey edits made in this window take effect on close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            ComboBoxTimeout.SelectionChanged -= ComboBoxTimeoutSelectionChanged;
            UserDialog.CallbackCanceled -= ClickCanceled;
            WindowPlacement.SavePosition(this, Enums.RegValue.PlacementMainPanel);

            RegistryServices.SetValue(Enums.RegValue.HotKeyMainPanel, CpHotKeyText);
            RegistryServices.SetValue(Enums.RegValue.HotKeyRulesPanel, MrHotKeyText);

            Manager.Instance.HotKeysService.UnregisterAll();
            Manager.Instance.HotKeysService.Register(CpHotKeyText);
            Manager.Instance.HotKeysService.Register(MrHotKeyText);
            base.OnClosing(e);
        }
        
        // Events handling
        private void MouseEnterAdvanced(object sender, MouseEventArgs e) {
            // Over an advanced toggle, the title wording depends on whether any of the three basic
            // grids is currently visible.
            Title = ((BasicNotificationsGrid.IsVisible) || (BasicOptionsGrid.IsVisible) || (BasicRulesGrid.IsVisible)) ?  Lang.Items["213"] :  Lang.Items["214"];
        }

        private void MouseEnterLockProgram(object sender, MouseEventArgs e) {
            // The hover text reflects the current lock state.
            Title = IsAvailable ? Lang.Items["030"] : Lang.Items["031"];
        }

        private void MouseEnterBrowseAllow(object sender, MouseEventArgs e) {
            Title = Lang.Items["007"];
        }

        private void MouseEnterBrowseBlock(object sender, MouseEventArgs e) {
            Title = Lang.Items["008"];
        }

        private void MouseEnterClickAllow(object sender, MouseEventArgs e) {
            Title = Lang.Items["009"];
        }

        private void MouseEnterClickBlock(object sender, MouseEventArgs e) {
            Title = Lang.Items["010"];
        }

        private void MouseEnterImportPolicy(object sender, MouseEventArgs e) {
            Title = Lang.Items["504"];
        }

        private void MouseEnterExportPolicy(object sender, MouseEventArgs e) {
            Title = Lang.Items["505"];
        }

        private void MouseEnterRestorePolicy(object sender, MouseEventArgs e) {
            Title = Lang.Items["506"];
        }

        private void MouseEnterWindowsFirewall(object sender, MouseEventArgs e) {
            Title = Lang.Items["605"];
        }

        private void MouseEnterEventViewer(object sender, MouseEventArgs e) {
            Title = Lang.Items["606"];
        }

        private void MouseEnterCommandPrompt(object sender, MouseEventArgs e) {
            Title = Lang.Items["607"];
        }

        private void MouseEnterResourceMonitor(object sender, MouseEventArgs e) {
            Title = Lang.Items["608"];
        }

        /// <summary>
        /// Every hover handler above writes Title; leaving a button restores the fixed application
        /// title.
        /// </summary>
        private void ButtonMouseLeave(object sender, MouseEventArgs e) {
            Title = "Windows Firewall Control";
        }

        internal delegate void CallbackOperationSuccessful();

        /// <summary>
        /// Static, and assigned rather than added to by ClickTo, so invoking it closes only the
        /// dialog opened by the most recent ClickTo.
        /// </summary>
        internal static event CallbackOperationSuccessful CallbackToCloseClickDialog;

        /// <summary>
        /// A tag of "Allow" gives Allow rules and any other tag gives Block rules. Each selected
        /// executable gets its own rule with the direction from RuleServices.GetDirection, and
        /// cancelling the dialog creates none. The gray effect dims the window while the modal
        /// dialog is open.
        /// </summary>
        public void BrowseTo(object sender, RoutedEventArgs e) {
            Button button = sender as Button;
            if (button == null) {
                return;
            }
            GrayScaleEffectIsEnabled = true;
            string[] fileToExecute = BrowseExtension("exe", Manager.Instance.FileExtensions,  Lang.Items["021"]);
            if (fileToExecute != null) {
                foreach (string file in fileToExecute) {
                    // Every rule created from this window carries the protocol value 256.
                    RuleServices.CreateRule(new[] { new Data.RuleData { Program = file, Protocol = 256, Action = button.Tag.ToString() == "Allow" ? Enums.RuleAction.Allow : Enums.RuleAction.Block, Direction = RuleServices.GetDirection() } });
                }
            }
            GrayScaleEffectIsEnabled = false;
        }

        /// <summary>
        /// Shows a modal open dialog and returns every chosen path, or null when cancelled.
        /// Multiple selection is allowed only for the "exe" extension, so a policy import can
        /// return at most one file.
        /// </summary>
        private static string[] BrowseExtension(string myExtension, string myFilter, string myTitle) {
            var browseDialog = new OpenFileDialog {
                DefaultExt = myExtension,
                Multiselect = (myExtension == "exe"),
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = myFilter,
                Title = myTitle
            };
            bool? result = browseDialog.ShowDialog();

            if (result == true && result != null) {
                return browseDialog.FileNames;
            }
            return null;
        }

        /// <summary>
        /// Starts the click-to-capture flow: a 2-second timer polls the foreground window while a
        /// modal UserDialog waits. ClickExtension closes the dialog on success, and a cancel in the
        /// dialog triggers ClickCanceled. ShowDialog blocks here until one of the two happens,
        /// after which the cancel handler is detached again.
        /// </summary>
        public void ClickTo(object sender, RoutedEventArgs e) {
            Button button = sender as Button;
            if (button == null) {
                return;
            }
            GrayScaleEffectIsEnabled = true;
            m_TempAction = button.Tag.ToString();
            m_Timer = new System.Timers.Timer { Interval = 2000 };
            m_Timer.Elapsed += ClickExtension;
            m_Timer.Enabled = true;
            // UserDialog is given 0 for an Allow action and 1 for any other action.
            var userDialog = new UserDialog((m_TempAction == "Allow") ? 0 : 1);
            UserDialog.CallbackCanceled += ClickCanceled;
            // The timer raises Elapsed on a thread-pool thread, so closing the dialog has to go
            // through the dialog's own Dispatcher.
            CallbackToCloseClickDialog = () => userDialog.Dispatcher.Invoke(userDialog.Close);
            userDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            userDialog.Owner = this;
            userDialog.ShowDialog();
            UserDialog.CallbackCanceled -= ClickCanceled;
        }

        /// <summary>
        /// Timer callback running on a worker thread. It takes the process path of the active
        /// window and accepts it only if it looks like a drive path and is not this program. For
        /// example, "C:\Tools\app.exe" passes because its second character is ':'. An empty path or
        /// this program's own path is skipped, and polling continues at the next tick.
        /// </summary>
        private void ClickExtension(object sender, EventArgs e) {

            int activeHwnd = NativeMethodsWrapper.GetActiveWindow();
            string fileToExecute = NativeMethodsWrapper.GetProcessPath((IntPtr)activeHwnd).Trim();
            if (activeHwnd > 0) {
                if ((fileToExecute.Length > 1) && (fileToExecute[1].ToString(CultureInfo.InvariantCulture) == ":") && (string.Compare(fileToExecute, App.ApplicationLocation, StringComparison.InvariantCultureIgnoreCase) != 0)) {
                    // The timer is stopped before the dialog is closed, so a further tick cannot
                    // start a second capture while this rule is being created.
                    m_Timer.Enabled = false;
                    CallbackToCloseClickDialog.Invoke();
                    if (fileToExecute != string.Empty) {
                        GrayScaleEffectIsEnabled = false;
                        RuleServices.CreateRule(new[] { new Data.RuleData { Program = fileToExecute, Protocol = 256, Action = m_TempAction == "Allow" ? Enums.RuleAction.Allow : Enums.RuleAction.Block, Direction = RuleServices.GetDirection() } });
                        m_TempAction = string.Empty;
                        // Full teardown (disable, detach, dispose, null), matching ClickCanceled,
                        // so a later cancel finds no timer left to touch.
                        if (m_Timer != null) {
                            m_Timer.Enabled = false;
                            m_Timer.Elapsed -= ClickExtension;
                            m_Timer.Dispose();
                            m_Timer = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the UserDialog is cancelled. It stops and releases the capture timer if it
        /// still exists, then removes the dimming.
        /// </summary>
        private void ClickCanceled() {
            if (m_Timer != null) {
                m_Timer.Enabled = false;
                m_Timer.Elapsed -= ClickExtension;
                m_Timer.Dispose();
                m_Timer = null;
            }
            GrayScaleEffectIsEnabled = false;
        }

        /// <summary>
        /// The same pattern is shared by the next handlers: an indeterminate check box sends
        /// nothing, and a failed proxy call runs Initialize so the box shows the value the service
        /// really holds.
        /// </summary>
        private void ShellIntegrationClick(object sender, RoutedEventArgs e) {
            if (!CheckBoxShell.IsChecked.HasValue) {
                return;
            }
            if (Manager.Instance.ProxyClient.SetShellIntegration(App.ApplicationLocation, CheckBoxShell.IsChecked.Value)) {
                return;
            }
            Initialize();
        }

        private void StartWithWindowsClick(object sender, RoutedEventArgs e) {
            if (!CheckBoxStart.IsChecked.HasValue) {
                return;
            }
            if (Manager.Instance.ProxyClient.SetStartWithWindows(App.ApplicationLocation, CheckBoxStart.IsChecked.Value)) {
                return;
            }
            Initialize();
        }

        /// <summary>
        /// Unlike the other check box handlers, an indeterminate box counts as unchecked here, and
        /// a successful call also updates the cached flag in Manager.Instance.
        /// </summary>
        private void NotificationAlertClick(object sender, RoutedEventArgs e) {
            bool isChecked = CheckBoxAlert.IsChecked != null && CheckBoxAlert.IsChecked.Value;
            if (Manager.Instance.ProxyClient.SetNotificationSound(isChecked)) {
                Manager.Instance.IsNotificationSound = isChecked;
                return;
            }
            Initialize();
        }

        private void SecureRulesClick(object sender, RoutedEventArgs e) {
            if (!CheckBoxSecureRules.IsChecked.HasValue) {
                return;
            }
            if (Manager.Instance.ProxyClient.SetSecureRules(CheckBoxSecureRules.IsChecked.Value)) {
                return;
            }
            Initialize();
        }

        /// <summary>
        /// Tags 0, 1 and 2 map to Out, In and BothWays. Any other tag leaves
        /// Manager.Instance.Direction unchanged but still sends it to the service.
        /// </summary>
        private void RadioRulesClick(object sender, RoutedEventArgs e) {
            var button = sender as RadioButton;
            if (ReferenceEquals(button, null)) {
                return;
            }
            switch (Convert.ToInt32(button.Tag)) {
                case 0:
                    Manager.Instance.Direction = Enums.RuleDirection.Out;
                    break;
                case 1:
                    Manager.Instance.Direction = Enums.RuleDirection.In;
                    break;
                case 2:
                    Manager.Instance.Direction = Enums.RuleDirection.BothWays;
                    break;
            }
            if (Manager.Instance.ProxyClient.SetDirection(Manager.Instance.Direction)) {
                return;
            }
            Initialize();
        }

        /// <summary>
        /// Asks for confirmation, lets the user pick one .wfw file, then imports it on a worker
        /// thread. On success, the completion handler resets the UI and the manager to the Low
        /// profile with notifications disabled and shows the result. The gray effect is cleared as
        /// soon as the worker starts, not when it finishes.
        /// </summary>
        private void ImportPolicy(object sender, RoutedEventArgs e) {
            try {
                GrayScaleEffectIsEnabled = true;

                var actionDialog = new ActionDialog(Enums.DialogAction.ImportComplete);
                actionDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                actionDialog.Owner = this;
                actionDialog.ShowDialog();

                if (actionDialog.Action) {
                    string[] fileToImport = BrowseExtension("wfw", "Policy files (*.wfw)|*.wfw",  Lang.Items["509"]);
                    if (fileToImport != null) {
                        bool operationSucceded = false;
                        m_Worker = new BackgroundWorker();
                        // The flag is captured by both lambdas, and the completion handler reads
                        // it only after DoWork has finished.
                        m_Worker.DoWork += (s, args) => operationSucceded = Manager.Instance.ProxyClient.ImportPolicy(fileToImport[0]);
                        // A BackgroundWorker started on the UI thread raises RunWorkerCompleted
                        // back on that thread, so these UI properties can be set directly.
                        m_Worker.RunWorkerCompleted += (s, args) => {
                            if (operationSucceded) {
                                ProfileSlider = 2;
                                NotificationSlider = 1;
                                m_CurrentProfile = Profile.Low;
                                m_CurrentNotificationLevel = NotificationLevel.Disabled;
                                Manager.Instance.NotificationLevel = Enums.NotificationLevel.Disabled;
                                Manager.Instance.Profile = Enums.Profile.Low;
                                Manager.Instance.SetCurrentIcon(Enums.Profile.Low);
                                Application.Current.Dispatcher.Invoke(new Action(() => {
                                    var resultDialog = new ResultDialog(Enums.ResultType.PolicyCompleteImported, this, fileToImport[0]);
                                    resultDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                    resultDialog.Owner = this;
                                    resultDialog.ShowDialog();
                                }), null);
                            }
                        };
                        m_Worker.RunWorkerAsync();
                    }
                }
                GrayScaleEffectIsEnabled = false;
            }
            catch (Exception ex) {
                // Exceptions thrown on the UI thread part of the method are logged here; a failure
                // inside the worker only leaves operationSucceded false.
                EventLog.WriteEntry("WFC", string.Format("ImportPolicy failed!\n{0}", ex.Message), EventLogEntryType.Error, 221);
            }
        }

        /// <summary>
        /// Uses the same worker pattern as ImportPolicy to save the current policy. The path stays
        /// empty when the save dialog is cancelled, and then no export runs.
        /// </summary>
        private void ExportPolicy(object sender, RoutedEventArgs e) {
            try {
                string fileToExport = string.Empty;
                GrayScaleEffectIsEnabled = true;
                var saveDialog = new SaveFileDialog {
                    DefaultExt = "wfw",
                    Filter = "Policy files|*.wfw",
                    InitialDirectory = @"C:\",
                    Title = Lang.Items["510"],
                    FileName = String.Format("Policy saved on {0}.{1}.{2}", DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year)
                };
                bool? result = saveDialog.ShowDialog();
                if (result == true && result != null) {
                    fileToExport = saveDialog.FileName;
                }
                if (fileToExport != string.Empty) {
                    bool operationSucceded = false;
                    m_Worker = new BackgroundWorker();
                    m_Worker.DoWork += (s, args) => operationSucceded = Manager.Instance.ProxyClient.ExportPolicy(fileToExport);
                    m_Worker.RunWorkerCompleted += (s, args) => {
                        if (operationSucceded) {
                            Application.Current.Dispatcher.Invoke(new Action(() => {
                                var resultDialog = new ResultDialog(Enums.ResultType.PolicyCompleteExported, this, fileToExport);
                                resultDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                resultDialog.Owner = this;
                                resultDialog.ShowDialog();
                            }), null);
                        }
                    };
                    m_Worker.RunWorkerAsync();
                }
                GrayScaleEffectIsEnabled = false;
            }
            catch (Exception ex) {
                EventLog.WriteEntry("WFC", string.Format("ExportPolicy failed!\n{0}", ex.Message), EventLogEntryType.Error, 222);
            }
        }

        /// <summary>
        /// Runs synchronously: after confirmation, the proxy restores the policy on the UI thread.
        /// On success, the sliders and tray icon are reset to Low with notifications disabled and
        /// the result dialog is shown.
        /// </summary>
        private void RestorePolicy(object sender, RoutedEventArgs e) {
            GrayScaleEffectIsEnabled = true;
            var actionDialog = new ActionDialog(Enums.DialogAction.RestoreOriginal);
            actionDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            actionDialog.Owner = this;
            actionDialog.ShowDialog();
            if (actionDialog.Action) {
                if (Manager.Instance.ProxyClient.RestorePolicy()) {
                    ProfileSlider = 2;
                    NotificationSlider = 1;
                    m_CurrentProfile = Profile.Low;
                    m_CurrentNotificationLevel = NotificationLevel.Disabled;
                    Manager.Instance.SetCurrentIcon(Enums.Profile.Low);
                    var resultDialog = new ResultDialog(Enums.ResultType.PolicyRestored, this);
                    resultDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    resultDialog.Owner = this;
                    resultDialog.ShowDialog();
                    GrayScaleEffectIsEnabled = false;
                    return;
                }
            }
            GrayScaleEffectIsEnabled = false;
        }

        /// <summary>
        /// The button's Tag is converted to an int code and passed to the service, which chooses
        /// what to launch.
        /// </summary>
        private void ExecuteExternalApplication(object sender, RoutedEventArgs e) {
            var button = sender as Button;
            if (!ReferenceEquals(button, null)) {
                Manager.Instance.ProxyClient.ExecuteExternalApplication(Convert.ToInt32(button.Tag));
            }
        }

        private void ExecuteWf(object sender, RoutedEventArgs e) {
            // Opens the Control Panel firewall applet through the shell.
            Process.Start("firewall.cpl");
        }

        private void CreateRecommendedRules(object sender, RoutedEventArgs e) {
            Manager.Instance.ProxyClient.RestoreRecommendedRules();
        }

        /// <summary>
        /// The modal LockDialog may change Manager.Instance.IsAvailable, so the value is copied
        /// back afterwards, and any open rules panel is closed.
        /// </summary>
        private void LockClick(object sender, RoutedEventArgs e) {
            GrayScaleEffectIsEnabled = true;
            var lockDialog = new LockDialog();
            lockDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            lockDialog.Owner = this;
            lockDialog.ShowDialog();
            IsAvailable = Manager.Instance.IsAvailable;
            if (Manager.Instance.ViewManager.RulesPanel != null) {
                Manager.Instance.ViewManager.RulesPanel.Close();
            }
            GrayScaleEffectIsEnabled = false;
        }

        private void ManageRulesClick(object sender, RoutedEventArgs e) {
            // Passing true forces a full garbage collection and waits for it to finish before the
            // rules panel is opened.
            GC.GetTotalMemory(true);
            Application.Current.Dispatcher.Invoke((Action) (() => {
                Manager.Instance.ViewManager.OpenRulesPanel();
            }), null);
        }

        /// <summary>
        /// Does nothing while the program is locked. It reads an XML update feed from the network
        /// and compares its version with this build. If the feed is newer and the user agrees, a
        /// worker downloads the new executable to the desktop and deletes it again if its
        /// Authenticode check fails.
        /// </summary>
        private void CheckForUpdateClick(object sender, RoutedEventArgs e) {
            if (!IsAvailable) {
                return;
            }
            GrayScaleEffectIsEnabled = true;
            bool connected = true;
            string serverVersion = "";
            string url = "";
            System.Version newVersion = null;

            try {
                using (var reader = new System.Xml.XmlTextReader("http://www.vendor.example/update.xml")) {
                    // Any DTD in the feed is skipped rather than processed.
                    reader.DtdProcessing = System.Xml.DtdProcessing.Ignore;
                    reader.MoveToContent();
                    string elementName = "";
                    // Only a document whose root element is "wfc" is read. The most recently
                    // opened element name decides where the next text node goes, so
                    // "<version>2.1</version>" sets serverVersion to "2.1".
                    if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "wfc")) {
                        while (reader.Read()) {
                            if (reader.NodeType == System.Xml.XmlNodeType.Element) {
                                elementName = reader.Name;
                            } else {
                                if ((reader.NodeType == System.Xml.XmlNodeType.Text) && (reader.HasValue)) {
                                    switch (elementName) {
                                        case "version":
                                            serverVersion = reader.Value;
                                            break;
                                        case "url":
                                            url = reader.Value;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // An empty or malformed version string throws here and ends up in the catch, which
                // reports it the same way as a connection failure.
                newVersion = new System.Version(serverVersion);
            }
            catch (Exception) {
                connected = false;
                ShowUpdateDialogResult(Updates.CantConnect);
            }
            if (connected) {
                // System.Version compares part by part, so 4.9 counts as lower than 4.10.
                if (new System.Version(App.ApplicationVersion) < newVersion) {
                    if (ShowUpdateDialogResult(Updates.NewVersion, serverVersion)) {
                        m_Worker = new BackgroundWorker();
                        m_Worker.DoWork += (s, args) => {
                            // The download always targets a fixed file name on the desktop, and
                            // DownloadFile overwrites any existing file of that name.
                            string desktopPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "wfc.exe");
                            using (var wc = new WebClient()) {
                                wc.DownloadFile(new Uri(url), desktopPath);
                            }
                            string signed;
                            // The bool from CheckIfSigned becomes the worker result, and the
                            // downloaded file is deleted when it is false.
                            args.Result = AuthenticodeTools.CheckIfSigned(desktopPath, out signed);
                            if (!(bool)args.Result) {
                                System.IO.File.Delete(desktopPath);
                            }
                        };
                        m_Worker.RunWorkerCompleted += (s, args) => {
                            // Error is checked first because reading Result after DoWork has
                            // thrown would itself throw.
                            if (args.Error != null || !(bool)args.Result) {
                                ShowUpdateDialogResult(Updates.CantConnect);
                            }
                        };
                        m_Worker.RunWorkerAsync();
                    }
                } else {
                    ShowUpdateDialogResult(Updates.NoNewVersion);
                }
            }
            GrayScaleEffectIsEnabled = false;
        }

        /// <summary>
        /// Shows the update dialog with flags derived from result, owned by the application's main
        /// window, and returns the user's choice.
        /// </summary>
        private static bool ShowUpdateDialogResult(Updates result, string parameter = null) {
            var updateDialog = new UpdateDialog(new Update.UpdateConfig { IsNewVersion = result == Updates.NewVersion, Version = parameter, HasError = result == Updates.CantConnect });
            updateDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            updateDialog.Owner = Application.Current.MainWindow;
            updateDialog.ShowDialog();
            return updateDialog.Action;
        }

        /// <summary>
        /// Swaps the About tab for the Activation tab and moves focus to it.
        /// </summary>
        private void ClickHereToActivateClick(object sender, RoutedEventArgs e) {
            TabAbout.Visibility = Visibility.Collapsed;
            TabActivation.Visibility = Visibility.Visible;
            TabActivation.Focus();
        }

        /// <summary>
        /// SelectionChanged bubbles up from controls inside the tabs, so a change in the timeout
        /// combo also arrives here. m_IsComboTimeoutChanged lets that single event pass without
        /// side effects, while real tab changes return all three sections to their basic view.
        /// </summary>
        private void MainTabControlSelectionChanged(object sender, SelectionChangedEventArgs e) {

            if (!m_IsComboTimeoutChanged) {
                BasicNotificationsGrid.Visibility = Visibility.Visible;
                AdvancedNotificationsGrid.Visibility = Visibility.Hidden;
                BasicOptionsGrid.Visibility = Visibility.Visible;
                AdvancedOptionsGrid.Visibility = Visibility.Hidden;
                BasicRulesGrid.Visibility = Visibility.Visible;
                AdvancedRulesGrid.Visibility = Visibility.Hidden;

                IsAdvancedNotificationsEnabled = false;
                IsAdvancedOptionsEnabled = false;
                IsAdvancedRulesEnabled = false;
            }

            if (TabActivation.Visibility == Visibility.Visible) {
                // While the Activation tab is showing, a selected index of 5 keeps it visible. Any
                // other index hides it again and clears the typed code.
                bool shouldCancel = MainTabControl.SelectedIndex == 5;
                if (!shouldCancel) {
                    TabActivation.Visibility = Visibility.Collapsed;
                    TabAbout.Visibility = Visibility.Visible;
                    TextBox1.Clear();
                }
            }
            // Reset after every call, so the combo flag applies only to the one event it was set
            // for.
            m_IsComboTimeoutChanged = false;
        }

        /// <summary>
        /// Sends a hash of the typed code and stops if the service rejects it. On success, it
        /// switches back to About with the activated status text and clears the code box.
        /// </summary>
        private void ActivateClick(object sender, RoutedEventArgs e) {
            if (!Manager.Instance.ProxyClient.SetActivationCode(SecureStringService.HashSecureString(SecureStringService.StringToSecureString(TextBox1.Text)))) {
                return;
            }
            IsActivated = true;
            Manager.Instance.IsActivated = true;
            TabActivation.Visibility = Visibility.Collapsed;
            TabAbout.Visibility = Visibility.Visible;
            ActivationStatus.Foreground = Brushes.Gray;
            ActivationStatus.Text = Lang.Items["961"];
            TextBox1.Clear();
            TabAbout.Focus();
        }

        private void TextBox1TextChanged(object sender, TextChangedEventArgs e) {
            // A code is checked with the service only at exactly 16 characters. Any other length
            // disables the button, and a 16-character code the service rejects leaves the button
            // as it was.
            if (TextBox1.Text.Length == 16) {
                if (Manager.Instance.ProxyClient.CheckActivationCode(SecureStringService.HashSecureString(SecureStringService.StringToSecureString(TextBox1.Text)))) {
                    Button1.IsEnabled = true;
                    return;
                }
            } else {
                Button1.IsEnabled = false;
            }
        }

        private void TextBox1ClearText(object sender, RoutedEventArgs e) {
            TextBox1.Text = string.Empty;
            TextBox1.Focus();
        }

        private void CopyToClipboardClick(object sender, RoutedEventArgs e) {
            // Copies the installation ID currently shown on the button.
            Clipboard.Clear();
            Clipboard.SetText(InstallationIdButton.Content.ToString());
        }

        private void VelriLorClick(object sender, RoutedEventArgs e) {
            // Opens a web page in the default browser through the shell.
            Process.Start("http://vendor.example/");
        }

        private void RegisteredUsersClick(object sender, RoutedEventArgs e) {
            Process.Start("http://vendor.example/login.php");
        }

        private void NonRegisteredUsersClick(object sender, RoutedEventArgs e) {
            Process.Start("http://vendor.example/donate.php");
        }

        /// <summary>
        /// Shared by the mouse-up and key-up handlers, so the service is called once per release
        /// rather than on every step of the value. It returns early when the slider position maps
        /// to the profile already accepted, for example releasing at 3 while m_CurrentProfile is
        /// Medium. On success it updates the local field, Manager.Instance.Profile and the tray
        /// icon; on failure, Initialize moves the slider back.
        /// </summary>
        private void ProfileSliderValueChanged(object sender) {
            var s = sender as Slider;
            if (ReferenceEquals(s, null) || (m_CurrentProfile == ValueToProfile((int)s.Value))) {
                return;
            }
            bool result = false;
            if (Manager.Instance.ProxyClient == null) {
                return;
            }
            // Positions 1 to 4 map to Disabled, Low, Medium and High. Any other value sends
            // nothing and leaves result false, which leads to Initialize.
            switch (ProfileSlider) {
                case 1:
                    result = Manager.Instance.ProxyClient.SetProfile(Enums.Profile.Disabled);
                    break;
                case 2:
                    result = Manager.Instance.ProxyClient.SetProfile(Enums.Profile.Low);
                    break;
                case 3:
                    result = Manager.Instance.ProxyClient.SetProfile(Enums.Profile.Medium);
                    break;
                case 4:
                    result = Manager.Instance.ProxyClient.SetProfile(Enums.Profile.High);
                    break;
            }
            if (result) {
                switch (ProfileSlider) {
                    case 1:
                        m_CurrentProfile = Profile.Disabled;
                        // The assignment inside the call both stores the profile in
                        // Manager.Instance and passes the same value to SetCurrentIcon.
                        Manager.Instance.SetCurrentIcon(Manager.Instance.Profile = Enums.Profile.Disabled);
                        break;
                    case 2:
                        m_CurrentProfile = Profile.Low;
                        Manager.Instance.SetCurrentIcon(Manager.Instance.Profile = Enums.Profile.Low);
                        break;
                    case 3:
                        m_CurrentProfile = Profile.Medium;
                        Manager.Instance.SetCurrentIcon(Manager.Instance.Profile = Enums.Profile.Medium);
                        break;
                    case 4:
                        m_CurrentProfile = Profile.High;
                        Manager.Instance.SetCurrentIcon(Manager.Instance.Profile = Enums.Profile.High);
                        break;
                }
                return;
            }
            Initialize();
        }

        private void ProfileSliderPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ProfileSliderValueChanged(sender);
        }

        private void ProfileSliderPreviewKeyUp(object sender, KeyEventArgs e) {
            ProfileSliderValueChanged(sender);
        }

        /// <summary>
        /// Follows the same flow as the profile slider, except that a null proxy falls through to
        /// Initialize instead of returning, and success changes no icon.
        /// </summary>
        private void NotificationSliderValueChanged(object sender) {
            var s = sender as Slider;
            if (ReferenceEquals(s, null) || (m_CurrentNotificationLevel == ValueToNotificationLevel((int)s.Value))) {
                return;
            }
            bool result = false;
            if (Manager.Instance.ProxyClient != null) {
                switch (NotificationSlider) {
                    case 1:
                        result = Manager.Instance.ProxyClient.SetNotificationLevel(Enums.NotificationLevel.Disabled);
                        break;
                    case 2:
                        result = Manager.Instance.ProxyClient.SetNotificationLevel(Enums.NotificationLevel.Low);
                        break;
                    case 3:
                        result = Manager.Instance.ProxyClient.SetNotificationLevel(Enums.NotificationLevel.Medium);
                        break;
                    case 4:
                        result = Manager.Instance.ProxyClient.SetNotificationLevel(Enums.NotificationLevel.High);
                        break;
                }
            }
            if (result) {
                switch (NotificationSlider) {
                    case 1:
                        m_CurrentNotificationLevel = NotificationLevel.Disabled;
                        Manager.Instance.NotificationLevel = Enums.NotificationLevel.Disabled;
                        break;
                    case 2:
                        m_CurrentNotificationLevel = NotificationLevel.Low;
                        Manager.Instance.NotificationLevel = Enums.NotificationLevel.Low;
                        break;
                    case 3:
                        m_CurrentNotificationLevel = NotificationLevel.Medium;
                        Manager.Instance.NotificationLevel = Enums.NotificationLevel.Medium;
                        break;
                    case 4:
                        m_CurrentNotificationLevel = NotificationLevel.High;
                        Manager.Instance.NotificationLevel = Enums.NotificationLevel.High;
                        break;
                }
                return;
            }
            Initialize();
        }

        /// <summary>
        /// On an install that is not activated, a prompt is shown instead of a level change, and
        /// the mouse event is marked handled.
        /// </summary>
        private void NotificationSliderPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (IsActivated) {
                NotificationSliderValueChanged(sender);
            } else {
                e.Handled = true;
                NotActivatedNotification();
            }
        }

        /// <summary>
        /// Key-release version of the handler above; here Handled is left false when the prompt is
        /// shown.
        /// </summary>
        private void NotificationSliderPreviewKeyUp(object sender, KeyEventArgs e) {
            if (IsActivated) {
                NotificationSliderValueChanged(sender);
            } else {
                e.Handled = false;
                NotActivatedNotification();
            }
            
        }

        /// <summary>
        /// Modal prompt; if the user accepts, the window switches to the Activation tab.
        /// </summary>
        private void NotActivatedNotification() {
            GrayScaleEffectIsEnabled = true;
            var dialog = new ActionDialog(Enums.DialogAction.NotActivated);
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
            if (dialog.Action) {
                TabAbout.Visibility = Visibility.Collapsed;
                TabActivation.Visibility = Visibility.Visible;
                TabActivation.Focus();
            }
            GrayScaleEffectIsEnabled = false;
        }

        /// <summary>
        /// The inverse of the slider mapping in Initialize; out-of-range values such as 0 or 5 fall
        /// back to Disabled.
        /// </summary>
        private static Profile ValueToProfile(int value) {
            switch (value) {
                case 1:
                    return Profile.Disabled;
                case 2:
                    return Profile.Low;
                case 3:
                    return Profile.Medium;
                case 4:
                    return Profile.High;
                default:
                    return Profile.Disabled;
            }
        }

        /// <summary>
        /// The same mapping for notification levels, with the same fallback to Disabled.
        /// </summary>
        private static NotificationLevel ValueToNotificationLevel(int value) {
            switch (value) {
                case 1:
                    return NotificationLevel.Disabled;
                case 2:
                    return NotificationLevel.Low;
                case 3:
                    return NotificationLevel.Medium;
                case 4:
                    return NotificationLevel.High;
                default:
                    return NotificationLevel.Disabled;
            }
        }

        /// <summary>
        /// The preview event fires before the check box toggles, so the clicked box's state is
        /// inverted to predict the combination after the click. If the clicked box is the only one
        /// checked, the click is swallowed so at least one location stays selected. For example,
        /// with Domain on and Private and Public off, clicking Domain does nothing.
        /// </summary>
        private void CheckBoxDomainPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (CheckBoxDomain.IsChecked == true && CheckBoxPrivate.IsChecked == false && CheckBoxPublic.IsChecked == false) {
                e.Handled = true;
                return;
            }
            Manager.Instance.Location = GetCurrentProfileType(!CheckBoxDomain.IsChecked, CheckBoxPrivate.IsChecked, CheckBoxPublic.IsChecked);
        }

        private void CheckBoxPrivatePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (CheckBoxPrivate.IsChecked == true && CheckBoxDomain.IsChecked == false && CheckBoxPublic.IsChecked == false) {
                e.Handled = true;
                return;
            }
            Manager.Instance.Location = GetCurrentProfileType(CheckBoxDomain.IsChecked, !CheckBoxPrivate.IsChecked, CheckBoxPublic.IsChecked);
        }

        private void CheckBoxPublicPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (CheckBoxPublic.IsChecked == true && CheckBoxDomain.IsChecked == false && CheckBoxPrivate.IsChecked == false) {
                e.Handled = true;
                return;
            }
            Manager.Instance.Location = GetCurrentProfileType(CheckBoxDomain.IsChecked, CheckBoxPrivate.IsChecked, !CheckBoxPublic.IsChecked);
        }

        /// <summary>
        /// Maps the three check states to a location. Null matches neither true nor false, so
        /// all-false or any combination containing null falls back to All.
        /// </summary>
        private static Enums.Location GetCurrentProfileType(bool? domainCheckBox, bool? privateCheckBox, bool? publicCheckBox) {
            var result = ProfileType.All;
            if ((domainCheckBox == true) && (privateCheckBox == true) && (publicCheckBox == true)) {
                result = ProfileType.All;
            } else {
                if ((domainCheckBox == true) && (privateCheckBox == false) && (publicCheckBox == false)) {
                    result = ProfileType.Domain;
                } else {
                    if ((domainCheckBox == false) && (privateCheckBox == true) && (publicCheckBox == false)) {
                        result = ProfileType.Private;
                    } else {
                        if ((domainCheckBox == true) && (privateCheckBox == true) && (publicCheckBox == false)) {
                            result = ProfileType.DomainPrivate;
                        } else {
                            if ((domainCheckBox == false) && (privateCheckBox == false) && (publicCheckBox == true)) {
                                result = ProfileType.Public;
                            } else {
                                if ((domainCheckBox == true) && (privateCheckBox == false) && (publicCheckBox == true)) {
                                    result = ProfileType.DomainPublic;
                                } else {
                                    if ((domainCheckBox == false) && (privateCheckBox == true) && (publicCheckBox == true)) {
                                        result = ProfileType.PrivatePublic;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The conversion is by enum name, so every ProfileType member name must also exist in
            // Enums.Location.
            return (Enums.Location)Enum.Parse(typeof(Enums.Location), result.ToString());
        }

        /// <summary>
        /// Toggles the notifications section between its basic and advanced grids and keeps the
        /// flag in step.
        /// </summary>
        private void AdvancedNotificationsClick(object sender, RoutedEventArgs e) {
            if (!IsAdvancedNotificationsEnabled) {
                BasicNotificationsGrid.Visibility = Visibility.Hidden;
                AdvancedNotificationsGrid.Visibility = Visibility.Visible;
                IsAdvancedNotificationsEnabled = true;
            } else {
                BasicNotificationsGrid.Visibility = Visibility.Visible;
                AdvancedNotificationsGrid.Visibility = Visibility.Hidden;
                IsAdvancedNotificationsEnabled = false;
            }
        }

        private void AdvancedOptionsClick(object sender, RoutedEventArgs e) {
            if (!IsAdvancedOptionsEnabled) {
                BasicOptionsGrid.Visibility = Visibility.Hidden;
                AdvancedOptionsGrid.Visibility = Visibility.Visible;
                IsAdvancedOptionsEnabled = true;
            } else {
                BasicOptionsGrid.Visibility = Visibility.Visible;
                AdvancedOptionsGrid.Visibility = Visibility.Hidden;
                IsAdvancedOptionsEnabled = false;
            }
        }

        /// <summary>
        /// Opening the advanced rules grid first syncs the three location boxes from the service's
        /// stored location, converted by name. Closing it only swaps the grids back.
        /// </summary>
        private void AdvancedRulesClick(object sender, RoutedEventArgs e) {
            if (!IsAdvancedRulesEnabled) {
                BasicRulesGrid.Visibility = Visibility.Hidden;
                AdvancedRulesGrid.Visibility = Visibility.Visible;
                IsAdvancedRulesEnabled = true;
                switch ((ProfileType)Enum.Parse(typeof(ProfileType), Manager.Instance.ProxyClient.GetLocation().ToString())) {
                    case ProfileType.All:
                        CheckBoxDomain.IsChecked = true;
                        CheckBoxPrivate.IsChecked = true;
                        CheckBoxPublic.IsChecked = true;
                        break;
                    case ProfileType.Domain:
                        CheckBoxDomain.IsChecked = true;
                        CheckBoxPrivate.IsChecked = false;
                        CheckBoxPublic.IsChecked = false;
                        break;
                    case ProfileType.Private:
                        CheckBoxDomain.IsChecked = false;
                        CheckBoxPrivate.IsChecked = true;
                        CheckBoxPublic.IsChecked = false;
                        break;
                    case ProfileType.DomainPrivate:
                        CheckBoxDomain.IsChecked = true;
                        CheckBoxPrivate.IsChecked = true;
                        CheckBoxPublic.IsChecked = false;
                        break;
                    case ProfileType.Public:
                        CheckBoxDomain.IsChecked = false;
                        CheckBoxPrivate.IsChecked = false;
                        CheckBoxPublic.IsChecked = true;
                        break;
                    case ProfileType.DomainPublic:
                        CheckBoxDomain.IsChecked = true;
                        CheckBoxPrivate.IsChecked = false;
                        CheckBoxPublic.IsChecked = true;
                        break;
                    case ProfileType.PrivatePublic:
                        CheckBoxDomain.IsChecked = false;
                        CheckBoxPrivate.IsChecked = true;
                        CheckBoxPublic.IsChecked = true;
                        break;
                }
            } else {
                BasicRulesGrid.Visibility = Visibility.Visible;
                AdvancedRulesGrid.Visibility = Visibility.Hidden;
                IsAdvancedRulesEnabled = false;
            }
        }
        
        /// <summary>
        /// Tag 0 clears the custom sound in the manager, the service and the text box. Tag 1 asks
        /// for a .wav file and stores it in all three; cancelling that dialog selects the default
        /// radio button instead.
        /// </summary>
        private void RadioSoundClick(object sender, RoutedEventArgs e) {
            var rb = sender as RadioButton;
            if (ReferenceEquals(rb, null)) {
                return;
            }
            switch (Convert.ToInt32(rb.Tag)) {
                case 0:
                    Manager.Instance.NotificationSoundFile = null;
                    Manager.Instance.ProxyClient.SetNotificationSoundFile(string.Empty);
                    TextBoxSoundFile = string.Empty;
                    break;
                case 1:
                    var soundDialog = new OpenFileDialog {
                        DefaultExt = "wav",
                        Multiselect = false,
                        CheckFileExists = true,
                        CheckPathExists = true,
                        Filter = "Wav files (*.wav)|*.wav",
                        Title = Lang.Items["215"]
                    };
                    bool? soundResult = soundDialog.ShowDialog();
                    if (soundResult == true && soundResult != null) {

                        TextBoxSoundFile = soundDialog.FileName;
                        Manager.Instance.NotificationSoundFile = soundDialog.FileName;
                        Manager.Instance.ProxyClient.SetNotificationSoundFile(soundDialog.FileName);
                    } else {
                        // Setting IsChecked in code does not raise Click, so this changes only the
                        // radio button and leaves the stored sound file alone.
                        RadioDefaultSound.IsChecked = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Sets the flag so the bubbled copy of this event in MainTabControlSelectionChanged does
        /// not reset the views. The selected index is sent as the timeout, and a failure reloads
        /// everything.
        /// </summary>
        private void ComboBoxTimeoutSelectionChanged(object sender, SelectionChangedEventArgs e) {
            m_IsComboTimeoutChanged = true;
            if (Manager.Instance.ProxyClient.SetNotificationTimeout(ComboBoxTimeout.SelectedIndex)) {
                Manager.Instance.Timeout = ComboBoxTimeout.SelectedIndex;
                return;
            }
            Initialize();
        }

        /// <summary>
        /// Captures a hotkey as text. Handled stops the key from reaching the text box. Alt
        /// combinations report Key.System, so the real key is read from SystemKey, and Win, Tab and
        /// Enter are ignored. Modifiers are written in the order Ctrl, Shift, Alt, followed by the
        /// key if it is a letter, F1 to F12 or an arrow. For example, Ctrl+Shift+K gives
        /// "Ctrl+Shift+K", while Ctrl with a digit gives "Ctrl+".
        /// </summary>
        private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e) {
            e.Handled = true;
            Key keyPressed = e.Key == Key.System ? e.SystemKey : e.Key;
            if (keyPressed == Key.LWin || keyPressed == Key.RWin || keyPressed == Key.Tab || keyPressed == Key.Return) {
                return;
            }
            var shortcut = new System.Text.StringBuilder();
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
                shortcut.Append("Ctrl+");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) {
                shortcut.Append("Shift+");
            }
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) {
                shortcut.Append("Alt+");
            }
            if (
                    (keyPressed >= Key.A && keyPressed <= Key.Z) ||                      // letters
                    (keyPressed >= Key.F1 && keyPressed <= Key.F12) ||                   // function keys
                    keyPressed == Key.Left || keyPressed == Key.Right ||                 // arrow keys
                    keyPressed == Key.Up || keyPressed == Key.Down)
                shortcut.Append(keyPressed);
            // Tag 1 edits the first hotkey text, and any other tag edits the second.
            if (Convert.ToInt32(((TextBox)sender).Tag) == 1)
                CpHotKeyText = shortcut.ToString();
            else {
                MrHotKeyText = shortcut.ToString();
            }
        }

        /// <summary>
        /// On key release, a string that is empty, has no "+" or ends with "+" becomes "None". A
        /// kept hotkey therefore always has at least one modifier followed by a key: "K" or "Ctrl+"
        /// becomes "None", while "Alt+F5" stays as it is.
        /// </summary>
        private void TextBoxPreviewKeyUp(object sender, KeyEventArgs e) {
            if (Convert.ToInt32(((TextBox)sender).Tag) == 1) {
                if (string.IsNullOrEmpty(CpHotKeyText)) {
                    CpHotKeyText = "None";
                } else {
                    if (!CpHotKeyText.Contains("+")) {
                        CpHotKeyText = "None";
                    } else {
                        if (CpHotKeyText[CpHotKeyText.Length - 1] == '+') {
                            CpHotKeyText = "None";
                        }
                    }
                }
            } else {
                if (string.IsNullOrEmpty(MrHotKeyText)) {
                    MrHotKeyText = "None";
                } else {
                    if (!MrHotKeyText.Contains("+")) {
                        MrHotKeyText = "None";
                    } else {
                        if (MrHotKeyText[MrHotKeyText.Length - 1] == '+') {
                            MrHotKeyText = "None";
                        }
                    }
                }
            }


        }
    }
}
