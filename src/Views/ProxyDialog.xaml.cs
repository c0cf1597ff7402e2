using System.Windows;
using WindowsFirewallControl.Update;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Views
{
    /// <summary>
    /// Edits the update check's proxy settings; OK writes them back into the ProxyData it was
    /// given, Cancel leaves it unchanged.
    /// </summary>
    internal partial class ProxyDialog : DialogBase
    {
        private readonly ProxyData m_ProxyData;

        internal ProxyDialog(ProxyData proxyData)
        {
            m_ProxyData = proxyData;
            InitializeComponent();

            ProxyEnabledCheckBox.IsChecked = proxyData.IsProxyEnabled;
            AddressTextBox.Text = proxyData.Address;
            UsernameTextBox.Text = proxyData.Username;
            ProxyPasswordBox.Password = proxyData.Password;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            m_ProxyData.IsProxyEnabled = ProxyEnabledCheckBox.IsChecked == true;
            m_ProxyData.Address = AddressTextBox.Text;
            m_ProxyData.Username = UsernameTextBox.Text;
            m_ProxyData.Password = ProxyPasswordBox.Password;
            Close();
        }
    }
}
