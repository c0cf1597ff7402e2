/*
 * Holds one firewall rule's fields as text for binding, and raises PropertyChanged for each
 * property whose value actually changes. Every field except Guid is a string, including values
 * such as ProcessId, Enabled and TimeGenerated, so nothing is parsed or checked here. Setters
 * compare with the string != operator, so assigning an equal string, or null over null, raises
 * nothing.
 */
using System;
using System.ComponentModel;

namespace WindowsFirewallControl.Proxy
{
    /// <summary>
    /// NotificationData reads Program, Name, Protocol, the address and port fields, and ProcessId
    /// from this class to build its display and edit values.
    /// </summary>
    public class RuleData : INotifyPropertyChanged
    {
        /// <summary>
        /// Each property below follows the same pattern: a private field, a getter that returns it,
        /// and a setter that stores and notifies only on change. The comparison is ordinal and
        /// case-sensitive, so allow and Allow count as different and raise a notice.
        /// </summary>
        string m_Action;
        public string Action
        {
            get { return m_Action; }
            set
            {
                if (m_Action != value)
                {
                    m_Action = value;
                    OnPropertyChanged("Action");
                }
            }
        }

        string m_EdgeTraversal;
        public string EdgeTraversal
        {
            get { return m_EdgeTraversal; }
            set
            {
                if (m_EdgeTraversal != value)
                {
                    m_EdgeTraversal = value;
                    OnPropertyChanged("EdgeTraversal");
                }
            }
        }

        string m_Description;
        public string Description
        {
            get { return m_Description; }
            set
            {
                if (m_Description != value)
                {
                    m_Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }


        /// <summary>
        /// Kept as text. The RuleDirection enum is not applied here, and no particular value is
        /// required.
        /// </summary>
        string m_Direction;
        public string Direction
        {
            get { return m_Direction; }
            set
            {
                if (m_Direction != value)
                {
                    m_Direction = value;
                    OnPropertyChanged("Direction");
                }
            }
        }

        /// <summary>
        /// Enabled is a string, not a bool, so bindings see whatever text was assigned.
        /// </summary>
        string m_Enabled;
        public string Enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        string m_Group;
        public string Group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != value)
                {
                    m_Group = value;
                    OnPropertyChanged("Group");
                }
            }
        }

        /// <summary>
        /// ICMP types and codes are kept as one string and not split into parts.
        /// </summary>
        string m_IcmpTypesAndCodes;
        public string IcmpTypesAndCodes
        {
            get { return m_IcmpTypesAndCodes; }
            set
            {
                if (m_IcmpTypesAndCodes != value)
                {
                    m_IcmpTypesAndCodes = value;
                    OnPropertyChanged("IcmpTypesAndCodes");
                }
            }
        }

        string m_InterfaceTypes;
        public string InterfaceTypes
        {
            get { return m_InterfaceTypes; }
            set
            {
                if (m_InterfaceTypes != value)
                {
                    m_InterfaceTypes = value;
                    OnPropertyChanged("InterfaceTypes");
                }
            }
        }


        /// <summary>
        /// Ports and addresses are stored exactly as assigned. NotificationData validates its
        /// edited copies of these values, not these fields.
        /// </summary>
        string m_LocalPorts;
        public string LocalPorts
        {
            get { return m_LocalPorts; }
            set
            {
                if (m_LocalPorts != value)
                {
                    m_LocalPorts = value;
                    OnPropertyChanged("LocalPorts");
                }
            }
        }

        string m_LocalAddresses;
        public string LocalAddresses
        {
            get { return m_LocalAddresses; }
            set
            {
                if (m_LocalAddresses != value)
                {
                    m_LocalAddresses = value;
                    OnPropertyChanged("LocalAddresses");
                }
            }
        }

        string m_Location;
        public string Location
        {
            get { return m_Location; }
            set
            {
                if (m_Location != value)
                {
                    m_Location = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        string m_Name;
        public string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != value)
                {
                    m_Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// NotificationData matches this against the exact strings TCP, UDP and ICMPv4, so a
        /// different case such as tcp selects no protocol flag there.
        /// </summary>
        string m_Protocol;
        public string Protocol
        {
            get { return m_Protocol; }
            set
            {
                if (m_Protocol != value)
                {
                    m_Protocol = value;
                    OnPropertyChanged("Protocol");
                }
            }
        }

        string m_RemoteAddresses;
        public string RemoteAddresses
        {
            get { return m_RemoteAddresses; }
            set
            {
                if (m_RemoteAddresses != value)
                {
                    m_RemoteAddresses = value;
                    OnPropertyChanged("RemoteAddresses");
                }
            }
        }

        string m_RemotePorts;
        public string RemotePorts
        {
            get { return m_RemotePorts; }
            set
            {
                if (m_RemotePorts != value)
                {
                    m_RemotePorts = value;
                    OnPropertyChanged("RemotePorts");
                }
            }
        }

        string m_ServiceName;
        public string ServiceName
        {
            get { return m_ServiceName; }
            set
            {
                if (m_ServiceName != value)
                {
                    m_ServiceName = value;
                    OnPropertyChanged("ServiceName");
                }
            }
        }

        /// <summary>
        /// Stored as text, not a number. It appears only inside the tooltip built by
        /// NotificationData.
        /// </summary>
        string m_ProcessId;
        public string ProcessId
        {
            get { return m_ProcessId; }
            set
            {
                if (m_ProcessId != value)
                {
                    m_ProcessId = value;
                    OnPropertyChanged("ProcessId");
                }
            }
        }

        /// <summary>
        /// A file path from which NotificationData takes the file name, extracts the icon and
        /// checks the signature. A change made after a NotificationData is built is not reflected
        /// in its cached icon or its Signed text.
        /// </summary>
        string m_Program;
        public string Program
        {
            get { return m_Program; }
            set
            {
                if (m_Program != value)
                {
                    m_Program = value;
                    OnPropertyChanged("Program");
                }
            }
        }

        /// <summary>
        /// The only auto-property; assigning it raises no PropertyChanged.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Stored as text with no date parsing, so its format is whatever the caller supplies.
        /// </summary>
        string m_TimeGenerated;
        public string TimeGenerated
        {
            get { return m_TimeGenerated; }
            set
            {
                if (m_TimeGenerated != value)
                {
                    m_TimeGenerated = value;
                    OnPropertyChanged("TimeGenerated");
                }
            }
        }

                /// <summary>
        /// merr event the ndryshueshme ne prona
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// funksioni qe perdoret per ngritjen e eventit te merr nevoja ne prone
        /// </summary>
        /// <param name="propertyName">emri i pemes ku eshte ngritur eventi</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Raising is skipped when there are no subscribers. Because the method is virtual, a
            // subclass can override how notices are raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
