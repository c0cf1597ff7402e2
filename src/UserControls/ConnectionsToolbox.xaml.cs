/*
 * Holds the connection-log filter combo boxes and turns their selected indices into view-model
 * settings. RestoreUserSettings loads the four indices from the registry and applies them once
 * without refreshing, then subscribes the change handler. After that, every selection change
 * reapplies all four filters and refreshes the view model. SaveUserSettings stores the indices
 * back to the same registry values and unsubscribes the handler.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.UserControls
{
    /// <summary>
    /// Interaction logic for ConnectionsToolbox.xaml
    /// </summary>
    public partial class ConnectionsToolbox : IView
    {
        #region Constructors...
        public ConnectionsToolbox(IConnectionsViewModel connectionsViewModel)
        {
            ConnectionsViewModel = connectionsViewModel;
            
            InitializeComponent();
            DataContext = ConnectionsViewModel;

            RestoreUserSettings();
        }
        #endregion

        #region Properties...
        private IConnectionsViewModel ConnectionsViewModel { get; set; }
        #endregion

        public void SaveUserSettings()
        {
            // Each registry key here must stay paired with the same combo box as in
            // RestoreUserSettings; LogDays holds LogEntriesComboBox and LogEntries holds
            // LogKindComboBox, in both methods.
            RegistryServices.SetValue(RegValue.LogConnections, LogConnectionsComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
            RegistryServices.SetValue(RegValue.LogDirection, LogDirectionComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
            RegistryServices.SetValue(RegValue.LogDays, LogEntriesComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
            RegistryServices.SetValue(RegValue.LogEntries, LogKindComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
            
            LogConnectionsComboBox.SelectionChanged -= ComboBoxSelectionChanged;
            LogDirectionComboBox.SelectionChanged -= ComboBoxSelectionChanged;
            LogEntriesComboBox.SelectionChanged -= ComboBoxSelectionChanged;
            LogKindComboBox.SelectionChanged -= ComboBoxSelectionChanged;
        }

        public ContextMenu HeaderContextMenu { get; private set; }

        /// <summary>
        /// Puts keyboard focus in the search box.
        /// </summary>
        public void SetFocus()
        {
            SearchBox.Focus();
        }

        #region Methods...
        private void RestoreUserSettings()
        {
            // Convert.ToInt32 returns 0 for a null string, so a missing registry value selects the
            // first item.
            LogConnectionsComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.LogConnections));
            LogDirectionComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.LogDirection));
            LogEntriesComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.LogDays));
            LogKindComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.LogEntries));
            
            // Passing a null e applies the restored filters to the view model without calling
            // Refresh.
            ComboBoxSelectionChanged(null, null);
            
            // Subscribing only after the indices are set keeps the restore step from starting
            // refreshes.
            LogConnectionsComboBox.SelectionChanged += ComboBoxSelectionChanged;
            LogDirectionComboBox.SelectionChanged += ComboBoxSelectionChanged;
            LogEntriesComboBox.SelectionChanged += ComboBoxSelectionChanged;
            LogKindComboBox.SelectionChanged += ComboBoxSelectionChanged;
        }

        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // All four filters are reapplied on every call, whichever combo box changed. An index
            // outside the listed cases, such as -1 when nothing is selected, leaves the previous
            // view-model value in place.
            switch (LogConnectionsComboBox.SelectedIndex)
            {
                case 0:
                    ConnectionsViewModel.LogConnections = 5157;
                    break;
                case 1:
                    ConnectionsViewModel.LogConnections = 5156;
                    break;
            }

            switch (LogDirectionComboBox.SelectedIndex)
            {
                case 0:
                    ConnectionsViewModel.LogDirection = 0;
                    break;
                case 1:
                    ConnectionsViewModel.LogDirection = 1;
                    break;
            }

            switch (LogEntriesComboBox.SelectedIndex)
            {
                case 0:
                    ConnectionsViewModel.LogEntries = 100;
                    break;
                case 1:
                    ConnectionsViewModel.LogEntries = 500;
                    break;
                case 2:
                    // The third entries choice sets LogEntries to 0 rather than a count.
                    ConnectionsViewModel.LogEntries = 0;
                    break;
            }

            switch (LogKindComboBox.SelectedIndex)
            {
                case 0:
                    ConnectionsViewModel.LogKind = 0;
                    break;
                case 1:
                    ConnectionsViewModel.LogKind = 1;
                    break;
            }

            // A null e marks the initial call from RestoreUserSettings; only a real selection
            // change triggers Refresh.
            if (e != null)
            {
                ConnectionsViewModel.Refresh();
            }
        }
        #endregion
    }
}
