/*
 * Toolbar that passes two combo box selections into an IRulesViewModel as its Display and Filter
 * values and refreshes the rules when the user changes either one. Both indexes are read from the
 * registry when the control is built and written back by SaveUserSettings, which also detaches the
 * selection handlers. The restore path calls the handler directly with a null sender, so the
 * values reach the view model without a refresh.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.UserControls
{
    public partial class RulesToolbox : IView
    {
        public RulesToolbox(IRulesViewModel rulesViewModel)
        {
            InitializeComponent();

            RulesViewModel = rulesViewModel;
            DataContext = RulesViewModel;

            RestoreUserSettings();
        }

        public void SaveUserSettings()
        {
            // Indexes are saved as invariant-culture integer strings, the form that
            // Convert.ToInt32 reads back on restore.
            RegistryServices.SetValue(Enums.RegValue.RulesDisplay, RulesDisplayComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
            RegistryServices.SetValue(Enums.RegValue.RulesFilter, RulesFilterComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));

            RulesDisplayComboBox.SelectionChanged -= ComboBoxSelectionChanged;
            RulesFilterComboBox.SelectionChanged -= ComboBoxSelectionChanged;
        }

        /// <summary>
        /// Set focus on the search box
        /// </summary>
        public void SetFocus()
        {
            SearchBox.Focus();
        }

        /// <summary>
        /// Column Header Context Menu not used
        /// </summary>
        public ContextMenu HeaderContextMenu { get; private set; }

        /// <summary>
        /// Restore user's settings
        /// </summary>
        private void RestoreUserSettings()
        {
            // A missing registry value converts to 0, which selects the first entry; a non-numeric
            // value makes Convert.ToInt32 throw.
            RulesDisplayComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(Enums.RegValue.RulesDisplay));
            RulesFilterComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(Enums.RegValue.RulesFilter));

            // Call handler manually to set combobox settings
            ComboBoxSelectionChanged(null, null);

            // The handlers are attached only after both indexes are set, so setting them during
            // restore causes no refresh.
            RulesDisplayComboBox.SelectionChanged += ComboBoxSelectionChanged;
            RulesFilterComboBox.SelectionChanged += ComboBoxSelectionChanged;
        }
        
        /// <summary>
        /// Sets combo box values on the view model for filtering.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void ComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rule's displayable status
            switch (RulesDisplayComboBox.SelectedIndex)
            {
                // Index n sets Display to n. An index outside 0 to 2, such as -1 when nothing is
                // selected, leaves Display unchanged.
                case 0:
                    RulesViewModel.Display = 0;
                    break;
                case 1:
                    RulesViewModel.Display = 1;
                    break;
                case 2:
                    RulesViewModel.Display = 2;
                    break;
            }

            // Rule's category, status, and direction
            switch (RulesFilterComboBox.SelectedIndex)
            {
                // Same rule for Filter, over indexes 0 to 3.
                case 0:
                    RulesViewModel.Filter = 0;
                    break;
                case 1:
                    RulesViewModel.Filter = 1;
                    break;
                case 2:
                    RulesViewModel.Filter = 2;
                    break;
                case 3:
                    RulesViewModel.Filter = 3;
                    break;
            }

            // Refresh only when it's not restoring user's settings
            if (sender == null)
            {
                return;
            }

            RulesViewModel.Refresh(true);
        }

        private IRulesViewModel RulesViewModel { get; set; }
    }
}
