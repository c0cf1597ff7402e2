using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using WindowsFirewallControl.Utils;
using System.Runtime.CompilerServices;

namespace WindowsFirewallControl.Services
{
    public class UiServices
    {
        /// <summary>
        /// Column headers must be TextBlocks or the cast throws. Only '0' hides a column; any other
        /// flag leaves the column as it is.
        /// </summary>
        public static void RestoreColumnsVisibilityOnDataGrid(DataGrid dataGrid, Dictionary<string, char> contextMenuDictionary)
        {
            foreach (var kvp in contextMenuDictionary)
            {
                var dataGridHeader = dataGrid.Columns.FirstOrDefault(x => ((TextBlock)x.Header).Text == kvp.Key);

                if (dataGridHeader != null && kvp.Value == '0')
                {
                    dataGridHeader.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Reads the apostrophe-separated list written by RetrieveColumnsOrder. Entry i becomes
        /// column i's DisplayIndex, e.g. "2'0'1". Non-numeric entries are skipped. More entries
        /// than columns throw.
        /// </summary>
        public static void RestoreColumnsOrderOnDataGrid(DataGrid dataGrid, string collection)
        {
            if (collection == null)
            {
                return;
            }

            var orders = collection.Split('\'');

            for (var i = 0; i < orders.Length; i++)
            {
                int index;

                if (int.TryParse(orders[i], out index))
                {
                    dataGrid.Columns[i].DisplayIndex = index;
                }
            }
        }

        /// <summary>
        /// Entry i is column i's width in whole pixels, as RetrieveColumnsSize wrote it.
        /// </summary>
        public static void RestoreColumnsSizeOnDataGrid(DataGrid dataGrid, string collection)
        {
            if (collection == null)
            {
                return;
            }

            var sizes = collection.Split('\'');

            for (var i = 0; i < sizes.Length; i++)
            {
                int size;

                if (int.TryParse(sizes[i], out size))
                {
                    dataGrid.Columns[i].Width = size;
                }
            }
        }

        /// <summary>
        /// The menu item titled with translation 795 resets sorting instead of naming a column. The
        /// dictionary is updated along with the column so RetrieveColumnsVisibility saves the
        /// change.
        /// </summary>
        public static void SetVisibilityOnDataGridColumn(DataGrid dataGrid, Dictionary<string, char> contextMenuDictionary, MenuItem menuItem)
        {
            if (menuItem!.Header!.ToString()!.Equals(TranslationService.GetValue("795")))
            {
                RemoveSortOnDataGrid(dataGrid);

                return;
            }

            var dataGridColumn = dataGrid.Columns.FirstOrDefault(x => ((TextBlock)x.Header).Text == menuItem.Header.ToString());

            if (dataGridColumn == null) return;

            // Cambiamos la visibilidad de la columna
            if (menuItem.IsChecked)
            {
                dataGridColumn.Visibility = Visibility.Hidden;
                contextMenuDictionary[menuItem.Header.ToString()] = '0';
                menuItem.IsChecked = false;
            }
            else
            {
                dataGridColumn.Visibility = Visibility.Visible;
                contextMenuDictionary[menuItem.Header.ToString()] = '1';
                menuItem.IsChecked = true;
            }
        }

        /* Quitar ordenacion de las columnas */
        private static void RemoveSortOnDataGrid(DataGrid dataGrid)
        {
            //Obtenemos la vista default del datagrid y la ordenación de dicha vista
            var dataView = CollectionViewSource.GetDefaultView(dataGrid.ItemsSource) ?? dataGrid.Items;

            // With no sort present, the else branch sorts by the first column and then recurses to
            // clear it. Either way the grid ends with no sort and no arrows. The grid needs at
            // least one column. Without an ItemsSource there is no default view, and the grid's
            // own Items, which the else branch sorts, are read instead.
            if(dataView is { SortDescriptions.Count: > 0 })
            {
                dataView.SortDescriptions.Clear();

                foreach (var column in dataGrid.Columns)
                {
                    column.SortDirection = null;
                }
            }
            else
            {
                //Obtenemos la columna que ordenaremos
                var col = dataGrid.Columns[0];

                // Aplicamos el sort en el datagrid
                dataGrid.Items.SortDescriptions.Add(new SortDescription(col.SortMemberPath, ListSortDirection.Ascending));

                //Creamos una flecha de ordenamiento en la interfaz del datagrid
                col.SortDirection = ListSortDirection.Ascending;

                RemoveSortOnDataGrid(dataGrid);
            }
        }

        /// <summary>
        /// Joins the flags in enumeration order and drops the first two. For example, 1,1,0,1 gives
        /// "01". Fewer than two entries makes Substring throw.
        /// </summary>
        public static string RetrieveColumnsVisibility(Dictionary<string, char> dictionary)
        {
            return string.Join("", dictionary.Values).Substring(2);
        }

        public static string RetrieveColumnsOrder(DataGrid dataGrid)
        {
            return string.Join("'", dataGrid.Columns.Select(x => x.DisplayIndex));
        }

        public static string RetrieveColumnsSize(DataGrid dataGrid)
        {
            // Widths are rounded to whole pixels, so 120.6 is saved as "121".
            return string.Join("'", dataGrid.Columns.Select(x => (int)Math.Round(x.ActualWidth)));
        }

        /// <summary>
        /// Walks up the visual tree to the nearest cell or column header. A header, or no match at
        /// all, returns false, so double-clicking a header doesn't count.
        /// </summary>
        public static bool IsDoubleClickOnDataGridCell(DependencyObject dependencyObject)
        {
            while (dependencyObject != null && !(
                dependencyObject is DataGridCell ||
                dependencyObject is DataGridColumnHeader))
            {
                dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
            }

            if (dependencyObject == null)
            {
                return false;
            }

            return dependencyObject is DataGridCell;
        }

    }
}
