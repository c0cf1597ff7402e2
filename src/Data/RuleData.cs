/*
 * Holds one rule or connection as plain settable properties. Only Action, Enabled, Group,
 * IsInvalid and IsDuplicate raise PropertyChanged, so bound views are told of changes to those
 * five alone; changes to any other property are not announced.
 */
using System;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl.Data
{
    /// <summary>
    /// One firewall rule or logged connection, with typed fields. Protocol is the IANA number
    /// (256 any), Location the profile bit flags (int.MaxValue all), and EdgeTraversal the
    /// firewall's value (3 defer to user). The service sends and receives it over WCF.
    /// </summary>
    public class RuleData : BasePropertyChanged
    {
        /// <summary>
        /// Backing fields of the five properties that notify.
        /// </summary>
        private RuleAction m_Action;
        private RuleEnabled m_Enabled;
        private string m_Group;
        private bool m_IsInvalid;
        private bool m_IsDuplicate;

        public Guid Guid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Program { get; set; }
        public string ServiceName { get; set; }
        public RuleDirection Direction { get; set; }
        /// <summary>
        /// Besides 256 (any), the notification list offers 6 TCP, 17 UDP and 1 ICMPv4.
        /// </summary>
        public int Protocol { get; set; }
        public string LocalPorts { get; set; }
        public string RemotePorts { get; set; }
        public string LocalAddresses { get; set; }
        public string RemoteAddresses { get; set; }
        public string IcmpTypesAndCodes { get; set; }
        public string InterfaceTypes { get; set; }
        /// <summary>
        /// Flags add up: 1 domain plus 2 private gives 3, a rule for those two profiles.
        /// </summary>
        public int Location { get; set; }
        public int EdgeTraversal { get; set; }
        public int ProcessId { get; set; }
        public DateTime TimeGenerated { get; set; }
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// ToggleRule saves Action and Enabled exactly as they are set here.
        /// </summary>
        public RuleAction Action
        {
            get => m_Action;
            set { m_Action = value; OnPropertyChanged(); }
        }

        public RuleEnabled Enabled
        {
            get => m_Enabled;
            set { m_Enabled = value; OnPropertyChanged(); }
        }

        public string Group
        {
            get => m_Group;
            set { m_Group = value; OnPropertyChanged(); }
        }

        public bool IsInvalid
        {
            get => m_IsInvalid;
            set { m_IsInvalid = value; OnPropertyChanged(); }
        }

        public bool IsDuplicate
        {
            get => m_IsDuplicate;
            set { m_IsDuplicate = value; OnPropertyChanged(); }
        }
    }
}
