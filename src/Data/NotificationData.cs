/*
 * View model for one connection notification, built from a RuleData. It formats the rule's
 * program, endpoints and protocol for display and holds editable copies of the name, ports, remote
 * addresses, protocol, direction and network profiles. The constructor starts a BackgroundWorker
 * that looks up the parent process and the program's signature off the calling thread. Its
 * completion handler stores both strings and raises change notifications for Signed and
 * ParentProcess. Turning IsEditing on seeds the edit fields from the rule, and the IDataErrorInfo
 * indexer validates those fields only while editing.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Validations;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;

namespace WindowsFirewallControl.Data
{
    public class NotificationData : BaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// This placeholder is shown until the background signature check finishes.
        /// </summary>
        private string m_Signed = "...";
        private int m_ProtocolIndex;
        /// <summary>
        /// Starts at 1 for the first occurrence. The Count setter raises a notification even when
        /// the value is unchanged.
        /// </summary>
        private int m_Count = 1;
        private byte m_DirectionIndex;
        private RuleData m_RuleData;
        private BitmapSource m_ProgramIcon;
        private bool m_IsEditing;
        private string m_ParentProcess;
        private string m_EditName;
        private string m_EditLocalPorts;
        private string m_EditRemotePorts;
        private string m_EditRemoteAddresses;
        private int m_EditProtocol;
        private bool m_IsDomain;
        private bool m_IsPrivate;
        private bool m_IsPublic;

        public NotificationData(RuleData ruleData)
        {
            RuleData = ruleData;

            using (var worker = new BackgroundWorker())
            {
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += WorkerDoWork;
                worker.RunWorkerCompleted += WorkerCompleted;
                worker.RunWorkerAsync();
            }

            IsAvailable = Manager.Instance.IsAvailable;
        }

        public RuleData RuleData
        {
            get => m_RuleData;
            set
            {
                if (m_RuleData == value) return;
                m_RuleData = value;
                OnPropertyChanged();
            }
        }

        public string ProgramFileName
        {
            get
            {
                // Any path containing "x86" gets the suffix. For example, C:\Program Files
                // (x86)\App\app.exe gives "app.exe (x86)". The match is case-sensitive.
                return m_RuleData.Program.Contains("x86")
                    ? string.Format("{0} (x86)", Path.GetFileName(m_RuleData.Program))
                    : Path.GetFileName(m_RuleData.Program);
            }
        }

        public BitmapSource ProgramIcon
        {
            // The icon is extracted on first read and cached. A null result is not cached, so
            // extraction is tried again on the next read.
            get { return m_ProgramIcon ?? (m_ProgramIcon = Extract.Icon(m_RuleData.Program)); }
        }

        public string Source
        {
            get { return m_RuleData.LocalAddresses + " : " + m_RuleData.LocalPorts; }
        }

        public string Remote
        {
            get { return m_RuleData.RemoteAddresses + " : " + m_RuleData.RemotePorts; }
        }

        public string Protocol
        {
            get { return RuleServices.GetProtocol(m_RuleData.Protocol); }
        }

        public string Signed
        {
            get { return m_Signed; }
        }

        public string ParentProcess
        {
            get { return m_ParentProcess; }
        }

        public bool IsEditing
        {
            get { return m_IsEditing; }
            set
            {
                if (m_IsEditing == value) return;
                m_IsEditing = value;

                // Port, address and protocol edits are seeded from the rule each time editing
                // starts, so earlier unsaved edits are overwritten; a protocol not in the list
                // becomes any.
                if(m_IsEditing)
                {
                    m_EditLocalPorts = RuleData.LocalPorts;
                    m_EditRemotePorts = RuleData.RemotePorts;
                    m_EditRemoteAddresses = RuleData.RemoteAddresses;
                    ProtocolIndex = Protocols.FirstOrDefault(x => x.Value == RuleData.Protocol).Key;
                }

                OnPropertyChanged();
                Refresh();
            }
        }

        public string EditName
        {
            // Defaults lazily to the rule name followed by the program file name in parentheses.
            // For example, Name "Rule" with Program C:\a\b.exe gives "Rule (b.exe)". Setting null
            // makes the getter rebuild this default.
            get { return m_EditName ?? (m_EditName = m_RuleData.Name + " (" + Path.GetFileName(m_RuleData.Program) + ")"); }
            set
            {
                if (m_EditName == value) return;
                m_EditName = value;
                OnPropertyChanged();
            }
        }

        public string EditLocalPorts
        {
            get { return m_EditLocalPorts; }
            set
            {
                if (m_EditLocalPorts == value) return;
                m_EditLocalPorts = value;
                OnPropertyChanged();
            }
        }

        public string EditRemotePorts
        {
            get { return m_EditRemotePorts; }
            set
            {
                if (m_EditRemotePorts == value) return;
                m_EditRemotePorts = value;
                OnPropertyChanged();
            }
        }

        public string EditRemoteAddresses
        {
            get { return m_EditRemoteAddresses; }
            set
            {
                if (m_EditRemoteAddresses == value) return;
                m_EditRemoteAddresses = value;
                OnPropertyChanged();
            }
        }

        public int EditProtocol
        {
            get { return m_EditProtocol; }
            set
            {
                if (m_EditProtocol == value) return;
                m_EditProtocol = value;
                OnPropertyChanged();
            }
        }

        public RuleDirection EditDirection { get; set; }

        public int ProtocolIndex
        {
            get { return m_ProtocolIndex; }
            set
            {
                m_ProtocolIndex = value;
                // Protocols maps a list index to a protocol number, so this line turns the chosen
                // index into EditProtocol. An index that is not in the dictionary throws
                // KeyNotFoundException.
                EditProtocol = Manager.Instance.Protocols[m_ProtocolIndex];
                OnPropertyChanged();
                // Port fields depend on the protocol index, so their enabled state and their
                // validation must be renotified.
                Refresh();
            }
        }

        public byte DirectionIndex
        {
            get { return m_DirectionIndex; }
            set
            {
                m_DirectionIndex = value;

                // 0, 1 and 2 map to Out, In and BothWays. Any other value is stored but leaves
                // EditDirection unchanged.
                switch (m_DirectionIndex)
                {
                    case 0: EditDirection = RuleDirection.Out;
                        break;

                    case 1: EditDirection = RuleDirection.In;
                        break;

                    case 2: EditDirection = RuleDirection.BothWays;
                        break;
                }

                OnPropertyChanged();
            }
        }

        public bool IsPortEnabled
        {
            // Port edits are allowed only for list indices 1 and 2.
            get { return m_ProtocolIndex == 1 || m_ProtocolIndex == 2; }
        }

        public bool IsDomain
        {
            get { return m_IsDomain; }
            set
            {
                // The three profile setters keep at least one profile selected: a setter returns
                // without changing anything when its own flag is the only one set. For example,
                // with only IsDomain true, setting IsDomain to false is ignored.
                if (m_IsDomain && (!m_IsPrivate && !m_IsPublic)) return;
                m_IsDomain = value;
                OnPropertyChanged();
            }
        }

        public bool IsPrivate
        {
            get { return m_IsPrivate; }
            set
            {
                if (!m_IsDomain && m_IsPrivate && (!m_IsPublic)) return;
                m_IsPrivate = value;
                OnPropertyChanged();
            }
        }

        public bool IsPublic
        {
            get { return m_IsPublic; }
            set
            {
                if (!m_IsDomain && (!m_IsPrivate && m_IsPublic)) return;
                m_IsPublic = value;
                OnPropertyChanged();
            }
        }

        public Dictionary<int, int> Protocols
        {
            get { return Manager.Instance.Protocols; }
        }

        public int Count
        {
            get { return m_Count; }
            set
            {
                m_Count = value;
                OnPropertyChanged();
            }
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread. The parent process is described as "Id - Name" and disposed
            // once read; the text stays empty if no parent process is found.
            var parentProcess = ProcessService.GetParentProcess(m_RuleData.ProcessId);
            var process = string.Empty;

            if (parentProcess != null)
            {
                process = $"{parentProcess.Id} - {parentProcess.ProcessName}";
                parentProcess.Dispose();
            }

            // The out text becomes the value that Signed displays.
            AuthenticodeTools.CheckIfSigned(m_RuleData.Program, out string signed);

            // The order matters: WorkerCompleted reads the signature at index 0 and the process at
            // index 1.
            e.Result = new Collection<object>
            {
                signed,
                process
            };
        }

        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Result is Collection<object> results)
            {
                m_Signed = results[0]?.ToString();
                // The text is wrapped in parentheses, for example "(1234 - explorer)". An empty
                // process gives "()".
                m_ParentProcess = string.Format("({0})", results[1]);
            }

            // These notifications are raised directly because the fields are written without going
            // through setters.
            OnPropertyChanged("Signed");
            OnPropertyChanged("ParentProcess");
        }

        /// <summary>
        /// Raises change events only and recomputes nothing. Bindings reread the display getters
        /// and the edit fields, and validation runs again.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged("IsPortEnabled");
            OnPropertyChanged("EditName");
            OnPropertyChanged("EditLocalPorts");
            OnPropertyChanged("EditRemotePorts");
            OnPropertyChanged("EditRemoteAddresses");
            OnPropertyChanged("Source");
            OnPropertyChanged("Remote");
        }

        public string Error
        {
            // Always null, so only per-property errors are reported, through the indexer.
            get { return null; }
        }

        public string this[string propertyName]
        {
            get
            {
                string result = null;

                // Outside edit mode every property is valid.
                if (IsEditing)
                {
                    // A blank name yields the translated message stored under key 920.
                    if (propertyName == "EditName" && string.IsNullOrWhiteSpace(EditName))
                        result = TranslationService.GetValue("920");

                    if (propertyName == "EditLocalPorts")
                    {
                        // Empty port text is accepted without validation. Any port text is also
                        // accepted while the protocol has ports disabled.
                        if (String.IsNullOrEmpty(EditLocalPorts) || !IsPortEnabled) return result;
                        result = RuleValidation.ValidatePorts(EditLocalPorts);
                    }

                    if (propertyName == "EditRemotePorts")
                    {
                        if (String.IsNullOrEmpty(EditRemotePorts) || !IsPortEnabled) return result;
                        result = RuleValidation.ValidatePorts(EditRemotePorts);
                    }

                    if (propertyName == "EditRemoteAddresses")
                    {
                        // Empty remote addresses are accepted. Otherwise the result comes from
                        // RuleValidation.
                        if (String.IsNullOrEmpty(EditRemoteAddresses)) return result;
                        result = RuleValidation.ValidateRemoteAddresses(EditRemoteAddresses);
                    }
                }

                return result;
            }
        }
    }
}
