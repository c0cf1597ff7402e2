/*
 * Hosts the firewall rules grid, relaying keyboard, mouse, combo box and menu input to an
 * IRulesPanelViewModel and saving the grid's layout and filters in the registry. The constructor
 * wires the view model and the refresh callback, builds the column dictionary and restores layout
 * in Initialize, and only then asks for the first refresh. m_ContextMenuDictionary is shared
 * state: Initialize fills it from the registry, the header menu reads and updates it, and
 * OnClosing writes it back. Event handlers attached in Initialize are detached again in OnClosing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.ViewModels;

namespace WindowsFirewallControl.Views
{
    public partial class RulesPanel : WindowBase, IRulesPanelView
    {
        /// <summary>
        /// Built lazily by the HeaderContextMenu getter and reused after that.
        /// </summary>
        private ContextMenu m_HeaderContextMenu;
        /// <summary>
        /// Maps each translated column header to '1' (visible or checked) or '0'; the same keys
        /// become the header menu's items.
        /// </summary>
        private readonly Dictionary<String, Char> m_ContextMenuDictionary = new Dictionary<String, Char>();

        public RulesPanel()
        {
            // UpdateView is handed to the view model so it can ask for grid-only actions by number
            // (see UpdateView).
            ViewModel = new RulesViewModel {View = this, UpdateView = UpdateView};
            DataContext = ViewModel;

            // Pushed refreshes may come from another thread; RefreshRulesCallback marshals them to
            // the UI thread, and OnClosing unsubscribes so a closed window gets no more calls.
            ProxyClient.CallbackRefresh += RefreshRulesCallback;

            InitializeComponent();

            // Must run after InitializeComponent, because it touches DataGrid and the combo boxes
            // created from the XAML.
            Initialize();

            Title = App.ApplicationName + " - " + TranslationService.GetValue("006");
            // Runs after Initialize so the first load uses the Display and Filter values restored
            // from the registry.
            ViewModel.Refresh(false);
        }

        protected override void OnContentRendered(EventArgs e)
        {
            SearchBox.Focus();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Escape, F5 and F1 are checked independently of the Control branch, so each still
            // reaches base.OnKeyDown.
            if (e.Key == Key.Escape)
            {
                Close();
            }

            if (e.Key == Key.F5)
            {
                ViewModel.Refresh(false);
            }

            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.F:
                        SearchBox.Focus();
                        break;

                    // Ctrl+Tab is marked handled and returns early, so focus does not also move to
                    // the next control and base.OnKeyDown is skipped.
                    case Key.Tab:
                        Manager.Instance.ViewManager.OpenConnectionsPanel();
                        e.Handled = true;
                        return;

                    case Key.R:
                        ViewModel.Refresh(false);
                        break;
                }
            }

            if (e.Key == Key.F1)
            {
                Manager.Instance.OpenHelpFile(29);
            }

            base.OnKeyDown(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The view model is notified first, before the layout is saved and the handlers are
            // removed.
            ViewModel.OnClosing();

            // Clears the manager's reference so a later request creates a new panel instead of
            // reusing this closed one.
            Manager.Instance.ViewManager.RulesPanel = null;

            // Visibility is saved from the dictionary, while order and width are read from the
            // live DataGrid columns.
            RegistryServices.SetValue(RegValue.RulesColumnsVisibility, UiServices.RetrieveColumnsVisibility(m_ContextMenuDictionary));
            RegistryServices.SetValue(RegValue.RulesColumnsOrder, UiServices.RetrieveColumnsOrder(DataGrid));
            RegistryServices.SetValue(RegValue.RulesColumnsSize, UiServices.RetrieveColumnsSize(DataGrid));
            RegistryServices.SetValue(RegValue.RulesDisplay, RulesDisplayComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
            RegistryServices.SetValue(RegValue.RulesFilter, RulesFilterComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));

            WindowPlacement.SavePosition(this, RegValue.PlacementRulesPanel);

            // Detaching the handlers stops later selection or grid events from reaching a view
            // model that has shut down.
            RulesDisplayComboBox.SelectionChanged -= ComboBoxSelectionChanged;
            RulesFilterComboBox.SelectionChanged -= ComboBoxSelectionChanged;
            DataGrid.SelectionChanged -= DataGridSelectionChanged;
            DataGrid.PreviewMouseDoubleClick -= DataGridPreviewDoubleClick;
            DataGrid.PreviewKeyDown -= DataGridPreviewKeyDown;
            DataGrid.MouseLeftButtonDown -= DataGridMouseLeftButtonDown;

            ProxyClient.CallbackRefresh -= RefreshRulesCallback;

            // DeferredAction may never have been created, hence the null check before Dispose.
            if (ViewModel.DeferredAction != null)
            {
                ViewModel.DeferredAction.Dispose();
            }
        }

        public IRulesPanelViewModel ViewModel { get; }

        public DataGrid DataGridContainer
        {
            get { return DataGrid; }
        }

        public ContextMenu HeaderContextMenu
        {
            get
            {
                // The menu is built only once, so headers are read from the dictionary as it stood
                // on first access.
                if (m_HeaderContextMenu == null)
                {
                    m_HeaderContextMenu = new ContextMenu();

                    // Items follow the dictionary's enumeration order, and each click goes through
                    // ColumnHeaderClick.
                    foreach (String header in m_ContextMenuDictionary.Keys)
                    {
                        var menuItem = new MenuItem {Header = header};
                        menuItem.Click += ColumnHeaderClick;
                        m_HeaderContextMenu.Items.Add(menuItem);

                        // A separator is placed right after the freeze item, which
                        // ColumnHeaderClick treats as a toggle rather than a column.
                        if (header == TranslationService.GetValue("642"))
                        {
                            m_HeaderContextMenu.Items.Add(new Separator());
                        }

                        // This column's item is disabled, so its visibility cannot be switched
                        // from the menu.
                        if (header == TranslationService.GetValue("701"))
                        {
                            menuItem.IsEnabled = false;
                        }
                    }

                    // Check marks are set on each opening from the dictionary rather than stored
                    // on the items.
                    m_HeaderContextMenu.Opened += ColumnHeaderContextMenuOpened;
                }

                return m_HeaderContextMenu;
            }
        }

        /// <summary>
        /// Parameter 0 selects all rows, 1 sets the count of rows shown and 2 scrolls to the top.
        /// Any other value does nothing.
        /// </summary>
        public void UpdateView(Int32 parameter)
        {
            switch (parameter)
            {
                case 0:
                    DataGrid.SelectAll();
                    break;

                case 1:
                    ViewModel.ItemsCount = DataGrid.Items.Count;
                    break;

                case 2:
                    // Scrolling is skipped on an empty list; when the grid's ScrollViewer is not
                    // found, nothing happens.
                    if (ViewModel.RuleItems.Any())
                    {
                        var scroller = GetVisualChild<ScrollViewer>(DataGrid);
                        if (scroller != null)
                        {
                            scroller.ScrollToTop();
                        }
                    }
                    break;
            }
        }

        private void RefreshRulesCallback(Int32 input)
        {
            // Invoke is synchronous, so the calling thread waits until the refresh has run on the
            // UI thread; the input value is not used.
            Application.Current.Dispatcher.Invoke(() => ViewModel.Refresh(false));
        }

        private void Initialize()
        {
            WindowPlacement.RestorePosition(this, RegValue.PlacementRulesPanel);

            // The fallback mask is used when the registry value is missing or not exactly 18
            // characters; character i holds the visibility of the i-th column entry added below.
            String columnsVisibility = RegistryServices.GetValue(RegValue.RulesColumnsVisibility) ?? "111011110111110000";
            if (columnsVisibility.Length != 18)
            {
                columnsVisibility = "111011110111110000";
            }

            // The first two entries do not read the mask and start at '0'. Dictionary.Add throws
            // if two translations are the same text, so all headers must differ.
            m_ContextMenuDictionary.Add(TranslationService.GetValue("795"), '0');
            m_ContextMenuDictionary.Add(TranslationService.GetValue("642"), '0');
            // Example: with the default mask, index 3 is '0', so the column keyed by "714" starts
            // hidden, while index 0 is '1'.
            m_ContextMenuDictionary.Add(TranslationService.GetValue("701"), columnsVisibility[0]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("702"), columnsVisibility[1]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("703"), columnsVisibility[2]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("714"), columnsVisibility[3]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("704"), columnsVisibility[4]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("705"), columnsVisibility[5]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("706"), columnsVisibility[6]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("707"), columnsVisibility[7]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("708"), columnsVisibility[8]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("709"), columnsVisibility[9]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("711"), columnsVisibility[10]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("710"), columnsVisibility[11]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("712"), columnsVisibility[12]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("713"), columnsVisibility[13]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("640"), columnsVisibility[14]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("641"), columnsVisibility[15]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("621"), columnsVisibility[16]);
            m_ContextMenuDictionary.Add(TranslationService.GetValue("050"), columnsVisibility[17]);

            // The freeze flag has a registry value of its own; when it is "1", the first column is
            // frozen and the freeze item starts checked.
            if (RegistryServices.GetValue(RegValue.RulesColumnsFreeze) == "1")
            {
                DataGrid.FrozenColumnCount = 1;
                m_ContextMenuDictionary[TranslationService.GetValue("642")] = '1';
            }

            // Visibility is restored before order and size, both of which are read from saved
            // registry strings.
            UiServices.RestoreColumnsVisibilityOnDataGrid(DataGrid, m_ContextMenuDictionary);
            UiServices.RestoreColumnsOrderOnDataGrid(DataGrid, RegistryServices.GetValue(RegValue.RulesColumnsOrder));
            UiServices.RestoreColumnsSizeOnDataGrid(DataGrid, RegistryServices.GetValue(RegValue.RulesColumnsSize));

            // Convert.ToInt32 turns a missing (null) value into 0, selecting the first entry; a
            // non-numeric string throws.
            RulesDisplayComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.RulesDisplay));
            RulesFilterComboBox.SelectedIndex = Convert.ToInt32(RegistryServices.GetValue(RegValue.RulesFilter));
            // A null sender copies the selections into the view model without the refresh that the
            // constructor does later.
            ComboBoxSelectionChanged(null, null);

            // Subscribed only after the indices are set, so restoring them above does not start a
            // refresh.
            RulesDisplayComboBox.SelectionChanged += ComboBoxSelectionChanged;
            RulesFilterComboBox.SelectionChanged += ComboBoxSelectionChanged;
            DataGrid.SelectionChanged += DataGridSelectionChanged;
            DataGrid.PreviewMouseDoubleClick += DataGridPreviewDoubleClick;
            DataGrid.PreviewKeyDown += DataGridPreviewKeyDown;
            DataGrid.MouseLeftButtonDown += DataGridMouseLeftButtonDown;

            ActiveHeaderContextMenu.ContextMenu = HeaderContextMenu;
        }

        private void ActiveHeaderContextMenuClick(Object sender, RoutedEventArgs e)
        {
            // Opens the header menu from a click, not only from a right-click.
            ActiveHeaderContextMenu.ContextMenu.IsOpen = true;
        }

        private void DataGridSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Copies the selection as a new list each time, keeping only RuleData items.
            ViewModel.SelectedItems = DataGrid.SelectedItems.OfType<RuleData>().ToList();
        }

        private void DataGridPreviewDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            // Start editing rule when user double-click on a DataGridCell (not on the column header)
            if (UiServices.IsDoubleClickOnDataGridCell((DependencyObject) e.OriginalSource))
            {
                ViewModel.ModifyRule();
            }
        }

        private void DataGridPreviewKeyDown(Object sender, KeyEventArgs e)
        {
            // Keys other than Enter are left to the grid's default handling.
            if (e.Key != Key.Return)
            {
                return;
            }

            // The Enter key is handled here, we want to start editing rule instead.
            e.Handled = true;

            // With several rules or none selected, Enter is still swallowed but nothing is edited.
            if (DataGrid.SelectedItems.Count == 1)
            {
                // Start editing rule
                ViewModel.ModifyRule();
            }
        }

        private void DataGridMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            if (element != null)
            {
                // Clicks on elements bound to a rule belong to a row and keep the grid's own
                // selection behaviour.
                if (element.DataContext is RuleData)
                {
                    // Expected behavior
                    return;
                }

                // Unselect all when user clicks somewhere else
                DataGrid.UnselectAll();
            }
        }

        private void DataGridKeyUp(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Deleting acts on the view model's selection, which DataGridSelectionChanged
                // keeps in step with the grid.
                ViewModel.DeleteRule();
            }
        }

        private void RowContextMenuOpened(Object sender, RoutedEventArgs e)
        {
            // The DataContext is assigned when the ContextMenu is opened.
            var contextMenu = (ContextMenu) sender;
            // Replaces the DataContext the menu would otherwise carry, such as a row's RuleData,
            // so its bindings resolve against the view model.
            contextMenu.DataContext = ViewModel;
        }

        private void ColumnHeaderContextMenuOpened(Object sender, RoutedEventArgs e)
        {
            var contextMenu = sender as ContextMenu;
            if (contextMenu == null)
            {
                return;
            }

            // Items only get checked here, never unchecked; unchecking is done by
            // ColumnHeaderClick and by the column visibility helper.
            foreach (MenuItem menuItem in contextMenu.Items.OfType<MenuItem>().Where(menuItem => m_ContextMenuDictionary[menuItem.Header.ToString()] == '1'))
            {
                // Check MenuItem based on the configuration (previously saved)
                menuItem.IsChecked = true;
            }
        }

        private void ColumnHeaderClick(Object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            // The freeze item's check mark is flipped by hand, and the new state is saved straight
            // to the registry, apart from the column visibility string. The dictionary follows it,
            // so the menu shows the mark as it is when it opens again.
            if (menuItem.Header.ToString().Equals(TranslationService.GetValue("642")))
            {
                if (menuItem.IsChecked)
                {
                    menuItem.IsChecked = false;
                    m_ContextMenuDictionary[menuItem.Header.ToString()] = '0';
                    DataGrid.FrozenColumnCount = 0;
                    RegistryServices.SetValue(RegValue.RulesColumnsFreeze, "0");
                }
                else
                {
                    menuItem.IsChecked = true;
                    m_ContextMenuDictionary[menuItem.Header.ToString()] = '1';
                    DataGrid.FrozenColumnCount = 1;
                    RegistryServices.SetValue(RegValue.RulesColumnsFreeze, "1");
                }

                return;
            }

            // Every other header item changes a column's visibility through the shared dictionary.
            UiServices.SetVisibilityOnDataGridColumn(DataGrid, m_ContextMenuDictionary, menuItem);
        }

        private void ComboBoxSelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            // Indices 0 to 2 map one-to-one; any other index, such as -1 with no selection, leaves
            // Display unchanged.
            switch (RulesDisplayComboBox.SelectedIndex)
            {
                case 0:
                    ViewModel.Display = 0;
                    break;

                case 1:
                    ViewModel.Display = 1;
                    break;

                case 2:
                    ViewModel.Display = 2;
                    break;
            }

            // Filter takes indices 0 to 3 the same way; other values keep the previous filter.
            switch (RulesFilterComboBox.SelectedIndex)
            {
                case 0:
                    ViewModel.Filter = 0;
                    break;

                case 1:
                    ViewModel.Filter = 1;
                    break;

                case 2:
                    ViewModel.Filter = 2;
                    break;

                case 3:
                    ViewModel.Filter = 3;
                    break;
            }

            // Prevent initialization execution
            if (sender == null)
            {
                return;
            }

            // Passes true, unlike the other refresh calls, when a user changes either combo box.
            ViewModel.Refresh(true);
        }

        private static T GetVisualChild<T>(DependencyObject parent) where T : Visual
        {
            T child = default(T);

            // Searches depth-first and returns the first T it finds, or null (default) when the
            // subtree holds none.
            Int32 numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (Int32 i = 0; i < numVisuals; i++)
            {
                var v = (Visual) VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    // Descends into a child that is not a T before moving on to its next sibling.
                    child = GetVisualChild<T>(v);
                }

                if (child != null)
                {
                    break;
                }
            }

            return child;
        }
    }
}
