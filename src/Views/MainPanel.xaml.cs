using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using WindowsFirewallControl.Model;
using WindowsFirewallControl.Proxy;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Views
{
    /// <summary>
    /// Control Panel Window
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        #region Variables

        internal delegate void Callback();
        internal static event Callback CallbackToCloseClickDialog;

        private readonly List<ListItem> m_ListItems = new List<ListItem>();
        private ListItem m_SelectedItem;

        private string m_TempDirection = string.Empty;
        private Timer m_Timer;

        private bool m_IsAvailable;
        private bool m_IsActivated;

        private string m_ProfileImage;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ControlPanel"/> class.
        /// </summary>
        public ControlPanel()
        {
            InitializeComponent();

            UpdateProfileImage();

            m_ListItems.Add(new ListItem { Name = Lang.Items["100"], ImageId = 10, IsSelected = true });
            m_ListItems.Add(new ListItem { Name = Lang.Items["200"], ImageId = 11 });
            m_ListItems.Add(new ListItem { Name = Lang.Items["300"], ImageId = 12 });
            m_ListItems.Add(new ListItem { Name = Lang.Items["400"], ImageId = 13 });
            m_ListItems.Add(new ListItem { Name = Lang.Items["500"], ImageId = 14 });
            m_ListItems.Add(new ListItem { Name = Lang.Items["600"], ImageId = 15 });

            IsAvailable = Manager.Instance.IsAvailable;
            IsActivated = Manager.Instance.IsActivated;

            Left = SystemParameters.WorkArea.Width - Width - 6;
            Top = SystemParameters.WorkArea.Height - Height - 6;
        }

        #region Properties

        public List<ListItem> ListItems
        {
            get { return m_ListItems; }
        }

        public ListItem SelectedItem
        {
            get { return m_SelectedItem; }
            set
            {
                if (ReferenceEquals(m_SelectedItem, value)) return;
                m_SelectedItem = value;
                ScrollView.ScrollToTop();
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
            get { return Lang.Items["720"]; }
        }

        #endregion

        #region Event Handlers

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            WindowPlacement.RestorePosition(this, RegValue.PlacementMainPanel);

            Color = Manager.Instance.Color;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            UserDialog.CallbackCanceled -= ClickCanceled;

            Manager.Instance.IsControlPanelOpen = false;
            Manager.Instance.ControlPanel = null;

            WindowPlacement.SavePosition(this, RegValue.PlacementMainPanel);
            RegistrySettingsProvider.SetValue(RegValue.UserColor, Color.ToString());

            var tabOptions = ListItems[2].Data as TabOptions;
            if (tabOptions != null)
            {
                RegistrySettingsProvider.SetValue(RegValue.HotKeyMainPanel, tabOptions.MpHotKeyText);
                RegistrySettingsProvider.SetValue(RegValue.HotKeyRulesPanel, tabOptions.RpHotKeyText);
            }

            Manager.Instance.RegisterHotkeys();

            base.OnClosing(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
            base.OnKeyDown(e);
        }

        public void BrowseTo(object sender, RoutedEventArgs e)
        {
            Topmost = true;
            var b = sender as Button;
            if (ReferenceEquals(b, null)) return;

            var fileNames = BrowseExtension("exe", Manager.Instance.FileExtensions, Lang.Items["021"]);

            if (fileNames != null)
            {
                var action = b.Tag.ToString();

                var worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += (s1, args1) =>
                {
                    Manager.Instance.CreateRule(fileNames.ToList(), action);
                };
                worker.RunWorkerAsync();
            }

            Topmost = false;
        }

        private static IEnumerable<string> BrowseExtension(string myExtension, string myFilter, string myTitle)
        {
            var ofdFile = new OpenFileDialog
            {
                DefaultExt = myExtension,
                Multiselect = myExtension == "exe",
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = myFilter,
                Title = myTitle
            };

            var result = ofdFile.ShowDialog();

            if (result != null && (bool)result)
            {
                Manager.Instance.OwnerParent = OwnerParent.ControlPanel;
                return ofdFile.FileNames;
            }
            return null;
        }

        public void ClickTo(object sender, RoutedEventArgs e)
        {
            Topmost = true;
            var b = sender as Button;
            if (ReferenceEquals(b, null)) return;

            m_TempDirection = b.Tag.ToString();

            m_Timer = new Timer { Interval = 2000 };
            m_Timer.Elapsed += ClickExtension;
            m_Timer.Enabled = true;

            var userDialog = new UserDialog
                (
                    m_TempDirection == "Allow" ? UserDialog.Button.Allow : UserDialog.Button.Block
                );

            UserDialog.CallbackCanceled += ClickCanceled;

            userDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            userDialog.Owner = this;
            userDialog.ShowDialog();

            Topmost = false;
        }

        private void ClickExtension(object sender, EventArgs e)
        {
            var hWnd = NativeMethodsWrapper.GetActiveWindow();
            var sFile = NativeMethodsWrapper.GetProcessPath((IntPtr)hWnd).Trim();
            if (hWnd > 0)
            {
                if (sFile[1].ToString(CultureInfo.InvariantCulture) == ":" &&
                    string.Compare(sFile, App.ApplicationLocation, true, CultureInfo.InvariantCulture) != 0)
                {
                    m_Timer.Enabled = false;
                    CallbackToCloseClickDialog.Invoke();
                    if (sFile == string.Empty) return;

                    Manager.Instance.OwnerParent = OwnerParent.ControlPanel;
                    Manager.Instance.CreateRule(new List<string> { sFile }, m_TempDirection);

                    m_TempDirection = string.Empty;

                    if (m_Timer == null) return;
                    m_Timer.Enabled = false;
                    m_Timer.Elapsed -= ClickExtension;
                    m_Timer.Dispose();
                    m_Timer = null;
                }
            }
        }

        private void ClickCanceled()
        {
            if (m_Timer != null)
            {
                m_Timer.Enabled = false;
                m_Timer.Elapsed -= ClickExtension;
                m_Timer.Dispose();
                m_Timer = null;
            }
            Topmost = false;
        }

        private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.LWin || key == Key.RWin || key == Key.Tab || key == Key.Return) return;

            var keyStr = new StringBuilder();
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) keyStr.Append("Ctrl+");
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0) keyStr.Append("Shift+");
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0) keyStr.Append("Alt+");

            if ((key >= Key.A && key <= Key.Z) ||
                (key >= Key.F1 && key <= Key.F12) ||
                key == Key.Left || key == Key.Right || key == Key.Up || key == Key.Down)
            {
                keyStr.Append(key);
            }

            var uo = SelectedItem.Data as TabOptions;
            if (uo == null) return;

            if (Convert.ToInt32(((TextBox)sender).Tag) == 1)
            {
                uo.MpHotKeyText = keyStr.ToString();
            }
            else
            {
                uo.RpHotKeyText = keyStr.ToString();
            }
        }

        private void TextBoxPreviewKeyUp(object sender, KeyEventArgs e)
        {
            var uo = SelectedItem.Data as TabOptions;
            if (uo == null) return;

            if (Convert.ToInt32(((TextBox)sender).Tag) == 1)
            {
                if (string.IsNullOrEmpty(uo.MpHotKeyText))
                {
                    uo.MpHotKeyText = "None";
                }
                else if (!uo.MpHotKeyText.Contains("+"))
                {
                    uo.MpHotKeyText = "None";
                }
                else if (uo.MpHotKeyText[uo.MpHotKeyText.Length - 1] == '+')
                {
                    uo.MpHotKeyText = "None";
                }
            }
            else
            {
                if (string.IsNullOrEmpty(uo.RpHotKeyText))
                {
                    uo.RpHotKeyText = "None";
                }
                else if (!uo.RpHotKeyText.Contains("+"))
                {
                    uo.RpHotKeyText = "None";
                }
                else if (uo.RpHotKeyText[uo.RpHotKeyText.Length - 1] == '+')
                {
                    uo.RpHotKeyText = "None";
                }
            }
        }

        private void LockClick(object sender, RoutedEventArgs e)
        {
            var lockDialog = new LockDialog
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = this
                };
            lockDialog.ShowDialog();
            Manager.Instance.LockStatusUpdate();
        }

        private void OpenManageRulesClick(object sender, RoutedEventArgs e)
        {
            GC.GetTotalMemory(true);
            Application.Current.Dispatcher.Invoke(new System.Action(() => Manager.Instance.OpenRulesPanel(ManageView.ManageRules)));
        }

        private void VisitWebsiteClick(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (!ReferenceEquals(button, null))
            {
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
            switch (Manager.Instance.Profile)
            {
                case Profile.High:
                    ProfileImage = "/Icons/10.ico";
                    break;
                case Profile.Medium:
                    ProfileImage = "/Icons/20.ico";
                    break;
                case Profile.Low:
                    ProfileImage = "/Icons/30.ico";
                    break;
                case Profile.Disabled:
                    ProfileImage = "/Icons/40.ico";
                    break;
            }
            if (ListItems.Any())
            {
                ((TabProfiles)ListItems[0].Data).GetProfile();
            }
        }

        #endregion

        #region Check For Updates  
        private void CheckForUpdates(object sender, RoutedEventArgs e)
        {
            if (!IsAvailable) return;
            UiServices.SetBusyState();

            var newVersion = string.Empty;
            var url = string.Empty;
            var error = string.Empty;
            try
            {
                using (var reader = new System.Xml.XmlTextReader("http://www.vendor.example/update.xml"))
                {
                    reader.XmlResolver = null;
                    reader.MoveToContent();

                    var elementName = "";
                    if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (reader.Name == "wfc"))
                    {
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
                error = ex.Message;
            }

            if (!string.IsNullOrEmpty(error))
            {
                ShowUpdateDialogResult(error.Contains("407") ? Updates.WrongCredentials : Updates.NoInternet);
                return;
            }

            var compareResult = string.Compare(App.ApplicationVersion, newVersion, true, CultureInfo.InvariantCulture);
            if (compareResult == -1)
            {
                ShowUpdateDialogResult(Updates.NewVersion, newVersion);
                if (Manager.Instance.Response)
                {
                    Manager.Instance.Response = false;
                    var worker = new System.ComponentModel.BackgroundWorker();
                    worker.DoWork += (s1, args1) =>
                    {
                        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                        var fullName = Path.Combine(desktop, Path.GetFileName(url) ?? string.Empty);

                        using (var myWebClient = new WebClient())
                        {
                            myWebClient.DownloadFile(new Uri(url), fullName);
                        }
                    };
                    worker.RunWorkerCompleted += (s1, args1) =>
                    {
                        ShowUpdateDialogResult(Updates.DownloadCompleted);
                    };
                    worker.RunWorkerAsync();
                }
            }
            else
            {
                ShowUpdateDialogResult(Updates.NoNewVersion);
            }
        }

        private static void ShowUpdateDialogResult(Updates result, string parameter = null)
        {
            if (!Manager.Instance.IsControlPanelOpen) return;

            var updateDialog = new UpdateDialog(result, parameter) 
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = (Window)Manager.Instance.ControlPanel
            };
            updateDialog.ShowDialog();
        }
        #endregion  

        private void ClickToActivate(object sender, RoutedEventArgs e)
        {
            if (SelectedItem.Data is TabNotifications)
            {
                SelectedItem = ListItems[5];
            }
            var activationDialog = new ActivationDialog
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = this
                };
            activationDialog.ShowDialog();
        }

        private void ExecuteExternalApplication(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null)
                Manager.Instance.Proxy.ExecuteExternalApplication(Convert.ToInt32(button.Tag));
        }
    }
}
