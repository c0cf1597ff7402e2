/*
 * Wraps one RuleData for a notification view. It offers read-only display strings built from the
 * rule, an editable copy of its name, ports, addresses, protocol, direction and profiles, and
 * validation through IDataErrorInfo. Construction starts a background check of the program's
 * Authenticode signature, and until it completes Signed reads "...". The edit fields fall back to
 * the rule's own values until the user types over them. The protocol flags and the direction flags
 * each behave as a group, where setting one to true clears the others. Refresh re-raises change
 * notices for the derived and edited properties so bindings re-read them and validation runs
 * again.
 */
using System.ComponentModel;
using System.IO;
using System.Windows.Media.Imaging;
using WindowsFirewallControl.Model;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.Validations;
using Extract=WindowsFirewallControl.Utils.Extract;
namespace WindowsFirewallControl.Proxy
{
    public class NotificationData : TabBase,IDataErrorInfo
    {
        private RuleData m_RuleData;
        private BitmapSource m_ProgramIcon;
        /// <summary>
        /// Placeholder shown until CheckCertificateCompleted replaces it with the result of the
        /// signature check.
        /// </summary>
        private string m_Signed = "...";
        public NotificationData(RuleData ruleData)
        {
            RuleData = ruleData;
         
            // CheckCertificate runs on a worker thread and reads m_RuleData.Program, so RuleData
            // is assigned before the worker starts.
            using (var bw = new BackgroundWorker())
            {
                bw.WorkerSupportsCancellation = true;
                bw.RunWorkerCompleted += CheckCertificateCompleted;
                bw.DoWork += CheckCertificate;
                bw.RunWorkerAsync();
            }
            IsAvailable = Manager.Instance.IsAvailable;
        }

        public RuleData RuleData
        {
            get { return m_RuleData; }
            set
            {
                if (m_RuleData == value)
                    return;
                m_RuleData = value;
                OnPropertyChanged("RuleData");
            }
        }

        public string ProgramFileName { get { return Path.GetFileName(m_RuleData.Program); } }

        public BitmapSource ProgramIcon
        {
            get
            {
                // The icon is extracted on first read and cached. A null result is not cached, so
                // the next read tries again.
                return m_ProgramIcon ?? (m_ProgramIcon = Extract.Icon(m_RuleData.Program));
            }
        }

        /// <summary>
        /// Shows as Name (ProcessId), so a rule named setup with process id 42 gives setup (42).
        /// </summary>
        public string ProgramToolTip { get { return string.Format("{0} ({1})", m_RuleData.Name, m_RuleData.ProcessId); } }
        /// <summary>
        /// Address and port are joined by " : ", so addresses * and ports 80 read "* : 80".
        /// </summary>
        public string Source { get { return string.Format("{0} : {1}", m_RuleData.LocalAddresses, m_RuleData.LocalPorts); } }
        public string Remote { get { return string.Format("{0} : {1}", m_RuleData.RemoteAddresses, m_RuleData.RemotePorts); } }
        public string Protocol { get { return m_RuleData.Protocol; } }

        public string Signed { get { return m_Signed; } }

        private bool m_IsEditing;
        public bool IsEditing
        {
            get { return m_IsEditing; }
            set
            {
                if(m_IsEditing==value)
                    return;

                m_IsEditing = value;
                OnPropertyChanged("IsEditing");
                // Refresh makes bindings re-read the edit fields, so the indexer re-validates them
                // now that validation has been switched on or off.
                Refresh();
            }
        }
        
        private string m_EditName;
        public string EditName
        {
            get
            {
                // Built on first read as Name (Protocol-Out), so app with TCP gives app (TCP-Out),
                // and the matching protocol flag is selected. A protocol other than TCP, UDP or
                // ICMPv4 selects no flag.
                if (m_EditName == null)
                {
                    // The field is assigned before the switch because ProtocolTcp and the other
                    // flags call Refresh, which reads EditName again. With the cache already
                    // filled, that read returns at once instead of rebuilding.
                    m_EditName = string.Format("{0} ({1}-Out)", m_RuleData.Name, m_RuleData.Protocol);
                    switch (m_RuleData.Protocol)
                    {
                        case "TCP":
                            ProtocolTcp = true;
                            break;
                        case "UDP":
                            ProtocolUdp = true;
                            break;
                        case "ICMPv4":
                            ProtocolIcmp = true;
                            break;
                    }
                }
                return m_EditName;

            }
            set
            {
                if (m_EditName == value)
                    return;
                m_EditName = value;
                OnPropertyChanged("EditName");
            }
        }

        private string m_EditLocalPorts;
        public string EditLocalPorts
        {
            // A null override shows the rule's own value, so setting null reverts to it. The
            // equality check in the setter compares the override, not the shown value.
            get { return m_EditLocalPorts ?? m_RuleData.LocalPorts; }
            set
            {
                if(m_EditLocalPorts==value)
                    return;
                m_EditLocalPorts=value;
                OnPropertyChanged("EditLocalPorts");
            }
        }

        private string m_EditRemotePorts;
        public string EditRemotePorts
        {
            get { return m_EditRemotePorts ?? m_RuleData.RemotePorts; }
            set
            {
                if(m_EditRemotePorts==value)
                    return;
                m_EditRemotePorts=value;
                OnPropertyChanged("EditRemotePorts");
            }
        }

        private string m_EditRemoteAddresses;
        public string EditRemoteAddresses
        {
            get { return m_EditRemoteAddresses ?? m_RuleData.RemoteAddresses; }
            set
            {
                if(m_EditRemoteAddresses==value)
                    return;
                m_EditRemoteAddresses=value;
                OnPropertyChanged("EditRemoteAddresses");
            }
        }

        private string m_EditProtocol;
        public string EditProtocol
        {
            // Unlike the other edit fields, this one has no fallback to the rule; it stays null
            // until set.
            get { return m_EditProtocol;  }
            set
            {
                if (m_EditProtocol == value)
                    return;
                
                m_EditProtocol = value;
                OnPropertyChanged("EditProtocol");
            }
        }


        private bool m_ProtocolAny;
        public bool ProtocolAny
        {
            get { return m_ProtocolAny; }
            set
            {
                // Refuses any change while Any is the only protocol flag set, so once something is
                // chosen the group cannot end with nothing selected.
                if (m_ProtocolAny && !m_ProtocolTcp && !m_ProtocolUdp && !m_ProtocolIcmp)
                    return;

                // The field is set before the others are cleared. When Any becomes true while Tcp
                // was alone, ProtocolTcp = false then sees Any set, passes its guard and clears.
                // Each nested setter raises its own notices and calls Refresh, so one click
                // refreshes several times.
                m_ProtocolAny = value;
                OnPropertyChanged("ProtocolAny");

                if (m_ProtocolAny)
                {
                    ProtocolTcp = false;
                    ProtocolUdp = false;
                    ProtocolIcmp = false;
                }
                Refresh();
            }
        }

        private bool m_ProtocolTcp;
        public bool ProtocolTcp
        {
            get { return m_ProtocolTcp; }
            set
            {
                if (m_ProtocolTcp && !m_ProtocolAny && !m_ProtocolUdp && !m_ProtocolIcmp)
                    return;

                m_ProtocolTcp = value;
                OnPropertyChanged("ProtocolTcp");

                if (m_ProtocolTcp)
                {
                    ProtocolAny = false;
                    ProtocolUdp = false;
                    ProtocolIcmp = false;
                }
                Refresh();
            }
        }

        private bool m_ProtocolUdp;
        public bool ProtocolUdp
        {
            get { return m_ProtocolUdp; }
            set
            {
                if (m_ProtocolUdp && !m_ProtocolAny && !m_ProtocolTcp && !m_ProtocolIcmp)
                    return;
                m_ProtocolUdp = value;
                OnPropertyChanged("ProtocolUdp");

                if (m_ProtocolUdp)
                {
                    ProtocolAny = false;
                    ProtocolTcp = false;
                    ProtocolIcmp = false;
                }
                Refresh();
            }
        }

        private bool m_ProtocolIcmp;
        public bool ProtocolIcmp
        {
            get { return m_ProtocolIcmp; }
            set
            {
                if (m_ProtocolIcmp && !m_ProtocolAny && !m_ProtocolTcp && !m_ProtocolUdp)
                    return;

                m_ProtocolIcmp = value;
                OnPropertyChanged("ProtocolIcmp");

                if (m_ProtocolIcmp)
                {
                    ProtocolAny = false;
                    ProtocolTcp = false;
                    ProtocolUdp = false;
                }
                Refresh();
            }
        }
        /// <summary>
        /// Ports apply only when neither Any nor ICMP is chosen. With no protocol flag set, this is
        /// true.
        /// </summary>
        public bool IsPortEnabled { get { return !m_ProtocolAny && !m_ProtocolIcmp; } }
        /// <summary>
        /// An exact, case-sensitive match on the rule's protocol, not on the edited protocol flags.
        /// </summary>
        public bool IsIcmpVisible { get { return m_RuleData.Protocol == "ICMPv4"; } }

        private bool m_IsInbound;
        public bool IsInbound
        {
            get { return m_IsInbound; }
            set
            {
                // Same one-of-three pattern as the protocol flags, but without Refresh. The sole
                // selected direction cannot be cleared, and choosing one clears the other two.
                if (m_IsInbound && !m_IsOutbound && !m_IsBothWays)
                    return;

                m_IsInbound = value;
                OnPropertyChanged("IsInbound");

                if (m_IsInbound)
                {
                    IsOutbound = false;
                    IsBothWays = false;
                }
            }
        }

        private bool m_IsOutbound;
        public bool IsOutbound
        {
            get { return m_IsOutbound; }
            set
            {
                if (m_IsOutbound && !m_IsInbound && !m_IsBothWays)
                    return;

                m_IsOutbound = value;
                OnPropertyChanged("IsOutbound");

                if (m_IsOutbound)
                {
                    IsInbound = false;
                    IsBothWays = false;
                }
            }
        }

        private bool m_IsBothWays;
        public bool IsBothWays
        {
            get { return m_IsBothWays; }
            set
            {
                if (m_IsBothWays && !m_IsInbound && !m_IsOutbound)
                    return;

                m_IsBothWays = value;
                OnPropertyChanged("IsBothWays");

                if (m_IsBothWays)
                {
                    IsInbound = false;
                    IsOutbound = false;
                }
            }
        }

        bool m_IsDomain;
        bool m_IsPrivate;
        bool m_IsPublic;

        public bool IsDomain
        {
            get { return m_IsDomain; }
            set
            {
                // These three only forbid clearing the last selected profile. Unlike the direction
                // flags they may be combined, and nothing here writes them to Manager.
                if (m_IsDomain && !m_IsPrivate && !m_IsPublic)
                    return;
                m_IsDomain = value;
                OnPropertyChanged("IsDomain");
            }
        }

        public bool IsPrivate
        {
            get { return m_IsPrivate; }
            set
            {
                if (!m_IsDomain && m_IsPrivate && !m_IsPublic)
                    return;
                m_IsPrivate = value;
                OnPropertyChanged("IsPrivate");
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
                OnPropertyChanged("IsPublic");
            }
        }

        /// <summary>
        /// Runs on the worker thread. Its result becomes the Signed text through ToString in
        /// CheckCertificateCompleted.
        /// </summary>
        private void CheckCertificate(object sender, DoWorkEventArgs e)
        {
            e.Result = AuthenticodeTools.CheckIfSigned(m_RuleData.Program);
        }

        private void CheckCertificateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_Signed = e.Result.ToString();
            OnPropertyChanged("Signed");
        }

        public void Refresh()
        {
            // Source and Remote read through RuleData, so they are refreshed here along with the
            // edit fields. Signed, ProgramIcon and the tooltip are not refreshed.
            OnPropertyChanged("IsPortEnabled");
            OnPropertyChanged("EditName");
            OnPropertyChanged("EditLocalPorts");
            OnPropertyChanged("EditRemotePorts");
            OnPropertyChanged("EditRemoteAddresses");
            OnPropertyChanged("Source");
            OnPropertyChanged("Remote");
        }

        public string Error { get { return null; } }
        /// <summary>
        /// Validation runs only while IsEditing; otherwise every property is valid. A null return
        /// means no error. Empty ports and addresses count as valid, and ports are not checked when
        /// IsPortEnabled is false, so with ICMP selected any text in EditLocalPorts passes.
        /// </summary>
        public string this[string propertyName]
        {
            get {
                string error = null;

                if (IsEditing)
                {
                    if (propertyName == "EditName" && string.IsNullOrEmpty(EditName))
                    {
                        error = Lang.Items["920"];
                    }
                    if (propertyName == "EditLocalPorts")
                    {
                        // The early return gives back error, which is still null here because
                        // propertyName is not EditName.
                        if(string.IsNullOrEmpty(EditLocalPorts) || !IsPortEnabled)
                            return error;

                        error = RuleValidation.ValidatePorts(EditLocalPorts);
                    }
                    if (propertyName == "EditRemotePorts")
                    {
                        if (string.IsNullOrEmpty(EditRemotePorts) || !IsPortEnabled)
                            return error;
                        
                        error = RuleValidation.ValidatePorts(EditRemotePorts);
                    }
                    if (propertyName == "EditRemoteAddresses")
                    {
                        if(string.IsNullOrEmpty(EditRemoteAddresses))
                            return error;

                        error = RuleValidation.ValidateRemoteAddresses(EditRemoteAddresses);
                    }
                }
                return error;
            }
        }
    }
}
