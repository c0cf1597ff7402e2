/*
 * Describes one tab: its name and selection state notify on every set, while the icon text and
 * view model are built on first read from the byte index fixed at construction and then cached.
 */
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Interfaces;

namespace WindowsFirewallControl.Model
{
    internal class TabItem : BasePropertyChanged, ITabItem
    {
        private readonly byte m_IconIndex;

        private bool m_IsSelected;
        private string m_TabName;

        private ITabViewModel m_Tab;
        private string m_TabIcon;

        internal TabItem(string tabName, byte iconIndex, int helpPage)
        {
            m_IconIndex = iconIndex;

            TabName = tabName;
            HelpPage = helpPage;
        }

        public bool IsSelected
        {
            get => m_IsSelected;

            set
            {
                m_IsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string TabName
        {
            get => m_TabName;

            set
            {
                m_TabName = value;
                OnPropertyChanged(nameof(TabName));
            }
        }

        public string TabIcon => m_TabIcon ?? (m_TabIcon = TabFactory.GetIcon(m_IconIndex));

        public int HelpPage { get; }

        /// <summary>
        /// The first read builds the view model through TabFactory and keeps it, so the same
        /// instance is returned afterwards; an unknown index leaves it null and is looked up again
        /// on every read.
        /// </summary>
        public ITabViewModel Tab => (m_Tab ?? (m_Tab = TabFactory.GetViewModel(m_IconIndex)));
    }
}
