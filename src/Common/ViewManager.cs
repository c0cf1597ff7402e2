/*
 * Creates, reuses and brings to the front the application's windows and dialogs. The main, rules
 * and connections panels and the uninstall dialog are built once, kept in properties and shown
 * again on later calls. The lock, proxy and update dialogs are made new on each call and shown
 * modally. The panels open only when Manager.Instance has a profile set, and the rules and
 * connections panels also need the manager to be available. IsPropertiesViewOpen links the modal
 * properties view to the rules panel, so reopening that panel also shows an open properties view
 * again.
 */
using System;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Update;
using WindowsFirewallControl.Views;
using WindowsFirewallControl.Utils;
using System.Windows;

namespace WindowsFirewallControl.Common
{
    internal class ViewManager : IViewManager
    {
        public MainPanel MainPanel { get; set; }

        public RulesPanel RulesPanel { get; set; }

        public ConnectionsPanel ConnectionsPanel { get; set; }

        public PropertiesView PropertiesView { get; set; }

        public UninstallDialog UninstallDialog { get; set; }

        public ResultDialog ResultDialog { get; set; }

        public bool IsPropertiesViewOpen { get; set; }

        public void OpenMainPanel()
        {
            if (Manager.Instance.Profile == Profile.NotSet) return;

            if (MainPanel == null)
                MainPanel = new MainPanel
                {
                    WindowStartupLocation = WindowStartupLocation.Manual,
                };

            // If Show throws, the exception is swallowed and the activation steps below still run
            // on the existing window.
            if (!MainPanel.IsVisible)
                try
                {
                    MainPanel.Show();
                }
                catch
                {
                    /* Ignore */
                }

            MainPanel.Activate();

            if (MainPanel.WindowState == WindowState.Minimized)
                MainPanel.WindowState = WindowState.Normal;

            // Turning Topmost on and then off raises the window above the others once without
            // leaving it pinned on top.
            MainPanel.Topmost = true;
            MainPanel.Topmost = false;
            MainPanel.Focus();
        }

        public void OpenRulesPanel()
        {
            if (Manager.Instance.Profile == Profile.NotSet) return;
            if (!Manager.Instance.IsAvailable) return;

            if (RulesPanel == null)
                RulesPanel = new RulesPanel
                {
                    WindowStartupLocation = WindowStartupLocation.Manual,
                };

            if (!RulesPanel.IsVisible)
                RulesPanel.Show();

            RulesPanel.Activate();

            if (RulesPanel.WindowState == WindowState.Minimized)
                RulesPanel.WindowState = WindowState.Normal;

            RulesPanel.Topmost = true;
            RulesPanel.Topmost = false;
            RulesPanel.Focus();

            // Passing null reuses the existing properties view, because OpenProperties builds a
            // new one only while the flag is false.
            if(IsPropertiesViewOpen)
                OpenProperties(null);
        }

        public void OpenConnectionsPanel()
        {
            if (Manager.Instance.Profile == Profile.NotSet) return;
            if (!Manager.Instance.IsAvailable) return;

            if (ConnectionsPanel == null)
                ConnectionsPanel = new ConnectionsPanel
                {
                    WindowStartupLocation = WindowStartupLocation.Manual,
                };

            if (!ConnectionsPanel.IsVisible)
                try
                {
                    ConnectionsPanel.Show();
                }
                catch
                {
                    /* Ignore */
                }

            ConnectionsPanel.Activate();

            if (ConnectionsPanel.WindowState == WindowState.Minimized)
                ConnectionsPanel.WindowState = WindowState.Normal;

            ConnectionsPanel.Topmost = true;
            ConnectionsPanel.Topmost = false;
            ConnectionsPanel.Focus();
        }

        public void OpenProperties(RuleData ruleData, ViewPurpose viewPurpose = ViewPurpose.Modify)
        {
            // A new view is built only on the first call after the flag is cleared, and later
            // calls reuse PropertiesView. Customize views are owned by the connections panel and
            // all other purposes by the rules panel, so the dialog is centered over the window
            // that asked for it.
            if (!IsPropertiesViewOpen)
            {
                IsPropertiesViewOpen = true;

                WindowBase parent;

                if(viewPurpose == ViewPurpose.Customize)
                    parent = ConnectionsPanel;
                else
                    parent = RulesPanel;

                PropertiesView = new PropertiesView(ruleData, viewPurpose)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = parent
                };
            }

            if (PropertiesView == null)
                return;

            // ShowDialog blocks until the dialog closes, so PropertiesView is checked for null
            // again before it is activated.
            if(!PropertiesView.IsVisible)
                PropertiesView.ShowDialog();
            if (PropertiesView == null) return;

            PropertiesView.Activate();

            if (PropertiesView.WindowState == WindowState.Minimized)
                PropertiesView.WindowState = WindowState.Normal;

            PropertiesView.Topmost = true;
            PropertiesView.Topmost = false;
            PropertiesView.Focus();
        }

        public void OpenUninstallDialog()
        {
            // Unlike the panels, this dialog stays Topmost and is centered on the screen instead
            // of being placed manually.
            if (UninstallDialog == null)
                UninstallDialog = new UninstallDialog
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Topmost = true
                };


            if (!UninstallDialog.IsVisible)
                UninstallDialog.Show();

            UninstallDialog.Activate();
            UninstallDialog.Topmost = true;
            UninstallDialog.Focus();
        }

        public void OpenLockDialog()
        {
            // A new modal dialog is created on each call and centered over MainPanel.
            new LockDialog
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = MainPanel
            }.ShowDialog();
        }

        public void OpenProxyConfigurationDialog(ProxyData proxyData)
        {
            new ProxyDialog(proxyData)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = MainPanel
            }.ShowDialog();
        }

        public bool OpenUpdateDialogResult(UpdateConfig updateConfig)
        {
            UpdateDialog updateDialog;

            // Without a main panel the dialog has no owner and is forced Topmost so it can still
            // be seen. Otherwise it is centered over MainPanel.
            if (MainPanel == null)
            {
                updateDialog = new UpdateDialog(updateConfig)
                {
                    Topmost = true
                };

                updateDialog.ShowDialog();
            }
            else
            {
                updateDialog = new UpdateDialog(updateConfig)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = MainPanel
                };

                updateDialog.ShowDialog();
            }

            // This is read after ShowDialog returns, so it reflects the choice made in the closed
            // dialog.
            return updateDialog.Action;
        }
    }
}
