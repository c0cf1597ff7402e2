/*
 * Switches this window between two views, each paired with a toolbox bound to that view's own
 * model, by swapping the content of two containers. Choosing the rules view instead hands off to
 * the view manager's rules panel and leaves this window as it was. The header context menu and
 * ActiveView are updated together with each switch. Keys close the window, refresh the shown view
 * or go back to the rules panel. Closing saves each control's user settings, disposes any deferred
 * action and clears the view manager's reference to this panel.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Proxy;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.UserControls;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.ViewModels;

namespace WindowsFirewallControl.Views
{
    /// <summary>
    /// Hosts the connections log and the new-rules wizard, one at a time, each with its toolbox.
    /// </summary>
    public partial class ConnectionsPanel : WindowBase
    {
        /// <summary>
        /// The four controls are built once in the constructor, and switching views reuses the same
        /// instances rather than rebuilding them.
        /// </summary>
        private readonly ConnectionsViewModel m_ConnectionsViewModel = new ConnectionsViewModel();
        private readonly WizardViewModel m_WizardViewModel = new WizardViewModel();
        private readonly Connections m_Connections;
        private readonly ConnectionsToolbox m_ConnectionsToolbox;
        private readonly Wizard m_Wizard;
        private readonly WizardToolbox m_WizardToolbox;

        public ConnectionsPanel()
        {
            InitializeComponent();

            m_Connections = new Connections(m_ConnectionsViewModel);
            m_ConnectionsToolbox = new ConnectionsToolbox(m_ConnectionsViewModel);
            m_Wizard = new Wizard(m_WizardViewModel);
            m_WizardToolbox = new WizardToolbox(m_WizardViewModel);

            // The item order matters: ViewComboBoxSelectionChanged maps index 0 to Connections and
            // 1 to Wizard.
            ViewComboBox.Items.Add(TranslationService.GetValue("721"));
            ViewComboBox.Items.Add(TranslationService.GetValue("750"));
            ViewComboBox.SelectedIndex = 0;
            SetActiveView(ActiveView.Connections);

            // Attached after the first view is set, so building the panel starts no switch.
            ViewComboBox.SelectionChanged += ViewComboBoxSelectionChanged;
        }

        internal ActiveView ActiveView { get; private set; }

        internal ConnectionsViewModel ConnectionsViewModel => m_ConnectionsViewModel;

        /// <summary>
        /// Shows the view and its toolbox; Rules opens the rules panel.
        /// </summary>
        internal void SetActiveView(ActiveView activeView)
        {
            // Rules returns early, so the title, both contents, the menu and ActiveView keep their
            // previous values.
            switch (activeView)
            {
                case ActiveView.Rules:
                    Manager.Instance.ViewManager.OpenRulesPanel();
                    return;
                case ActiveView.Connections:
                    Title = App.ApplicationName + " - " + TranslationService.GetValue("721");
                    ViewContainer.Content = m_Connections;
                    ToolboxContainer.Content = m_ConnectionsToolbox;
                    break;
                case ActiveView.Wizard:
                    Title = App.ApplicationName + " - " + TranslationService.GetValue("750");
                    ViewContainer.Content = m_Wizard;
                    ToolboxContainer.Content = m_WizardToolbox;
                    break;
            }

            // This is read after the content swap so the menu matches the shown view. Each view
            // must implement IView, or the cast throws.
            ActiveHeaderContextMenu.ContextMenu = ((IView)ViewContainer.Content).HeaderContextMenu;
            ActiveView = activeView;
        }

        private void ActiveHeaderContextMenuClick(Object sender, System.Windows.RoutedEventArgs e)
        {
            // The wizard has no column menu.
            if (ActiveHeaderContextMenu.ContextMenu != null)
                ActiveHeaderContextMenu.ContextMenu.IsOpen = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape does not return, so the checks below still run after Close.
            if (e.Key == Key.Escape)
            {
                Close();
            }

            if (e.Key == Key.F5 || (e.Key == Key.R && e.KeyboardDevice.Modifiers == ModifierKeys.Control))
            {
                // Any view other than Connections refreshes the wizard's model.
                if (ActiveView == ActiveView.Connections)
                    m_ConnectionsViewModel.Refresh();
                else
                    m_WizardViewModel.Refresh();
            }

            // Ctrl+Tab goes back to the rules panel, as the rules panel comes here with it.
            if (e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                // Setting Handled and returning skips the base handler for this key.
                SetActiveView(ActiveView.Rules);
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // This is detached first, so nothing during closing can start a view switch.
            ViewComboBox.SelectionChanged -= ViewComboBoxSelectionChanged;

            m_Connections.SaveUserSettings();
            m_ConnectionsToolbox.SaveUserSettings();
            m_Wizard.SaveUserSettings();
            m_WizardToolbox.SaveUserSettings();

            // The deferred action is disposed only when one is set.
            if (m_ConnectionsViewModel.DeferredAction != null)
            {
                m_ConnectionsViewModel.DeferredAction.Dispose();
            }

            // The view manager no longer holds this closing panel.
            Manager.Instance.ViewManager.ConnectionsPanel = null;

            base.OnClosing(e);
        }

        private void ViewComboBoxSelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Any other index, such as -1 with no selection, changes nothing.
            switch (ViewComboBox.SelectedIndex)
            {
                case 0:
                    SetActiveView(ActiveView.Connections);
                    break;
                case 1:
                    SetActiveView(ActiveView.Wizard);
                    break;
            }
        }
    }
}
