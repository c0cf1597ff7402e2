/*
 * A tab's image number, name and availability. Only IsAvailable raises a change notice, so only
 * its later changes reach the view.
 */
using WindowsFirewallControl.Common;

namespace WindowsFirewallControl.Model
{
    public class TabBase:BasePropertyChanged
    { 
        public int TabImage { get; set; }
        public string TabName { get; set; }
        private bool m_IsAvailable;
        /// <summary>
        /// The notice is raised on every set, even when the value is unchanged.
        /// </summary>
        public bool IsAvailable { get { return m_IsAvailable; } set { m_IsAvailable = value; OnPropertyChanged("IsAvailable"); } }
    }
}
