/*
 * Rules panel view that exposes its data grid and a view update taking an integer.
 */
using System.Windows.Controls;

namespace WindowsFirewallControl.Interfaces
{
    public interface IRulesPanelView
    {
        DataGrid DataGridContainer { get; }

        void UpdateView(int parameter);
    }
}
