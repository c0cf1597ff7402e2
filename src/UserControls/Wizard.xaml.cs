using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;

namespace WindowsFirewallControl.UserControls
{
    public partial class Wizard : IView
    {
        /// <summary>
        /// The handlers attached here are detached in SaveUserSettings. The grid can only be
        /// reached after InitializeComponent.
        /// </summary>
        public Wizard(IWizardViewModel wizardViewModel)
        {
            WizardViewModel = wizardViewModel;

            InitializeComponent();

            DataContext = WizardViewModel;

            DataGrid.PreviewKeyDown += DataGridPreviewKeyDown;
            DataGrid.PreviewMouseDoubleClick += DataGridPreviewMouseDoubleClick;
            DataGrid.SelectionChanged += DataGridSelectionChanged;
        }

        /// <summary>
        /// Nothing is persisted for the wizard. This only detaches the constructor's handlers.
        /// </summary>
        public void SaveUserSettings()
        {
            DataGrid.PreviewKeyDown -= DataGridPreviewKeyDown;
            DataGrid.PreviewMouseDoubleClick -= DataGridPreviewMouseDoubleClick;
            DataGrid.SelectionChanged -= DataGridSelectionChanged;
        }

        /// <summary>
        /// Column Header Context Menu not used
        /// </summary>
        public ContextMenu HeaderContextMenu { get; private set; }
        
        /// <summary>
        /// Set correct data context to rule data grid context menu
        /// to apply the correct rule action on it
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void RowContextMenuOpened(object sender, RoutedEventArgs e)
        {
            ((ContextMenu)sender).DataContext = WizardViewModel;
        }

        /// <summary>
        /// Customize selected rule
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">KeyEventArgs</param>
        private void DataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            
            // Marked handled before the count check, so Enter never reaches the grid's own
            // handling.
            e.Handled = true;

            // Customizing needs exactly one selected row, in this path and in the double-click
            // path.
            if (DataGrid.SelectedItems.Count != 1)
            {
                return;
            }

            WizardViewModel.ExecuteCustomizeRuleCommand("Customize");
        }

        /// <summary>
        /// Customize selected rule
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void DataGridPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // If not click on a cell, do nothing
            if (!UiServices.IsDoubleClickOnDataGridCell(e.OriginalSource as DependencyObject))
            {
                return;
            }

            if (DataGrid.SelectedItems.Count != 1)
            {
                return;
            }

            WizardViewModel.ExecuteCustomizeRuleCommand("Customize");
        }

        /// <summary>
        /// Get selected items
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sends a new list on each change. Selected items that are not RuleData are dropped.
            WizardViewModel.SelectedItems = DataGrid.SelectedItems.OfType<RuleData>().ToList();
        }

        private IWizardViewModel WizardViewModel { get; set; }
    }
}
