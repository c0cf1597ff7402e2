/*
 * Shows RuleData entries in a data grid bound to an IConnectionsViewModel and keeps the column
 * layout between sessions. The constructor links the view and the view model in both directions,
 * then calls RestoreUserSettings. RestoreUserSettings reads column visibility, order and size from
 * the registry and subscribes the grid's selection, double-click and key handlers.
 * SaveUserSettings writes the same three values back and unsubscribes those handlers, so it is the
 * teardown counterpart. m_ContextMenuDictionary is the shared state behind the header menu, the
 * column toggles and the saved visibility string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.UserControls
{
    /// <summary>
    /// Interaction logic for Connections.xaml
    /// </summary>
    public partial class Connections : IView, IConnectionsView
    {
        #region Private members...
        private IConnectionsViewModel ConnectionsViewModel { get; set; }
        /// <summary>
        /// Maps each localized column header to '1' (shown) or '0' (hidden), in the same order as
        /// the ten-character registry string. Its first entry is fixed at '0' and is not persisted.
        /// </summary>
        private readonly Dictionary<string, char> m_ContextMenuDictionary = new Dictionary<string, char>();
        /// <summary>
        /// Built on first access to HeaderContextMenu and reused afterwards, so the menu items are
        /// created only once.
        /// </summary>
        private ContextMenu m_HeaderContextMenu;
        #endregion

        #region Constructors...
        public Connections(IConnectionsViewModel connectionsViewModel)
        {
            ConnectionsViewModel = connectionsViewModel;
            
            // InitializeComponent must run before DataContext is set and before
            // RestoreUserSettings, because both of those need the DataGrid to exist.
            InitializeComponent();
            DataContext = ConnectionsViewModel;
            
            // Gives the view model a back-reference to this view.
            ConnectionsViewModel.ConnectionsView = this;
            
            RestoreUserSettings();
        }
        #endregion

        #region Methods...
        public void SaveUserSettings()
        {
            // Joins the eleven flags in insertion order and drops the first one, the fixed '0'
            // entry. For example, "0" + "1111110111" is saved as "1111110111", which matches the
            // format RestoreUserSettings expects.
            RegistryServices.SetValue(RegValue.LogColumnsVisibility, string.Join("", m_ContextMenuDictionary.Values).Substring(1));
            RegistryServices.SetValue(RegValue.LogColumnsOrder, UiServices.RetrieveColumnsOrder(DataGrid));
            RegistryServices.SetValue(RegValue.LogColumnsSize, UiServices.RetrieveColumnsSize(DataGrid));
            
            // Detaches the handlers that RestoreUserSettings attached, so a view that has been
            // torn down no longer pushes selection or commands to the view model.
            DataGrid.SelectionChanged -= DataGridSelectionChanged;
            DataGrid.PreviewMouseDoubleClick -= DataGridPreviewDoubleClick;
            DataGrid.PreviewKeyDown -= DataGridOnPreviewKeyDown;
        }
        #endregion

        public ContextMenu HeaderContextMenu
        {
            get
            {
                if (m_HeaderContextMenu != null)
                {
                    return m_HeaderContextMenu;
                }
                
                m_HeaderContextMenu = new ContextMenu();
                
                foreach (var columnItem in m_ContextMenuDictionary.Keys)
                {
                    var menuItem = new MenuItem { Header = columnItem };
                    menuItem.Click += ColumnHeaderClick;
                    
                    m_HeaderContextMenu.Items.Add(menuItem);

                    // A separator follows the "795" entry, setting it apart from the column
                    // entries.
                    if (columnItem == Lang.Items["795"])
                    {
                        m_HeaderContextMenu.Items.Add(new Separator());
                    }
                    
                    if (columnItem == Lang.Items["715"])
                    {
                        // The "715" column cannot be toggled from this menu.
                        menuItem.IsEnabled = false;
                    }
                }
            
                // Check marks are applied each time the menu opens, from the dictionary's current
                // values.
                m_HeaderContextMenu.Opened += ColumnHeaderContextMenuOpened;
                
                return m_HeaderContextMenu;
            }
        }

        public void CopyToClipbboard()
        {
            var columnNameList = new List<string>();
            
            // Collects the binding path of each visible selected cell. It stops at the first
            // repeated name, assuming cells come row by row, so a repeat means the first row's
            // columns have all been read.
            foreach (DataGridCellInfo cell in DataGrid.SelectedCells)
            {
                if (cell.Column.Visibility != Visibility.Visible)
                {
                    continue;
                }

                // This cast requires each column's ClipboardContentBinding to be a Binding; the
                // path is later matched against RuleData property names.
                var columnName = ((Binding) cell.Column.ClipboardContentBinding).Path.Path;

                if (columnNameList.Contains(columnName))
                {
                    break;
                }

                columnNameList.Add(columnName);
            }
            
            var finalFieldLine = string.Empty;
            var ruleDataData = new List<object>();

            // Writes one line per selected RuleData, with the values in column order. For example,
            // if the columns are Name and Port and two rows are selected, the result is "A | 80"
            // and "B | 443" on separate lines.
            foreach (var ruleData in DataGrid.SelectedItems.OfType<RuleData>())
            {
                ruleDataData.Clear();
                var rulePropInfo = ruleData.GetType().GetProperties();
                
                foreach (var columnName in columnNameList)
                {
                    foreach (var prop in rulePropInfo)
                    {
                        if (columnName == prop.Name)
                        {
                            ruleDataData.Add(prop.GetValue(ruleData, null));
                        }
                    }
                }

                finalFieldLine += string.Join(" | ", ruleDataData) + Environment.NewLine;
            }

            // TrimEnd removes the trailing newline left by the last row.
            Clipboard.SetText(finalFieldLine.TrimEnd());
        }

        public void UpdateView()
        {
            // Pushes the grid's current item count into the view model.
            ConnectionsViewModel.ItemsCount = DataGrid.Items.Count;
        }

        #region Private Methods...
        private void RestoreUserSettings()
        {
            // Falls back to a ten-character default when the registry value is absent or has the
            // wrong length. Each position i then sets the visibility of the (i+1)-th dictionary
            // entry.
            var columnsVisibility = RegistryServices.GetValue(RegValue.LogColumnsVisibility) ?? "1111110111";
            
            if (columnsVisibility.Length != 10)
            {
                columnsVisibility = "1111110111";
            }
            
            // Dictionary.Add throws if two of these localized strings are equal.
            m_ContextMenuDictionary.Add(Lang.Items["795"], '0');
            m_ContextMenuDictionary.Add(Lang.Items["715"], columnsVisibility[0]);
            m_ContextMenuDictionary.Add(Lang.Items["700"], columnsVisibility[1]);
            m_ContextMenuDictionary.Add(Lang.Items["701"], columnsVisibility[2]);
            m_ContextMenuDictionary.Add(Lang.Items["703"], columnsVisibility[3]);
            m_ContextMenuDictionary.Add(Lang.Items["707"], columnsVisibility[4]);
            m_ContextMenuDictionary.Add(Lang.Items["709"], columnsVisibility[5]);
            m_ContextMenuDictionary.Add(Lang.Items["708"], columnsVisibility[6]);
            m_ContextMenuDictionary.Add(Lang.Items["711"], columnsVisibility[7]);
            m_ContextMenuDictionary.Add(Lang.Items["710"], columnsVisibility[8]);
            m_ContextMenuDictionary.Add(Lang.Items["712"], columnsVisibility[9]);
            
            UiServices.RestoreColumnsVisibilityOnDataGrid(DataGrid, m_ContextMenuDictionary);
            UiServices.RestoreColumnsOrderOnDataGrid(DataGrid, RegistryServices.GetValue(RegValue.LogColumnsOrder));
            UiServices.RestoreColumnsSizeOnDataGrid(DataGrid, RegistryServices.GetValue(RegValue.LogColumnsSize));
            
            // Handlers are attached only after the layout is restored, and SaveUserSettings
            // detaches them.
            DataGrid.SelectionChanged += DataGridSelectionChanged;
            DataGrid.PreviewMouseDoubleClick += DataGridPreviewDoubleClick;
            DataGrid.PreviewKeyDown += DataGridOnPreviewKeyDown;
        }

        private void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ConnectionsViewModel.SelectedItems = DataGrid.SelectedItems.OfType<RuleData>().ToList();
        }

        private void DataGridPreviewDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Ignores double-clicks on headers or empty grid space.
            if (!UiServices.IsDoubleClickOnDataGridCell((DependencyObject) e.OriginalSource))
            {
                return;
            }
            
            if (DataGrid.SelectedItems.Count > 0)
            {
                ConnectionsViewModel.ExecuteCustomizeRuleCommand("Customize");
            }
        }

        private void DataGridOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Handled is set for every Enter press, even when customizing is not allowed, so
                // the DataGrid's default Enter handling does not run.
                e.Handled = true;
                
                if (ConnectionsViewModel.CanCustomize)
                {
                    ConnectionsViewModel.ExecuteCustomizeRuleCommand("Customize");
                }
            }
        }

        /// <summary>
        /// A context menu is not in the visual tree, so it does not inherit the grid's DataContext;
        /// it is assigned here each time the menu opens.
        /// </summary>
        private void RowContextMenuOpened(object sender, RoutedEventArgs e)
        {
            ((ContextMenu) sender).DataContext = ConnectionsViewModel;
        }

        private void ColumnHeaderContextMenuOpened(object sender, RoutedEventArgs e)
        {
            if (!(sender is ContextMenu contextMenu))
            {
                return;
            }
            
            // OfType skips the Separator. The header text is the dictionary key, so the lookup
            // throws if a header has no matching entry.
            foreach (var menuItem in contextMenu.Items.OfType<MenuItem>().Where(menuItem => m_ContextMenuDictionary[menuItem.Header.ToString()] == '1'))
            {
                menuItem.IsChecked = true;
            }
        }

        private void ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            // Lets UiServices toggle the clicked column, using the shared dictionary.
            UiServices.SetVisibilityOnDataGridColumn(DataGrid, m_ContextMenuDictionary, (MenuItem) sender);
        }
        #endregion
    }
}
