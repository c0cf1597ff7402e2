/*
 * A Window base class that raises PropertyChanged for its brush, background colour text and
 * extended column width, so bindings in derived windows follow each change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace WindowsFirewallControl.Utils
{
    /// <summary>
    /// Window with property change notice, the user's colour and the width of its extended column.
    /// </summary>
    public class WindowBase : Window, INotifyPropertyChanged
    {
        private SolidColorBrush m_Color;
        private string m_BackgroundColor;
        /// <summary>
        /// An absolute width of 80 device-independent pixels until it is set.
        /// </summary>
        private GridLength m_ExtendedWidth = new GridLength(80);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass none. Each
        /// setter raises the notice even if the new value equals the old one.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SolidColorBrush Color
        {
            get => m_Color;
            set { m_Color = value; OnPropertyChanged(); }
        }

        public string BackgroundColor
        {
            get => m_BackgroundColor;
            set { m_BackgroundColor = value; OnPropertyChanged(); }
        }

        public GridLength ExtendedWidth
        {
            get => m_ExtendedWidth;
            set { m_ExtendedWidth = value; OnPropertyChanged(); }
        }
    }
}
