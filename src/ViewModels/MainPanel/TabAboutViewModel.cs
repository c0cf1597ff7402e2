using WindowsFirewallControl.Common;
using WindowsFirewallControl.Proxy;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Model
{
    /// <summary>
    /// Shared base for the tabs and the notification. Only IsAvailable raises change notification;
    /// TabImage and TabName are meant to be set once in the constructor.
    /// </summary>
    public class TabBase:BasePropertyChanged
    { 
        public int TabImage { get; set; }
        public string TabName { get; set; }
        private bool m_IsAvailable;
        public bool IsAvailable { get { return m_IsAvailable; } set { m_IsAvailable = value; OnPropertyChanged("IsAvailable"); } }
    }

    public class TabAbout : TabBase
    {
        public TabAbout()
        {
            TabImage = 15;
            TabName = Lang.Items["600"];
            IsAvailable = Manager.Instance.IsAvailable;
            IsActivated = Manager.Instance.IsActivated;
        }

        /// <summary>
        /// The version text is built on each read, so it follows App.ApplicationVersion without a
        /// change event.
        /// </summary>
        public string Version { get { return string.Format("Windows Firewall Control {0}", App.ApplicationVersion); } }

        private bool m_IsActivated;
        public bool IsActivated { get { return m_IsActivated; } set { m_IsActivated = value; OnPropertyChanged("IsActivated"); } }
    }
}
