/*
 * Tab content control that only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace WindowsFirewallControl.UserControls.MainPanel {
    public partial class TabShield : UserControl {
        public TabShield() {
            InitializeComponent();
        }
    }
}
