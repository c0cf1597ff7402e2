namespace WindowsFirewallControl.Common
{
    /// <summary>
    /// State every view model shares. The colours are brush strings ("#RRGGBB") that the views'
    /// bindings convert, so a view model holds no WPF type.
    /// </summary>
    public class BaseViewModel : BasePropertyChanged
    {
        private string m_BackgroundColor;
        private string m_ForegroundColor;
        private bool m_IsAvailable = true;
        private bool m_IsActivated;

        public string BackgroundColor
        {
            get => m_BackgroundColor;
            set { m_BackgroundColor = value; OnPropertyChanged(); }
        }

        public string ForegroundColor
        {
            get => m_ForegroundColor;
            set { m_ForegroundColor = value; OnPropertyChanged(); }
        }

        public bool IsAvailable
        {
            get => m_IsAvailable;
            set { m_IsAvailable = value; OnPropertyChanged(); }
        }

        public virtual bool IsActivated
        {
            get => m_IsActivated;
            set { m_IsActivated = value; OnPropertyChanged(); }
        }
    }
}
