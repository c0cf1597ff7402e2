/*
 * Keeps the rules tab's direction and network-profile check boxes in step with the shared Manager
 * settings. The constructor reads Manager.Instance.Direction and the location reported by the
 * proxy client, and turns each into flags. After that, setting a flag writes the combined choice
 * back to Manager.Instance. The direction flags are read as one choice, and only a flag turning
 * true updates Manager. The three profile flags can be combined freely: GetCurrentProfileType
 * folds them into one Location value, and a guard keeps the last selected profile from being
 * cleared.
 */
using System.Diagnostics.CodeAnalysis;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Model
{
    public class TabRules : TabBase
    {
        public TabRules()
        {
            TabImage = 13;
            TabName = Lang.Items["400"];

            // The direction flags are set through their backing fields, so building the tab does
            // not write the direction back to Manager.
            RuleDirection direction = Manager.Instance.Direction;

            switch (direction)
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

            // Unlike direction, the profile flags are set through their public setters, so each
            // assignment below also writes Manager.Instance.Location. For DomainPrivate, Location
            // is first set to Domain and then to DomainPrivate.
            Location location = Manager.Instance.ProxyClient.GetLocation();

            switch (location)
            {
                case Location.Domain:
                    IsDomain = true;
                    break;
                case Location.Private:
                    IsPrivate = true;
                    break;
                case Location.DomainPrivate:
                    IsDomain = true;
                    IsPrivate = true;
                    break;
                case Location.Public:
                    IsPublic = true;
                    break;
                case Location.DomainPublic:
                    IsDomain = true;
                    IsPublic = true;
                    break;
                case Location.PrivatePublic:
                    IsPrivate = true;
                    IsPublic = true;
                    break;
                case Location.All:
                    IsDomain = true;
                    IsPrivate = true;
                    IsPublic = true;
                    break;
            }
            IsAvailable = Manager.Instance.IsAvailable;
        }

        private bool m_IsOutbound;
        public bool IsOutbound
        {
            get { return m_IsOutbound; }
            // Only a change to true moves Manager's direction. Clearing this flag leaves
            // Manager.Instance.Direction untouched, and nothing here clears the other two flags.
            set
            {
                if (m_IsOutbound != value)
                {
                    m_IsOutbound=value;
                    if(m_IsOutbound)
                        Manager.Instance.Direction = RuleDirection.Out;
                }
            }
        }
        private bool m_IsInbound;
        public bool IsInbound
        {
            get { return m_IsInbound; }
            set
            {
                if (m_IsInbound != value)
                {
                    m_IsInbound = value;
                    if (m_IsInbound)
                        Manager.Instance.Direction = RuleDirection.In;
                }
            }
        }
        private bool m_IsBothWays;
        public bool IsBothWays
        {
            get { return m_IsBothWays; }
            set {
                if (m_IsBothWays != value)
                {
                    m_IsBothWays = value;
                    if (m_IsBothWays)
                        Manager.Instance.Direction = RuleDirection.BothWays;
                }
            }
        }

        bool m_IsDomain;
        bool m_IsPrivate;
        bool m_IsPublic;

        public bool IsDomain
        {
            get { return m_IsDomain; }
            // The early return refuses to change Domain while it is the only profile selected, so
            // at least one profile stays on. For example, with only Domain set, IsDomain = false
            // is ignored and Location stays Domain.
            set
            {
                if (m_IsDomain && !m_IsPrivate && !m_IsPublic)
                    return;
                m_IsDomain = value;
                Manager.Instance.Location = GetCurrentProfileType(IsDomain, IsPrivate, IsPublic);
            }
        }

        /// <summary>
        /// Same guard as IsDomain, applied when Private is the only profile selected.
        /// </summary>
        public bool IsPrivate
        {
            get { return m_IsPrivate; }
            set
            {
                if (!m_IsDomain && m_IsPrivate && !m_IsPublic)
                    return;
                m_IsPrivate = value;
                Manager.Instance.Location=GetCurrentProfileType(IsDomain,IsPrivate,IsPublic);
            }
        }

        public bool IsPublic
        {
            get { return m_IsPublic; }
            set
            {
                if (!m_IsDomain && !m_IsPrivate && m_IsPublic)
                    return;
                m_IsPublic = value;
                Manager.Instance.Location = GetCurrentProfileType(IsDomain, IsPrivate, IsPublic);
            }
        }

        /// <summary>
        /// Maps the three flags to a Location. A null argument counts as unchecked because only ==
        /// true is tested. For example, domain true, private false and public true reach the
        /// DomainPublic branch. If none is true, no branch matches and the initial All is returned.
        /// </summary>
        private static Location GetCurrentProfileType(bool? domainCheckBox, bool? privateCheckBox, bool? publicCheckBox)
        {
            Location location = Location.All;

            if (domainCheckBox == true && privateCheckBox == true && publicCheckBox == true)
            {
                location = Location.All;
            }
            else if (domainCheckBox == true && privateCheckBox != true && publicCheckBox != true)
            {
                location = Location.Domain;
            }
            else if (domainCheckBox != true && privateCheckBox == true && publicCheckBox != true)
            {
                location = Location.Private;
            }
            else if (domainCheckBox == true && privateCheckBox == true && publicCheckBox != true)
            {
                location = Location.DomainPrivate;
            }
            else if (domainCheckBox != true && privateCheckBox != true && publicCheckBox == true)
            {
                location = Location.Public;
            }
            else if (domainCheckBox == true && privateCheckBox != true && publicCheckBox == true)
            {
                location = Location.DomainPublic;
            }
            else if (domainCheckBox != true && privateCheckBox == true && publicCheckBox == true)
            {
                location = Location.PrivatePublic;
            }
            return location;
        }
    }
}
