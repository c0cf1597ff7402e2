/*
 * Shows rules in a data grid bound to an IRulesViewModel and keeps the grid's column layout
 * between sessions. The constructor binds the view model and subscribes to its UpdateView event
 * and to ProxyClient refresh callbacks. It then restores column visibility, order and width from
 * the registry and attaches the grid's input handlers. SaveUserSettings writes those three values
 * back and detaches every handler. Column visibility is held in a dictionary from header text to
 * '1' or '0'; the lazily built header context menu and the UiServices show/hide helpers both use
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.UserControls
{
    public partial class Rules : IView
    {
        /// <summary>
        /// Filled once in RestoreUserSettings and passed to UiServices whenever a column is
        /// toggled. Headers must be distinct, because Dictionary.Add throws on a repeated key.
        /// </summary>
        private readonly Dictionary<string, char> m_ContextMenuDictionary = new Dictionary<string, char>();
        private ContextMenu m_HeaderContextMenu;
        
        public Rules(IRulesViewModel rulesViewModel)
        {
            InitializeComponent();
            
            // The view model is assigned before its event is subscribed and before
            // RestoreUserSettings runs, because both of them go through RulesViewModel.
            RulesViewModel = rulesViewModel;

            RulesViewModel.UpdateView += UpdateView;
            ProxyClient.CallbackRefresh += RefreshRulesCallback;
            DataContext = RulesViewModel;
            
            RestoreUserSettings();
        }

        /// <summary>
        /// Persists the visibility, order and size of the columns, then detaches each handler
        /// attached by the constructor and RestoreUserSettings, and disposes the view model's
        /// DeferredAction. After this the view no longer reacts to grid input, view-model updates
        /// or proxy refreshes.
        /// </summary>
        public void SaveUserSettings()
        {
            RegistryServices.SetValue(Enums.RegValue.RulesColumnsVisibility, UiServices.RetrieveColumnsVisibility(m_ContextMenuDictionary));
            RegistryServices.SetValue(Enums.RegValue.RulesColumnsOrder, UiServices.RetrieveColumnsOrder(DataGrid));
            RegistryServices.SetValue(Enums.RegValue.RulesColumnsSize, UiServices.RetrieveColumnsSize(DataGrid));

            DataGrid.SelectionChanged -= DataGridSelectionChanged;
            DataGrid.PreviewMouseDoubleClick -= DataGridPreviewMouseDoubleClick;
            DataGrid.PreviewKeyDown -= DataGridPreviewKeyDown;

            ProxyClient.CallbackRefresh -= RefreshRulesCallback;
            RulesViewModel.UpdateView -= UpdateView;
            RulesViewModel.DeferredAction.Dispose();
        }

        /// <summary>
        /// Column Header Context Menu returned on demand
        /// </summary>
        public ContextMenu HeaderContextMenu
        {
            get
            {
                // The menu is created once and the same instance is returned on later reads, with
                // its Opened handler already attached.
                if (m_HeaderContextMenu == null)
                {
                    m_HeaderContextMenu = new ContextMenu();

                    foreach (string key in m_ContextMenuDictionary.Keys)
                    {
                        var menuItem = new MenuItem { Header = key };
                        menuItem.Click += ColumnHeaderClick;

                        m_HeaderContextMenu.Items.Add(menuItem);

                        // A separator follows the entry for key 795, which RestoreUserSettings
                        // stores as '0'.
                        if (key == Lang.Items["795"])
                        {
                            m_HeaderContextMenu.Items.Add(new Separator());
                        }

                        // ID can't be disabled
                        if (key == Lang.Items["701"])
                        {
                            menuItem.IsEnabled = false;
                        }
                    }

                    m_HeaderContextMenu.Opened += ColumnHeaderContextMenuOpened;
                }

                return m_HeaderContextMenu;
            }
        }

        private void RestoreUserSettings()
        {
            string value = RegistryServices.GetValue(Enums.RegValue.RulesColumnsVisibility) ?? "111011110111110000";

            // A stored string of any length other than 18 is replaced by the default, so value[0]
            // to value[17] below cannot go out of range.
            if (value.Length != 18)
            {
                value = "111011110111110000";
            }

            // The first key is fixed at '0' and takes no character from the string. The other 18
            // keys take value[0] to value[17] in order, so with the default pattern key 701 gets
            // '1' and key 714, at value[3], gets '0'.
            m_ContextMenuDictionary.Add(Lang.Items["795"], '0');
            m_ContextMenuDictionary.Add(Lang.Items["701"], value[0]);
            m_ContextMenuDictionary.Add(Lang.Items["702"], value[1]);
            m_ContextMenuDictionary.Add(Lang.Items["703"], value[2]);
            m_ContextMenuDictionary.Add(Lang.Items["714"], value[3]);
            m_ContextMenuDictionary.Add(Lang.Items["704"], value[4]);
            m_ContextMenuDictionary.Add(Lang.Items["705"], value[5]);
            m_ContextMenuDictionary.Add(Lang.Items["706"], value[6]);
            m_ContextMenuDictionary.Add(Lang.Items["707"], value[7]);
            m_ContextMenuDictionary.Add(Lang.Items["708"], value[8]);
            m_ContextMenuDictionary.Add(Lang.Items["709"], value[9]);
            m_ContextMenuDictionary.Add(Lang.Items["711"], value[10]);
            m_ContextMenuDictionary.Add(Lang.Items["710"], value[11]);
            m_ContextMenuDictionary.Add(Lang.Items["712"], value[12]);
            m_ContextMenuDictionary.Add(Lang.Items["713"], value[13]);
            m_ContextMenuDictionary.Add(Lang.Items["640"], value[14]);
            m_ContextMenuDictionary.Add(Lang.Items["641"], value[15]);
            m_ContextMenuDictionary.Add(Lang.Items["621"], value[16]);
            m_ContextMenuDictionary.Add(Lang.Items["050"], value[17]);

            // Visibility is applied first. Order and size receive the raw registry value, which
            // may be null when nothing was saved.
            UiServices.RestoreColumnsVisibilityOnDataGrid(DataGrid, m_ContextMenuDictionary);
            UiServices.RestoreColumnsOrderOnDataGrid(DataGrid, RegistryServices.GetValue(Enums.RegValue.RulesColumnsOrder));
            UiServices.RestoreColumnsSizeOnDataGrid(DataGrid, RegistryServices.GetValue(Enums.RegValue.RulesColumnsSize));

            DataGrid.SelectionChanged += DataGridSelectionChanged;
            DataGrid.PreviewMouseDoubleClick += DataGridPreviewMouseDoubleClick;
            DataGrid.PreviewKeyDown += DataGridPreviewKeyDown;
        }

        /// <summary>
        /// Refresh the rules on the UI thread
        /// (Thread Safe)
        /// </summary>
        /// <param name="parameter">Integer</param>
        private void RefreshRulesCallback(int parameter)
        {
            // Dispatcher.Invoke runs Refresh(false) synchronously on the UI thread, so the calling
            // thread waits until the refresh returns.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                RulesViewModel.Refresh(false);
            }));
        }

        /// <summary>
        /// Get selected items
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">SelectionChangedEventArgs</param>
        private void DataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Builds a new list on every selection change and drops any selected item that is not
            // a RuleData.
            RulesViewModel.SelectedItems = DataGrid.SelectedItems.OfType<RuleData>().ToList();
        }

        /// <summary>
        /// Set correct data context to rule data grid context menu
        /// to apply the correct rule action on it
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void RowContextMenuOpened(object sender, RoutedEventArgs e)
        {
            ((ContextMenu)sender).DataContext = RulesViewModel;
        }

        /// <summary>
        /// Check Header Context Menu on open
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ColumnHeaderContextMenuOpened(object sender, RoutedEventArgs e)
        {
            if (!(sender is ContextMenu contextMenu))
            {
                return;
            }

            // OfType skips separators. Every menu header is a dictionary key because the menu was
            // built from those keys, so the lookup finds a match. Items marked '1' are checked;
            // items marked '0' are left as they are.
            foreach (MenuItem menuItem in contextMenu.Items.OfType<MenuItem>().Where(menuItem => m_ContextMenuDictionary[menuItem.Header.ToString()] == '1'))
            {
                menuItem.IsChecked = true;
            }
        }

        /// <summary>
        /// Show or hide column, calculate and store column visibility in dictionary.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">RoutedEventArgs</param>
        private void ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            UiServices.SetVisibilityOnDataGridColumn(DataGrid, m_ContextMenuDictionary, (MenuItem)sender);
        }

        /// <summary>
        /// Delete rule
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">KeyEventArgs</param>
        private void DataGridKeyUp(object sender, KeyEventArgs e)
        {
            // Only Delete is acted on; other keys do nothing and the event is not marked handled.
            switch (e.Key)
            {
                case Key.Delete:
                    RulesViewModel.DeleteRule();
                    break;
            }
        }

        /// <summary>
        /// Modify rule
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

            // Unlike the Enter key path, this does not check how many rows are selected before
            // calling ModifyRule.
            RulesViewModel.ModifyRule();
        }

        /// <summary>
        /// Modify rule - same behaviour when pressing 'Enter' key
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">KeyEventArgs</param>
        private void DataGridPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            // The event is marked handled before the selection check, so Enter never reaches the
            // grid's own handling, even when zero or several rows are selected. Only a single
            // selection goes on to ModifyRule.
            e.Handled = true;

            if (DataGrid.SelectedItems.Count != 1)
            {
                return;
            }

            RulesViewModel.ModifyRule();
        }
        
        private void UpdateView(int parameter)
        {
            // 0 selects every row, 1 copies the grid's Items count to the view model, and 2
            // scrolls to the top unless RuleItems is empty; any other value is ignored.
            switch (parameter)
            {
                case 0:
                    DataGrid.SelectAll();
                    break;
                case 1:
                    RulesViewModel.ItemsCount = DataGrid.Items.Count;
                    break;
                case 2:
                    if (!RulesViewModel.RuleItems.Any())
                    {
                        break;
                    }
                    
                    ScrollViewer scrollViewer = GetVisualChild<ScrollViewer>(DataGrid);
                    if (scrollViewer != null)
                    {
                        scrollViewer.ScrollToTop();
                    }
                    break;
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that tests each child before its descendants and
        /// stops at the first match. It returns null when no T exists, for example when the grid
        /// has no visual children yet.
        /// </summary>
        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default;

            var numVisuals = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < numVisuals; i++)
            {
                var visual = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = visual as T;

                if (child == null)
                {
                    child = GetVisualChild<T>(visual);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }

        private IRulesViewModel RulesViewModel { get; set; }
    }
}
