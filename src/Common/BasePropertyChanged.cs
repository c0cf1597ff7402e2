using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WindowsFirewallControl.Common
{
    /// <summary>
    /// Raises PropertyChanged for the named property, or for the caller when no name is given.
    /// </summary>
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
