/*
 * Code-behind for the firewall tool's main panel window. The constructor sets a MainPanelViewModel
 * as DataContext, copies availability and activation flags from the Manager singleton, and docks
 * the window in the bottom-right corner. Most click handlers pass the work to Manager,
 * RuleServices or ViewManager. The hotkey text boxes build strings such as "Ctrl+Shift+K" into the
 * options tab's view model, and OnClosing saves them to the registry and registers them again.
 * CheckForUpdates reads an XML feed on the UI thread, compares versions, and downloads the
 * installer on a background worker, deleting it if it is unsigned.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Model;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Update;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.ViewModels.MainPanel;

namespace WindowsFirewallControl.Views
{
    /// <summary>
    /// Main Panel Window
    /// </summary>
    public partial class MainPanel : WindowBase, IMainPanelView
    {
        #region Variables

        private bool m_IsAvailable;
        private bool m_IsActivated;

        /// <summary>
        /// When this is null, the ProfileImage getter returns a default icon path.
        /// </summary>
        private string m_ProfileImage;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="MainPanel"/> class.
        /// </summary>
        public MainPanel()
        {
            // This must come before UpdateProfileImage, because ListItems casts ViewModel (the
            // DataContext) to MainPanelViewModel.
            ViewModel = new MainPanelViewModel();

            InitializeComponent();

            UpdateProfileImage();

            IsAvailable = Manager.Instance.IsAvailable;
            IsActivated = Manager.Instance.IsActivated;

            // Places the window 6 px in from the work area's right and bottom edges; e.g. right
            // 1920 and Width 400 gives Left 1514. OnSourceInitialized can then replace this with a
            // saved placement.
            Left = SystemParameters.WorkArea.Right - Width - 6;
            Top = SystemParameters.WorkArea.Bottom - Height - 6;
        }

        #region Properties

        public BaseViewModel ViewModel
        {
            get { return (BaseViewModel)DataContext; }
            set { DataContext = value; }
        }

        internal List<Model.TabItem> ListItems
        {
            // Other members rely on fixed positions in this list: 0 is the profiles tab, 2 is the
            // options tab and 6 is used by ClickToActivate.
            get { return ((MainPanelViewModel)ViewModel).TabItems; }
        }

        internal Model.TabItem SelectedItem
        {
            // Returns the first item flagged IsSelected in list order, or null if none is.
            get { return ListItems.FirstOrDefault(x => x.IsSelected); }
            set
            {
                // If the item is already selected this returns early. Otherwise the value must not
                // be null, since its IsSelected is set directly.
                if (ReferenceEquals(SelectedItem, value)) return;
                value.IsSelected = true;
                ResetScrollViewer();
                OnPropertyChanged("SelectedItem");
            }
        }

        public bool IsAvailable
        {
            get { return m_IsAvailable; }
            set
            {
                m_IsAvailable = value;
                OnPropertyChanged("IsAvailable");
            }
        }

        public bool IsActivated
        {
            get { return m_IsActivated; }
            set
            {
                m_IsActivated = value;
                OnPropertyChanged("IsActivated");
            }
        }

        public string ProfileImage
        {
            get { return m_ProfileImage ?? "/Images/94.ico"; }
            set
            {
                m_ProfileImage = value;
                OnPropertyChanged("ProfileImage");
            }
        }

        public string ManageRulesText
        {
            // Localized caption looked up by key in Lang.Items.
            get { return Lang.Items["720"]; }
        }

        #endregion

        #region Event Handlers

        public void ResetScrollViewer()
        {
            ScrollView.ScrollToTop();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Runs once the window handle exists and applies the saved placement, if any.
            WindowPlacement.RestorePosition(this, Enums.RegValue.PlacementMainPanel);

            Color = Manager.Instance.Color;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The reference is cleared first so that ShowUpdateDialogResult returns false for an
            // update check that finishes after closing.
            Manager.Instance.ViewManager.MainPanel = null;

            WindowPlacement.SavePosition(this, Enums.RegValue.PlacementMainPanel);
            RegistryServices.SetValue(Enums.RegValue.UserColor, Color.ToString());

            // If tab 2 is not the options view model, the cast yields null and the hotkey texts
            // are not saved.
            var tabOptions = ListItems[2].Tab as TabOptionsViewModel;
            if (tabOptions != null)
            {
                RegistryServices.SetValue(Enums.RegValue.HotKeyMainPanel, tabOptions.MpHotKeyText);
                RegistryServices.SetValue(Enums.RegValue.HotKeyRulesPanel, tabOptions.RpHotKeyText);
            }

            // Hotkeys are registered again from the registry values written just above, so the
            // newly chosen keys take effect; the order of save then read matters.
            Manager.Instance.HotKeysService.UnregisterAll();
            Manager.Instance.HotKeysService.Register(RegistryServices.GetValue(Enums.RegValue.HotKeyMainPanel));
            Manager.Instance.HotKeysService.Register(RegistryServices.GetValue(Enums.RegValue.HotKeyRulesPanel));

            base.OnClosing(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
            base.OnKeyDown(e);
        }

        public void BrowseTo(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (ReferenceEquals(b, null)) return;

            // A Tag of "Allow" creates an allow rule; any other Tag creates a block rule.
            RuleServices.BrowseAndCreateRule(this, b.Tag.ToString() == "Allow" ? RuleAction.Allow : RuleAction.Block);
        }

        public void ClickTo(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (ReferenceEquals(b, null)) return;

            RuleServices.ClickAndCreateRule(this, b.Tag.ToString() == "Allow" ? RuleAction.Allow : RuleAction.Block);
        }

        private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking the event handled keeps typed characters out of the box, so it shows only
            // the composed hotkey text.
            e.Handled = true;

            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Handled is already set, so these keys are swallowed and the text stays unchanged.
            if (key == Key.LWin || key == Key.RWin || key == Key.Tab || key == Key.Return) return;

            var keyStr = new StringBuilder();
            // Prefixes are added in the fixed order Ctrl, Shift, Alt; e.g. Alt+Ctrl+F5 becomes
            // "Ctrl+Alt+F5".
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) keyStr.Append("Ctrl+");
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) keyStr.Append("Shift+");
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) keyStr.Append("Alt+");

            // Only letters, F1–F12 and the arrow keys are appended. Any other key leaves just the
            // modifier prefixes, e.g. "Ctrl+", which key-up then turns into "None".
            if ((key >= Key.A && key <= Key.Z) ||
                (key >= Key.F1 && key <= Key.F12) ||
                key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down)
            {
                keyStr.Append(key);
            }

            // Hotkey text is only written while the options tab is the selected item.
            var tabOptions = SelectedItem.Tab as TabOptionsViewModel;
            if (tabOptions == null) return;

            // Tag 1 marks the main panel hotkey box; any other Tag writes the rules panel hotkey.
            if (Convert.ToInt32(((TextBox)sender).Tag) == 1)
            {
                tabOptions.MpHotKeyText = keyStr.ToString();
            }
            else
            {
                tabOptions.RpHotKeyText = keyStr.ToString();
            }
        }

        /// <summary>
        /// On key release, text that is empty, has no '+' or ends with '+' becomes "None"; e.g. "A"
        /// and "Shift+" become "None", while "Ctrl+A" is kept.
        /// </summary>
        private void TextBoxPreviewKeyUp(object sender, KeyEventArgs e)
        {
            var tabOptions = SelectedItem.Tab as TabOptionsViewModel;
            if (tabOptions == null) return;

            if (Convert.ToInt32(((TextBox)sender).Tag) == 1)
            {
                if (string.IsNullOrEmpty(tabOptions.MpHotKeyText))
                {
                    tabOptions.MpHotKeyText = "None";
                }
                else if (!tabOptions.MpHotKeyText.Contains("+"))
                {
                    tabOptions.MpHotKeyText = "None";
                }
                else if (tabOptions.MpHotKeyText[tabOptions.MpHotKeyText.Length - 1] == '+')
                {
                    tabOptions.MpHotKeyText = "None";
                }
            }
            else
            {
                if (string.IsNullOrEmpty(tabOptions.RpHotKeyText))
                {
                    tabOptions.RpHotKeyText = "None";
                }
                else if (!tabOptions.RpHotKeyText.Contains("+"))
                {
                    tabOptions.RpHotKeyText = "None";
                }
                else if (tabOptions.RpHotKeyText[tabOptions.RpHotKeyText.Length - 1] == '+')
                {
                    tabOptions.RpHotKeyText = "None";
                }
            }
        }

        private void LockClick(object sender, RoutedEventArgs e)
        {
            Manager.Instance.ViewManager.OpenLockDialog();
            // The lock status is refreshed after the lock dialog call returns.
            Manager.Instance.LockStatusUpdate();
        }

        private void OpenManageRulesClick(object sender, RoutedEventArgs e)
        {
            // Forces a full garbage collection before the rules panel opens; the returned byte
            // count is discarded.
            GC.GetTotalMemory(true);
            // Dispatcher.Invoke runs the open call synchronously on the UI thread.
            Application.Current.Dispatcher.Invoke(new System.Action(() => Manager.Instance.ViewManager.OpenRulesPanel()));
        }

        private void VisitWebsiteClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (!ReferenceEquals(button, null))
            {
                // Tag "0" and "1" select which vendor page to open; any other Tag does nothing.
                switch (button.Tag.ToString())
                {
                    case "0":
                        Process.Start("http://vendor.example/");
                        break;
                    case "1":
                        Process.Start("http://vendor.example/donate.php");
                        break;
                }
            }
        }

        private void ImportPolicy(object sender, RoutedEventArgs e)
        {
            // These policy handlers pass this window to Manager as the owner for its dialogs.
            Manager.Instance.ImportPolicy(this);
        }

        private void ExportPolicy(object sender, RoutedEventArgs e)
        {
            Manager.Instance.ExportPolicy(this);
        }

        private void RestorePolicy(object sender, RoutedEventArgs e)
        {
            Manager.Instance.RestorePolicy(this);
        }

        private void RestoreRecommendedRules(object sender, RoutedEventArgs e)
        {
            Manager.Instance.RestoreRecommendedRules(this);
        }

        internal void UpdateProfileImage()
        {
            // Maps each profile to its icon; a value outside these four leaves the current icon in
            // place.
            switch (Manager.Instance.Profile)
            {
                case Enums.Profile.High:
                    ProfileImage = "/Icons/10.ico";
                    break;
                case Enums.Profile.Medium:
                    ProfileImage = "/Icons/20.ico";
                    break;
                case Enums.Profile.Low:
                    ProfileImage = "/Icons/30.ico";
                    break;
                case Enums.Profile.Disabled:
                    ProfileImage = "/Icons/40.ico";
                    break;
            }
            // Assumes item 0 is the profiles tab and tells it to reload the current profile.
            if (ListItems.Any())
            {
                ((TabProfilesViewModel)ListItems[0].Tab).GetProfile();
            }
        }

        #endregion

        #region Check For Updates  
        private void CheckForUpdates(object sender, RoutedEventArgs e)
        {
            // When the firewall is not available, nothing is checked and no dialog is shown.
            if (!IsAvailable) return;

            var newVersion = string.Empty;
            var url = string.Empty;
            var error = string.Empty;
            // A configured UpdateAddress replaces the default feed address.
            var address = ConfigurationManager.AppSettings["UpdateAddress"];
            try
            {
                var proxyData = Manager.Instance.ProxyData;
                // Setting WebRequest.DefaultWebProxy is process-wide, so later requests that use
                // the default proxy also use it.
                if (proxyData.IsProxyEnabled)
                    WebRequest.DefaultWebProxy = new WebProxy(proxyData.Address) { Credentials = new NetworkCredential(proxyData.Username, proxyData.Password) };
                using (new WaitCursor())
                using (var reader = new System.Xml.XmlTextReader(string.IsNullOrWhiteSpace(address) ? "http://www.vendor.example/update.xml" : address))
                {
                    // With a null resolver, external DTDs and entities are not fetched.
                    reader.XmlResolver = null;
                    reader.MoveToContent();

                    var elementName = "";
                    // The root element must be "wfc". Otherwise newVersion stays empty, TryParse
                    // fails, and the "no new version" result is shown.
                    if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "wfc"))
                    {
                        // Remembers the last element name and assigns each text node to version or
                        // url by that name; a later match overwrites an earlier one.
                        while (reader.Read())
                        {
                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                elementName = reader.Name;
                            }
                            else
                            {
                                if ((reader.NodeType != System.Xml.XmlNodeType.Text) || !reader.HasValue) continue;
                                switch (elementName)
                                {
                                    case "version":
                                        newVersion = reader.Value;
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
            catch (Exception ex)
            {
                // Any failure, from the proxy setup or the reading, is kept only as its message.
                error = ex.Message;
            }

            if (!string.IsNullOrEmpty(error))
            {
                // A 407 (proxy authentication required) opens the proxy configuration instead; the next check uses it.
                if (error.Contains("407")) Manager.Instance.ViewManager.OpenProxyConfigurationDialog(Manager.Instance.ProxyData);
                else ShowUpdateDialogResult(new UpdateConfig { HasError = true, Exception = error });
                return;
            }

            // e.g. ApplicationVersion "1.2.0" and feed "1.3" give 1.2.0 < 1.3, so an update is
            // offered. An equal or older version goes to the else branch.
            if (System.Version.TryParse(newVersion, out var publishedVersion) && new System.Version(App.ApplicationVersion) < publishedVersion)
            {
                // The download only starts if the dialog returns true.
                if (ShowUpdateDialogResult(new UpdateConfig { IsNewVersion = true, Version = newVersion, Url = url }))
                {
                    // The download and signature check run off the UI thread, so the window stays
                    // responsive.
                    var worker = new System.ComponentModel.BackgroundWorker();
                    worker.DoWork += (s, args) =>
                    {
                        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        // The installer is saved to the desktop under the last segment of the url.
                        var fullName = Path.Combine(desktop, Path.GetFileName(url) ?? string.Empty);

                        using (var myWebClient = new WebClient())
                        {
                            myWebClient.DownloadFile(new Uri(url), fullName);
                        }

                        // A download that Windows cannot verify as signed is not kept.
                        if (!AuthenticodeTools.CheckIfSigned(fullName, out var signed))
                        {
                            File.Delete(fullName);
                            // The thrown exception becomes args.Error, and its message combines
                            // localized text with the value from the signature check.
                            throw new InvalidDataException(string.Format("{0}: {1}", TranslationService.GetValue("803"), signed));
                        }
                    };
                    worker.RunWorkerCompleted += (s, args) =>
                    {
                        // Only failures are reported here; a successful download shows nothing
                        // further.
                        if (args.Error != null) ShowUpdateDialogResult(new UpdateConfig { HasError = true, Exception = args.Error.Message });
                    };
                    worker.RunWorkerAsync();
                }
            }
            else
            {
                ShowUpdateDialogResult(new UpdateConfig());
            }
        }

        private static bool ShowUpdateDialogResult(UpdateConfig updateConfig)
        {
            // Returns false when the panel has closed, which also stops a download from starting.
            if (Manager.Instance.ViewManager.MainPanel == null) return false;

            return Manager.Instance.ViewManager.OpenUpdateDialogResult(updateConfig);
        }
        #endregion  

        private void ClickToActivate(object sender, RoutedEventArgs e)
        {
            // If the notifications tab is selected, selection moves to item 6 before the
            // activation dialog opens.
            if (SelectedItem.Tab is TabNotificationsViewModel)
            {
                SelectedItem = ListItems[6];
            }
            var activationDialog = new ActivationDialog
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = this
                };
            // Opens modally, centred on this window.
            activationDialog.ShowDialog();
        }

        private void ExecuteExternalApplication(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
                Manager.Instance.ProxyClient.ExecuteExternalApplication(Convert.ToInt32(button.Tag));
        }
    }
}
