using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Media;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Update;

namespace WindowsFirewallControl
{
    /// <summary>
    /// The program's hub: the window manager, the service client, the tray icon and the settings
    /// state. The state is read from the service once connected, and every change is saved
    /// through the service.
    /// </summary>
    internal class Manager
    {
        private static Manager m_Instance;
        private Profile m_Profile = Profile.NotSet;
        private NotificationLevel m_NotificationLevel;
        private Log m_Log;
        private RuleDirection m_Direction;
        private Location m_Location;
        // Kept as text, so the class loads where WPF does not (the tests run under Mono).
        private string m_Color = "#FF3C78B4";

        internal static Manager Instance => m_Instance ?? (m_Instance = new Manager());

        internal ViewManager ViewManager { get; } = new ViewManager();

        internal ProxyClient ProxyClient { get; set; } = new ProxyClient();

        internal System.Windows.Forms.NotifyIcon NotifyIcon { get; set; }

        /// <summary>
        /// The update check's proxy, kept for the program's run.
        /// </summary>
        internal ProxyData ProxyData { get; } = new ProxyData();

        internal HotKeysService HotKeysService { get; set; }

        /// <summary>
        /// False while the program is locked.
        /// </summary>
        internal bool IsAvailable { get; set; } = true;

        internal bool IsActivated { get; set; }

        /// <summary>
        /// The answer of the last properties dialog: true when it saved.
        /// </summary>
        internal bool Response { get; set; }

        internal Profile Profile
        {
            get => m_Profile;
            set { if (ProxyClient.SetProfile(value)) m_Profile = value; }
        }

        internal NotificationLevel NotificationLevel
        {
            get => m_NotificationLevel;
            set { if (ProxyClient.SetNotificationLevel(value)) m_NotificationLevel = value; }
        }

        internal Log Log
        {
            get => m_Log;
            set { if (ProxyClient.SetLog(value)) m_Log = value; }
        }

        internal RuleDirection Direction
        {
            get => m_Direction;
            set { if (ProxyClient.SetDirection(value)) m_Direction = value; }
        }

        internal Location Location
        {
            get => m_Location;
            set { if (ProxyClient.SetLocation(value)) m_Location = value; }
        }

        internal SolidColorBrush Color
        {
            get => (SolidColorBrush)new BrushConverter().ConvertFromString(m_Color);
            set
            {
                m_Color = value.ToString();
                RegistryServices.SetValue(RegValue.UserColor, m_Color);
            }
        }

        internal string BackgroundColor => m_Color;

        internal string ForegroundColor => "#FFFFFFFF";

        /// <summary>
        /// The filter of the dialogs that pick a program.
        /// </summary>
        internal string FileExtensions => "Programs (*.exe)|*.exe|All files (*.*)|*.*";

        internal const string PolicyFilter = "Policy (*.xml)|*.xml";

        /// <summary>
        /// Reads the state the service keeps. False when the service cannot be reached.
        /// </summary>
        internal bool Initialize()
        {
            if (!ProxyClient.Connect()) return false;
            m_Profile = ProxyClient.GetProfile();
            m_NotificationLevel = ProxyClient.GetNotificationLevel();
            m_Log = ProxyClient.GetLog();
            m_Direction = ProxyClient.GetDirection();
            m_Location = ProxyClient.GetLocation();
            IsActivated = ProxyClient.GetActivationStatus();
            IsAvailable = ProxyClient.GetLockMode();
            m_Color = RegistryServices.GetValue(RegValue.UserColor) ?? m_Color;
            NotificationOnTop = ProxyClient.GetNotificationTopMost();
            IsRestoreActive = ProxyClient.GetRestoreActive();
            RestoreTimeout = ProxyClient.GetRestoreTimeout();
            RestoreProfile = ProxyClient.GetRestoreProfile();
            UrlCheckIp = UrlServices.GetIndex(RegistryServices.GetValue(RegValue.UrlCheckIp));
            UrlCheckWhoIs = UrlServices.GetIndex(RegistryServices.GetValue(RegValue.UrlCheckWhoIs));
            InitializeNotifications();
            ProxyClient.CallbackRefresh += OnCallbackRefresh;
            return true;
        }

        /// <summary>
        /// Shows the tray icon of the profile: /Icons/10.ico for High up to 40.ico for Disabled;
        /// an open main panel updates its profile image and dashboard.
        /// </summary>
        internal void SetCurrentIcon(Profile profile)
        {
            if (NotifyIcon == null || profile == Profile.NotSet) return;
            var uri = new Uri($"pack://application:,,,/Icons/{((int)profile + 1) * 10}.ico");
            using (var stream = Application.GetResourceStream(uri).Stream)
                NotifyIcon.Icon = new System.Drawing.Icon(stream);
            NotifyIcon.Text = App.ApplicationName;

            var mainPanel = ViewManager.MainPanel;
            if (mainPanel == null) return;
            mainPanel.UpdateProfileImage();
            (mainPanel.ListItems[7].Tab as ViewModels.MainPanel.TabDashboardViewModel)?.UpdateStatus();
        }

        /// <summary>
        /// The service's timed restore changed the profile (2): shows the one it has now.
        /// </summary>
        private void OnCallbackRefresh(int input)
        {
            if (input != 2) return;
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                m_Profile = ProxyClient.GetProfile();
                SetCurrentIcon(m_Profile);
            }));
        }

        /// <summary>
        /// Opens the help file beside the program at the page given, when the file is there.
        /// </summary>
        internal void OpenHelpFile(int? page)
        {
            var file = Path.Combine(Path.GetDirectoryName(App.ApplicationLocation) ?? string.Empty, "wfc.chm");
            if (File.Exists(file))
                Process.Start("hh.exe", page == null ? file : $"{file}::/{page}.htm");
        }

        internal void OpenFileLocation(string file)
        {
            if (File.Exists(file))
                Process.Start("explorer.exe", $"/select,\"{file}\"");
        }

        /// <summary>
        /// Looks the file's SHA-256 up at the checking site the user chose.
        /// </summary>
        internal void CheckFile(string file)
        {
            if (!File.Exists(file)) return;
            string hash;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(file))
                hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            OpenUrl(UrlServices.GetUrlCheckFile(RegistryServices.GetValue(RegValue.UrlCheckFile)), hash);
        }

        internal void WhoIs(string address)
        {
            OpenUrl(UrlServices.GetUrlCheckWhoIs(UrlCheckWhoIs), address);
        }

        internal void CheckIp(string address)
        {
            OpenUrl(UrlServices.GetUrlCheckIp(UrlCheckIp), address);
        }

        private static void OpenUrl(string url, string value)
        {
            if (string.IsNullOrEmpty(value)) return;
            Process.Start(string.Format(url, value));
        }

        /// <summary>
        /// Asks to import the chosen file as the complete or partial policy it is, then imports it.
        /// </summary>
        internal void ImportPolicy(Window owner)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = PolicyFilter };
            if (dialog.ShowDialog(owner) != true) return;
            var isPartial = ProxyClient.IsPartialPolicy(dialog.FileName);
            if (!Confirm(isPartial ? DialogAction.ImportPartial : DialogAction.ImportComplete, owner)) return;
            var result = !ProxyClient.ImportPolicy(dialog.FileName) ? ResultType.PolicyImportFailed
                : isPartial ? ResultType.PolicyPartialImported : ResultType.PolicyCompleteImported;
            new Views.ResultDialog(result, owner, dialog.FileName).ShowDialog();
        }

        internal void ExportPolicy(Window owner)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = PolicyFilter };
            if (dialog.ShowDialog(owner) != true) return;
            var result = ProxyClient.ExportPolicy(dialog.FileName) ? ResultType.PolicyCompleteExported : ResultType.PolicyExportFailed;
            new Views.ResultDialog(result, owner, dialog.FileName).ShowDialog();
        }

        internal void RestorePolicy(Window owner)
        {
            if (!Confirm(DialogAction.RestoreOriginal, owner)) return;
            var result = ProxyClient.RestorePolicy() ? ResultType.PolicyRestored : ResultType.PolicyError;
            new Views.ResultDialog(result, owner).ShowDialog();
        }

        internal void RestoreRecommendedRules(Window owner)
        {
            if (!Confirm(DialogAction.RestoreRecommended, owner)) return;
            var result = ProxyClient.RestoreRecommendedRules() ? ResultType.RecommendedRules : ResultType.PolicyError;
            new Views.ResultDialog(result, owner).ShowDialog();
        }

        /// <summary>
        /// True when the user chose Yes in the action's dialog.
        /// </summary>
        private static bool Confirm(DialogAction action, Window owner)
        {
            var window = new Views.ActionDialog(action) { WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = owner };
            window.ShowDialog();
            return window.Action;
        }

        /// <summary>
        /// Carries the lock state to what is open: the main panel and its tabs follow it, and the
        /// properties view, the rules panel and the connections panel close when it is locked.
        /// </summary>
        internal void LockStatusUpdate()
        {
            var mainPanel = ViewManager.MainPanel;
            if (mainPanel != null)
            {
                mainPanel.IsAvailable = IsAvailable;
                foreach (BaseViewModel bvm in mainPanel.ListItems.Select(x => x.Tab).Cast<BaseViewModel>())
                    bvm.IsAvailable = IsAvailable;
            }

            if (IsAvailable) return;
            ViewManager.PropertiesView?.Close();
            ViewManager.RulesPanel?.Close();
            ViewManager.ConnectionsPanel?.Close();
        }

        /// <summary>
        /// Opens the panel whose saved hot key was pressed.
        /// </summary>
        internal void OnHotKeyPressed(object sender, string hotKeyString)
        {
            if (hotKeyString == RegistryServices.GetValue(RegValue.HotKeyMainPanel))
                ViewManager.OpenMainPanel();
            else if (hotKeyString == RegistryServices.GetValue(RegValue.HotKeyRulesPanel))
                ViewManager.OpenRulesPanel();
        }

        #region Notifications

        private int m_Timeout;

        /// <summary>
        /// The protocols the notification's customize list offers, by index: any, TCP, UDP, ICMPv4.
        /// </summary>
        internal Dictionary<int, int> Protocols { get; } = new Dictionary<int, int> { { 0, 256 }, { 1, 6 }, { 2, 17 }, { 3, 1 } };

        /// <summary>
        /// Seconds before a notification closes by itself; 0 keeps it open.
        /// </summary>
        internal int Timeout
        {
            get => m_Timeout;
            set { if (ProxyClient.SetNotificationTimeout(value)) m_Timeout = value; }
        }

        // The windows that set the sound save it through the service themselves.
        internal bool IsNotificationSound { get; set; }

        /// <summary>
        /// The sound file the user chose; empty for the program's own sound.
        /// </summary>
        internal string NotificationSoundFile { get; set; }

        internal bool IsNotificationOpen { get; set; }

        /// <summary>
        /// Raised to stop the countdown of the open NotificationDialogs (the oldest window).
        /// </summary>
        internal static event Action DisableNotificationTimer;

        internal void DisableTimer() => DisableNotificationTimer?.Invoke();

        // Settings of the main panel's tabs, read at the start; the tabs save them themselves.
        internal bool NotificationOnTop { get; set; }

        internal bool IsRestoreActive { get; set; }

        internal int RestoreTimeout { get; set; }

        internal Profile RestoreProfile { get; set; }

        internal int UrlCheckIp { get; set; }

        internal int UrlCheckWhoIs { get; set; }

        internal void PlayNotificationSound()
        {
            try
            {
                using (var player = new SoundPlayer())
                {
                    if (string.IsNullOrEmpty(NotificationSoundFile))
                    {
                        //set a default sound
                        var si = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Sounds/notify.wav"));

                        if (si != null)
                        {
                            player.Stream = si.Stream;
                        }
                    }
                    else
                    {
                        //set custom sound
                        player.SoundLocation = NotificationSoundFile;
                    }

                    // Play is asynchronous, so the stream or file may still be read after the
                    // player is disposed.
                    player.Play();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged as a warning, so a missing or bad sound file never
                // blocks the notification.
                EventLog.WriteEntry("WFC", string.Format("Could not play custom notification sound.\n{0}", ex), EventLogEntryType.Warning, 170);
            }
        }

        private void InitializeNotifications()
        {
            m_Timeout = ProxyClient.GetNotificationTimeout();
            IsNotificationSound = ProxyClient.GetNotificationSound();
            NotificationSoundFile = ProxyClient.GetNotificationSoundFile();
            ProxyClient.CallbackNotification += OnCallbackNotification;
        }

        /// <summary>
        /// Comes off the UI thread; none is shown while notifications are disabled.
        /// </summary>
        private void OnCallbackNotification(Data.RuleData ruleData)
        {
            if (NotificationLevel != NotificationLevel.Disabled)
                ShowNotification(ruleData);
        }

        /// <summary>
        /// On the UI thread, opens the notification window or queues the notice in the one open.
        /// </summary>
        private void ShowNotification(Data.RuleData ruleData)
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var notificationData = new Data.NotificationData(ruleData);
                if (IsNotificationOpen)
                {
                    Application.Current.Windows.OfType<Views.Notification>().First().Waiting.Add(notificationData);
                    return;
                }

                IsNotificationOpen = true;
                new Views.Notification(notificationData).Show();
            }));
        }

        #endregion
    }
}
