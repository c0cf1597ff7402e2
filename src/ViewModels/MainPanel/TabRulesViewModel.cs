/*
 * Binds rule direction and network location choices to the shared Manager. The constructor copies
 * the current direction and location into private flags. Direction setters write back only when a
 * flag becomes true, and location setters rebuild one Location from the three flags and assign it
 * to Manager. Action buttons pass a string code to ActionCommand, which dispatches to Manager's
 * policy operations.
 */
using System.Windows.Input;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using Location = WindowsFirewallControl.Enums.Location;

namespace WindowsFirewallControl.ViewModels.MainPanel
{
    internal class TabRulesViewModel : BaseViewModel, ITabViewModel
    {
        /// <summary>
        /// Opens help page 22 through Manager; the command is created once per view model.
        /// </summary>
        public ICommand HelpCommand { get; } = new RelayCommand(() => Manager.Instance.OpenHelpFile(22));

        /// <summary>
        /// Direction flags act as one choice: the constructor sets at most one of them from
        /// Manager.Instance.Direction.
        /// </summary>
        private bool m_IsOutbound;
        private bool m_IsInbound;
        private bool m_IsBothWays;

        private bool m_IsDomain;
        private bool m_IsPrivate;
        private bool m_IsPublic;

        private RelayCommand<string> m_ActionCommand;

        internal TabRulesViewModel()
        {
            IsAvailable = Manager.Instance.IsAvailable;

            switch (Manager.Instance.Direction)
            {
                case RuleDirection.Out:
                    m_IsOutbound = true;
                    break;
                case RuleDirection.In:
                    m_IsInbound = true;
                    break;
                case RuleDirection.BothWays:
                    m_IsBothWays = true;
                    break;
            }

            // Location is read from the proxy client here, while the setters write to
            // Manager.Instance.Location; a combined value sets each flag it covers, e.g.
            // DomainPublic sets Domain and Public and leaves Private false.
            switch (Manager.Instance.ProxyClient.GetLocation())
            {
                case Location.All:
                    m_IsDomain = true;
                    m_IsPrivate = true;
                    m_IsPublic = true;
                    break;
                case Location.Domain:
                    m_IsDomain = true;
                    break;
                case Location.Private:
                    m_IsPrivate = true;
                    break;
                case Location.DomainPrivate:
                    m_IsDomain = true;
                    m_IsPrivate = true;
                    break;
                case Location.Public:
                    m_IsPublic = true;
                    break;
                case Location.DomainPublic:
                    m_IsDomain = true;
                    m_IsPublic = true;
                    break;
                case Location.PrivatePublic:
                    m_IsPrivate = true;
                    m_IsPublic = true;
                    break;
            }
        }

        public bool IsOutbound
        {
            get => m_IsOutbound;

            set
            {
                // Setting false only updates the field; Manager.Instance.Direction changes only
                // when a flag becomes true.
                if (m_IsOutbound == value)
                    return;

                m_IsOutbound = value;

                if (m_IsOutbound)
                    Manager.Instance.Direction = RuleDirection.Out;
            }
        }

        public bool IsInbound
        {
            get => m_IsInbound;

            set
            {
                if (m_IsInbound == value)
                    return;

                m_IsInbound = value;

                if (m_IsInbound)
                    Manager.Instance.Direction = RuleDirection.In;
            }
        }

        public bool IsBothWays
        {
            get => m_IsBothWays;

            set
            {
                if (m_IsBothWays == value)
                    return;

                m_IsBothWays = value;

                if (m_IsBothWays)
                    Manager.Instance.Direction = RuleDirection.BothWays;
            }
        }

        public bool IsDomain
        {
            get => m_IsDomain;

            set
            {
                // While Domain is the only flag set, any assignment is ignored so the location
                // never becomes empty; e.g. Domain alone, set to false, leaves Domain true and
                // Manager unchanged. Otherwise the value is stored and the combined Location is
                // pushed to Manager, even if it did not change.
                if (m_IsDomain && (!m_IsPrivate) && (!m_IsPublic))
                    return;

                m_IsDomain = value;
                Manager.Instance.Location = GetCurrentLocation();
            }
        }

        public bool IsPrivate
        {
            get => m_IsPrivate;

            set
            {
                // Same guard for Private: ignored while Private is the only flag set.
                if ((!m_IsDomain) && m_IsPrivate && (!m_IsPublic))
                    return;

                m_IsPrivate = value;
                Manager.Instance.Location = GetCurrentLocation();
            }
        }

        public bool IsPublic
        {
            get => m_IsPublic;

            set
            {
                // Same guard for Public.
                if ((!m_IsDomain) && (!m_IsPrivate) && m_IsPublic)
                    return;

                m_IsPublic = value;
                Manager.Instance.Location = GetCurrentLocation();
            }
        }

        public ICommand ActionCommand
        {
            get
            {
                // Built on first read and reused afterwards.
                if (m_ActionCommand == null)
                {
                    m_ActionCommand = new RelayCommand<string>(x => ExecuteActionCommand(x));
                }

                return m_ActionCommand;
            }
        }

        /// <summary>
        /// Checks each combination of the three flags to pick one of seven Location values; all
        /// three false matches no branch and falls through to the initial All. For example, Domain
        /// true, Private false and Public true give DomainPublic.
        /// </summary>
        private Location GetCurrentLocation()
        {
            Location result = Location.All;

            if (m_IsDomain && m_IsPrivate && m_IsPublic)
            {
                result = Location.All;
            }
            else if (m_IsDomain && (!m_IsPrivate) && (!m_IsPublic))
            {
                result = Location.Domain;
            }
            else if ((!m_IsDomain) && m_IsPrivate && (!m_IsPublic))
            {
                result = Location.Private;
            }
            else if (m_IsDomain && m_IsPrivate && (!m_IsPublic))
            {
                result = Location.DomainPrivate;
            }
            else if ((!m_IsDomain) && (!m_IsPrivate) && m_IsPublic)
            {
                result = Location.Public;
            }
            else if (m_IsDomain && (!m_IsPrivate) && m_IsPublic)
            {
                result = Location.DomainPublic;
            }
            else if ((!m_IsDomain) && m_IsPrivate && m_IsPublic)
            {
                result = Location.PrivatePublic;
            }

            return result;
        }

        /// <summary>
        /// Passes the main panel view from Manager's view manager to whichever Manager operation
        /// the string code selects.
        /// </summary>
        private static void ExecuteActionCommand(string parameter)
        {
            WindowsFirewallControl.Views.MainPanel view = Manager.Instance.ViewManager.MainPanel;

            switch (parameter)
            {
                case "1":
                    Manager.Instance.ImportPolicy(view);
                    break;
                case "2":
                    Manager.Instance.ExportPolicy(view);
                    break;
                case "3":
                    Manager.Instance.RestorePolicy(view);
                    break;
                // Any code other than "1", "2" or "3", including null, restores the recommended
                // rules.
                default:
                    Manager.Instance.RestoreRecommendedRules(view);
                    break;
            }
        }
    }
}
