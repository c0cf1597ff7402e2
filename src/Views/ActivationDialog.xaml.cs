/*
 * Dialog that lets the user enter an activation code, checks it as it is typed and applies it
 * through the proxy client. Codes are hashed before the proxy client sees them. Each text change
 * of a 16-character code drives Status and the Activate button. Clicking Activate stores the code,
 * marks the manager as activated and sets that flag on every tab view model of an owning
 * MainPanel. Tagged buttons open a web page, copy the installation ID or paste a code.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.ViewModels.MainPanel;
using WindowsFirewallControl.ViewModels;

namespace WindowsFirewallControl.Views
{
    /// <summary>
    /// Interaction logic for ActivationDialog.xaml
    /// </summary>
    internal partial class ActivationDialog : WindowBase
    {
        private string m_InstallationID;
        /// <summary>
        /// Holds a colour name shown in the view; it starts gray until a full-length code has been
        /// typed.
        /// </summary>
        private string m_Status = "Gray";

        public ActivationDialog()
        {
            // The window is its own binding source, so bindings to InstallationID and Status
            // resolve against these properties.
            DataContext = this;
            BackgroundColor = Manager.Instance.BackgroundColor;
            InitializeComponent();
            InstallationID = Manager.Instance.ProxyClient.GetInstallationId();
        }

        public string InstallationID
        {
            get => m_InstallationID;
            set
            {
                m_InstallationID = value;
                OnPropertyChanged(nameof(InstallationID));
            }
        }

        public string Status
        {
            get => m_Status;
            set
            {
                m_Status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        private void ActivateClick(object sender, RoutedEventArgs e)
        {
            // Only the hash goes to the proxy client; if it rejects the code, the dialog stays
            // open and nothing is marked activated.
            string hashedActivationCode = SecureStringService.HashSecureString(SecureStringService.StringToSecureString(ActivationCodeTextBox.Text));
            
            if (!Manager.Instance.ProxyClient.SetActivationCode(hashedActivationCode))
                return;
            Manager.Instance.IsActivated = true;

            if (Owner is MainPanel mainPanel)
            {
                // Each tab is cast to BaseViewModel, so a tab of any other type would throw here.
                foreach (BaseViewModel bvm in ((MainPanelViewModel)mainPanel.ViewModel).TabItems.Select(x => x.Tab).Cast<BaseViewModel>())
                {
                    bvm.IsActivated = true;
                }
            }

            Close();
        }

        private void ActivationCodeTextChanged(object sender, TextChangedEventArgs e)
        {
            string ac = ActivationCodeTextBox.Text.Trim();
            // For example, 15 characters give gray with Activate disabled, while 16 accepted
            // characters give green with Activate enabled.
            if (ac.Length == 16)
            {
                string ach = SecureStringService.HashSecureString(SecureStringService.StringToSecureString(ac));
                if (Manager.Instance.ProxyClient.CheckActivationCode(ach))
                {
                    ActivateButton.IsEnabled = true;
                    Status = "Green";
                }
                else
                {
                    Status = "Red";
                }
            }
            else
            {
                ActivateButton.IsEnabled = false;
                Status = "Gray";
            }
        }

        private void UserClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button b))
                return;
            // Only tags "0", "1" and "2" act; any other tag does nothing.
            string tag = b.Tag.ToString();
            switch (tag)
            {
                case "0":
                    Process.Start("http://vendor.example/login.php");
                    break;
                case "1":
                    Clipboard.SetText(InstallationID);
                    break;
                case "2":
                    // Setting Text raises TextChanged, so a pasted code is checked at once.
                    ActivationCodeTextBox.Text = Clipboard.GetText().Trim();
                    break;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
            if (e.Key == Key.F1)
                Manager.Instance.OpenHelpFile(41);

            base.OnKeyDown(e);
        }
    }
}
