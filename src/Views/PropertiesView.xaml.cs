/*
 * Edits a firewall rule in a window. The constructor copies a RuleData into bindable properties
 * and control states, and ApplyClick writes the edited values back into that same RuleData object
 * before passing it on to be modified, created or merged. The window is its own data context, so
 * XAML bindings read the properties below and ask the IDataErrorInfo indexer for errors, while
 * ValidationError counts those errors into CanContinue. Combo box handlers null a field when its
 * first item is chosen and raise PropertyChanged so the indexer rechecks it. Profile and interface
 * type check boxes are turned into the rule's Location bit flags and InterfaceTypes string on
 * apply.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Input;
using System.IO;
using System.Collections.Generic;
using Microsoft.Win32;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;
using WindowsFirewallControl.ViewModels;

namespace WindowsFirewallControl.Views {

    /// <summary>
    /// Interaction logic for PropertiesView.xaml.
    /// </summary>
    public partial class PropertiesView : IDataErrorInfo {

        /// <summary>
        /// Items for the service combo box, exposed through Services; the first item is the
        /// translated empty entry added in the constructor.
        /// </summary>
        private readonly Collection<string> m_Services = new Collection<string>();

        /// <summary>
        /// Maps each installed service's display name to its service name; the combo shows display
        /// names and the rule stores service names.
        /// </summary>
        private readonly Dictionary<string, string> m_ServiceNames = new Dictionary<string, string>(); 

        /// <summary>
        /// The RuleData passed to the constructor; ApplyClick writes into this same instance, so
        /// the caller's object changes too.
        /// </summary>
        private readonly RuleData m_ModifiedRule;

        /// <summary>
        /// Running count of validation errors reported through ValidationError; CanContinue is true
        /// only while it is zero.
        /// </summary>
        private int m_NumberOfErrors;

        private string m_Program;

        private string m_RuleName;

        private string m_Description;

        private string m_Group;

        private string m_LocalAddresses;

        private string m_LocalPorts;

        private string m_RemotePorts;

        private string m_RemoteAddresses;

        /// <summary>
        /// IP protocol number; 256 is what ComboProtocolSelectionChanged stores for the first item.
        /// </summary>
        private int m_Protocol;

        private string m_Service;

        /// <summary>
        /// When true, the indexer skips validating LocalAddresses.
        /// </summary>
        private bool m_IsOverrideLocal;

        private bool m_IsOverrideRemote;

        /// <summary>
        /// Chooses in ApplyClick whether the rule is modified, merged or created, and sets the
        /// window and button texts.
        /// </summary>
        private readonly ViewPurpose m_ViewPurpose;

        public PropertiesView(RuleData ruleData, ViewPurpose viewPurpose) {
            // Set the purpose: Modify changes the rule; Create, Customize and Merge make a new one
            m_ViewPurpose = viewPurpose;

            // XAML bindings resolve against this window, so they read its properties and call the
            // IDataErrorInfo indexer below.
            DataContext = this;

            // Set Title
            if (viewPurpose == ViewPurpose.Modify) {
                Title = TranslationService.GetValue("766");
            } else {
                // Any action other than Allow gets the block title. The new rule keeps the action
                // its caller set.
                Title = ruleData.Action == RuleAction.Allow ? TranslationService.GetValue("757") : TranslationService.GetValue("758");
            }

            // Include empty item
            Services.Add(TranslationService.GetValue("780"));
            // Receives the display name of the service whose service name matches the rule's, so
            // the combo can preselect it.
            string predefinedServiceName = null;
            // Include rest of services
            var services = from r in ServiceController.GetServices()
                           orderby r.DisplayName
                           select r;
            // Dictionary.Add throws ArgumentException if two services share a display name.
            foreach (var service in services) {
                m_ServiceNames.Add(service.DisplayName,service.ServiceName);
            }

            // Fills the combo list from the map and looks for the rule's service, comparing
            // service names without regard to case.
            foreach (KeyValuePair<string, string> keyValuePair in m_ServiceNames) {
                var keyValuePairKey = keyValuePair.Key;
                Services.Add(keyValuePairKey);
                if (ruleData.ServiceName != null && string.Compare(keyValuePair.Value, ruleData.ServiceName, StringComparison.InvariantCultureIgnoreCase) == 0) {
                    predefinedServiceName = keyValuePairKey;
                }
            }

            // Saved before InitializeComponent; ApplyClick writes the edits into this object.
            m_ModifiedRule = ruleData;
            
            // Named controls exist only after this call, so all control setup comes after it;
            // Services is filled before it.
            InitializeComponent();

            if (m_ViewPurpose != ViewPurpose.Modify) {
                // Any purpose other than Modify gets a different translated label on the apply
                // button.
                ApplyButton.Content = TranslationService.GetValue("778");
            }


            // Stablish Application Name
            ComboApplicationName.SelectedIndex = ruleData.Program == null ? 0 : 1;

            // Stablish Service
            if (predefinedServiceName == null) {
                // With no matching service the empty entry is selected, which the service handler
                // turns into a null Service.
                ComboServiceName.SelectedItem = TranslationService.GetValue("780");
            } else {
                ComboServiceName.SelectedItem = predefinedServiceName;
                Service = predefinedServiceName;
            }
            

            // Program
            Program = ruleData.Program;

            // Rule Name
            RuleName = ruleData.Name;

            // Group
            Group = ruleData.Group;

            // Description
            Description = ruleData.Description;

            // Profiles
            if (ruleData.Location == int.MaxValue) {
                // A location of int.MaxValue (all) turns on all three profiles. ComputeProfiles maps
                // three checked boxes back to int.MaxValue.
                CheckBoxDomain.IsChecked = true;
                CheckBoxPrivate.IsChecked = true;
                CheckBoxPublic.IsChecked = true;
            } else {
                // Location is a bit mask: 1 domain, 2 private, 4 public. For example, 6 checks
                // Private and Public and leaves Domain clear.
                CheckBoxDomain.IsChecked = (ruleData.Location & 1) != 0;
                CheckBoxPrivate.IsChecked = (ruleData.Location & 2) != 0;
                CheckBoxPublic.IsChecked = (ruleData.Location & 4) != 0;
            }

            // Direction
            if (ruleData.Direction == RuleDirection.In) {
                // Any direction other than In is shown as Out.
                DirectionIn.IsChecked = true;
            } else {
                DirectionOut.IsChecked = true;
            }

            // LocalPorts
            LocalPorts = ruleData.LocalPorts;
            // A non-null value selects the second item, which enables validation of the text; the
            // handler for that item only raises PropertyChanged.
            if (LocalPorts != null) {
                ComboLocalPorts.SelectedIndex = 1;
            }

            // RemotePorts
            RemotePorts = ruleData.RemotePorts;
            if (RemotePorts != null) {
                ComboRemotePorts.SelectedIndex = 1;
            }

            // LocalAddresses
            LocalAddresses = ruleData.LocalAddresses;
            if (LocalAddresses != null) {
                ComboLocalAddresses.SelectedIndex = 1;
            }

            // RemoteAddresses
            RemoteAddresses = ruleData.RemoteAddresses;
            if (RemoteAddresses != null) {
                ComboRemoteAddresses.SelectedIndex = 1;
            }

            // Protocol
            Protocol = ruleData.Protocol;
            // Maps IP protocol numbers (6 TCP, 17 UDP, 1 ICMPv4, 58 ICMPv6, 2 IGMP, 41 IPv6, 47
            // GRE) to combo indexes. Ports only apply to TCP and UDP, so the port combos are
            // disabled for the rest. If the index changes, ComboProtocolSelectionChanged also
            // runs, and for non-TCP/UDP items it resets the port combos to their first item, which
            // nulls the port values set above.
            switch (Protocol) {
                case 6:
                    ComboProtocol.SelectedIndex = 1;
                    break;
                case 17:
                    ComboProtocol.SelectedIndex = 2;
                    break;
                case 1:
                    ComboProtocol.SelectedIndex = 3;
                    ComboLocalPorts.IsEnabled = false;
                    ComboRemotePorts.IsEnabled = false;
                    break;
                case 58:
                    ComboProtocol.SelectedIndex = 4;
                    ComboLocalPorts.IsEnabled = false;
                    ComboRemotePorts.IsEnabled = false;
                    break;
                case 2:
                    ComboProtocol.SelectedIndex = 5;
                    ComboLocalPorts.IsEnabled = false;
                    ComboRemotePorts.IsEnabled = false;
                    break;
                case 41:
                    ComboProtocol.SelectedIndex = 6;
                    ComboLocalPorts.IsEnabled = false;
                    ComboRemotePorts.IsEnabled = false;
                    break;
                case 47:
                    ComboProtocol.SelectedIndex = 7;
                    ComboLocalPorts.IsEnabled = false;
                    ComboRemotePorts.IsEnabled = false;
                    break;
                default:
                    // Any other number, including 256, shows the first item; if this fires the
                    // protocol handler, Protocol becomes 256.
                    ComboProtocol.SelectedIndex = 0;
                    ComboLocalPorts.IsEnabled = false;
                    ComboRemotePorts.IsEnabled = false;
                    break;
            }

            // Service
            Service = ruleData.ServiceName;

            // Interface Types
            if (ReferenceEquals(ruleData.InterfaceTypes, null) || ruleData.InterfaceTypes.Contains("All")) {
                // A null value or one containing "All" selects all interface types; otherwise each
                // name found by substring check ticks its box.
                AllInterfaceTypes.IsChecked = true;
            } else {
                SpecificInterfaceTypes.IsChecked = true;
                if (ruleData.InterfaceTypes.Contains("Lan")) {
                    CheckBoxLocalAreaNetwork.IsChecked = true;
                }
                if (ruleData.InterfaceTypes.Contains("RemoteAccess")) {
                    CheckBoxRemoteAccess.IsChecked = true;
                }
                if (ruleData.InterfaceTypes.Contains("Wireless")) {
                    CheckBoxWireless.IsChecked = true;
                }
            }

        }

        /// <summary>
        /// Runs once the window handle exists; restores the saved placement from the registry value
        /// for this view and applies the shared color.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            WindowPlacement.RestorePosition(this, RegValue.PlacementProperties);
            Color = Manager.Instance.Color;
        }

        protected override void OnClosing(CancelEventArgs e) {
            // Clears the manager's record of this view so another properties window can be opened,
            // then saves the placement for next time.
            Manager.Instance.ViewManager.IsPropertiesViewOpen = false;
            Manager.Instance.ViewManager.PropertiesView = null;
            WindowPlacement.SavePosition(this, RegValue.PlacementProperties);
            base.OnClosing(e);
        }


        #region Properties

        public Collection<string> Services {
            get { return m_Services; }
        }

        /// <summary>
        /// Read through PropertyChanged, which ValidationError raises after every count change.
        /// </summary>
        public bool CanContinue {
            get {
                return m_NumberOfErrors == 0;
            }
        }

        /// <summary>
        /// Each setter below raises PropertyChanged only when the value really changes; the combo
        /// handlers raise it themselves when the value stays the same but needs rechecking.
        /// </summary>
        public string Program {
            get {
                return m_Program;
            }
            set {
                if (m_Program != value) {
                    m_Program = value;
                    OnPropertyChanged("Program");
                }
            }
        }

        public string RuleName {
            get {
                return m_RuleName;
            }
            set {
                if (m_RuleName != value) {
                    m_RuleName = value;
                    OnPropertyChanged("RuleName");
                }
            }
        }

        public string Description {
            get {
                return m_Description;
            }
            set {
                if (m_Description != value) {
                    m_Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public string Group {
            get {
                return m_Group;
            }
            set {
                if (m_Group != value) {
                    m_Group = value;
                    OnPropertyChanged("Group");
                }
            }
        }

        public string LocalAddresses {
            get {
                return m_LocalAddresses;
            }
            set {
                if (m_LocalAddresses != value) {
                    m_LocalAddresses = value;
                    OnPropertyChanged("LocalAddresses");
                }
            }
        }

        public string LocalPorts {
            get {
                return m_LocalPorts;
            }
            set {
                if (m_LocalPorts != value) {
                    m_LocalPorts = value;
                    OnPropertyChanged("LocalPorts");
                }
            }
        }
        public string RemotePorts {
            get {
                return m_RemotePorts;
            }
            set {
                if (m_RemotePorts != value) {
                    m_RemotePorts = value;
                    OnPropertyChanged("RemotePorts");
                }
            }
        }

        public string RemoteAddresses {
            get {
                return m_RemoteAddresses;
            }
            set {
                if (m_RemoteAddresses != value) {
                    m_RemoteAddresses = value;
                    OnPropertyChanged("RemoteAddresses");
                }
            }
        }

        public int Protocol {
            get {
                return m_Protocol;
            }
            set {
                if (m_Protocol != value) {
                    m_Protocol = value;
                    OnPropertyChanged("Protocol");
                }
            }
        }

        public string Service {
            get {
                return m_Service;
            }
            set {
                if (m_Service != value) {
                    m_Service = value;
                    OnPropertyChanged("Service");
                }
            }
        }

        public bool IsOverrideLocal {
            get {
                return m_IsOverrideLocal;
            }
            // Also raises LocalAddresses so bindings ask the indexer again; the indexer skips
            // address checks while the override is set.
            set {
                if (m_IsOverrideLocal != value) {
                    m_IsOverrideLocal = value;
                    OnPropertyChanged("IsOverrideLocal");
                    OnPropertyChanged("LocalAddresses");
                }
            }
        }

        public bool IsOverrideRemote {
            get {
                return m_IsOverrideRemote;
            }
            // Same as IsOverrideLocal, for RemoteAddresses.
            set {
                if (m_IsOverrideRemote != value) {
                    m_IsOverrideRemote = value;
                    OnPropertyChanged("IsOverrideRemote");
                    OnPropertyChanged("RemoteAddresses");
                }
            }
        }

        #endregion

        #region Event Methods

        protected override void OnKeyDown(KeyEventArgs e) {
            // Escape closes without applying; the key still goes on to the base handler.
            switch (e.Key) {
                case Key.Escape:
                    Close();
                    break;
            }
            base.OnKeyDown(e);
        }

        private void ClearFieldClick(object sender, RoutedEventArgs e) {
            var button = sender as System.Windows.Controls.Button;
            if (button == null) {
                return;
            }
            // The button's Tag names the field to clear, and focus moves to that text box so the
            // user can type at once. Tags with no case here leave everything unchanged.
            switch (button.Tag.ToString()) {
                case "0": {
                    Program = string.Empty;
                    ProgramText.Focus();
                    break;
                }
                case "1": {
                    RuleName = string.Empty;
                    RuleNameText.Focus();
                    break;
                }
                case "2": {
                    Group = string.Empty;
                    GroupText.Focus();
                    break;
                }
                case "4": {
                    LocalPorts = string.Empty;
                    LocalPortsText.Focus();
                    break;
                }
                case "5": {
                    RemotePorts = string.Empty;
                    RemotePortsText.Focus();
                    break;
                }
                case "6": {
                    LocalAddresses = string.Empty;
                    LocalAddressesText.Focus();
                    break;
                }
                case "7": {
                    RemoteAddresses = string.Empty;
                    RemoteAddressesText.Focus();
                    break;
                }
            }
        }

        private void BrowseClick(object sender, RoutedEventArgs e) {
            // Lets the user pick a program file; the filter comes from the manager. On OK, Program
            // is set, and its binding validates the path through the indexer.
            var dlg = new OpenFileDialog {
                DefaultExt = "exe",
                Multiselect = false,
                CheckFileExists = true,
                CheckPathExists = true,
                Filter = Manager.Instance.FileExtensions,
                Title = TranslationService.GetValue("021")
            };
            var result = dlg.ShowDialog();
            if (result == true) {
                Program = dlg.FileName;
            }
        }

        private void ApplyClick(object sender, RoutedEventArgs e) {
            // Copies the bound values back into the rule object.
            m_ModifiedRule.Program = Program;
            m_ModifiedRule.Name = RuleName;
            m_ModifiedRule.Description = Description;
            m_ModifiedRule.Protocol = Protocol;
            // An empty group becomes null; a null group stays null.
            m_ModifiedRule.Group = Group != string.Empty ? Group : null;
            // Empty port and address texts are stored as null, the same value the first combo item
            // stands for.
            m_ModifiedRule.LocalPorts = string.IsNullOrEmpty(LocalPorts) ? null : LocalPorts;
            m_ModifiedRule.RemotePorts = string.IsNullOrEmpty(RemotePorts) ? null : RemotePorts;
            m_ModifiedRule.LocalAddresses = string.IsNullOrEmpty(LocalAddresses) ? null : LocalAddresses;
            m_ModifiedRule.RemoteAddresses = string.IsNullOrEmpty(RemoteAddresses) ? null : RemoteAddresses;
            if (Service == null) {
                m_ModifiedRule.ServiceName = null;
            }
            // DirectionIn decides the direction; if it is unchecked, the rule is Out.
            m_ModifiedRule.Direction = DirectionIn.IsChecked == true ? RuleDirection.In : RuleDirection.Out;
            // Service holds a service name set by the combo handler or the constructor, or null
            // for the empty entry.
            m_ModifiedRule.ServiceName = Service;
            // Both helpers write straight into m_ModifiedRule, so they must run before the rule is
            // handed on below.
            ComputeProfiles();
            ComputeInterfaceTypes();
            // Modify changes the existing rule. Merge hands the rule to the rules list, which
            // creates it; Create and Customize create the new rule with its caller's action.
            if (m_ViewPurpose == ViewPurpose.Modify) {
                Manager.Instance.ProxyClient.ModifyRule(m_ModifiedRule);
            } else if (m_ViewPurpose == ViewPurpose.Merge) {
                ((RulesViewModel)Manager.Instance.ViewManager.RulesPanel.ViewModel).MergedRule = m_ModifiedRule;
            } else {
                Manager.Instance.ProxyClient.CreateRule(m_ModifiedRule);
            }
            // Tells the manager the dialog ended by applying rather than cancelling.
            Manager.Instance.Response = true;
            Close();
        }

        /// <summary>
        /// Closes without writing to the rule; changes stay only in this window's properties.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// This encodes the checked profiles as location bit flags, for example Domain and Public
        /// give 5 (1 domain, 2 private, 4 public). With none checked, Location keeps its earlier value. The preview
        /// handlers below stop a click from unchecking the last profile.
        /// </summary>
        private void ComputeProfiles() {
            // Three checks map back to int.MaxValue, matching how the constructor reads that
            // value.
            if (CheckBoxDomain.IsChecked == true && CheckBoxPrivate.IsChecked == true && CheckBoxPublic.IsChecked == true) {
                m_ModifiedRule.Location = int.MaxValue;
            } else if (CheckBoxDomain.IsChecked == true && CheckBoxPrivate.IsChecked == true && CheckBoxPublic.IsChecked == false) {
                m_ModifiedRule.Location = 3;
            } else if (CheckBoxDomain.IsChecked == true && CheckBoxPrivate.IsChecked == false && CheckBoxPublic.IsChecked == true) {
                m_ModifiedRule.Location = 5;
            } else if (CheckBoxDomain.IsChecked == false && CheckBoxPrivate.IsChecked == true && CheckBoxPublic.IsChecked == true) {
                m_ModifiedRule.Location = 6;
            } else if (CheckBoxDomain.IsChecked == true && CheckBoxPrivate.IsChecked == false && CheckBoxPublic.IsChecked == false) {
                m_ModifiedRule.Location = 1;
            } else if (CheckBoxDomain.IsChecked == false && CheckBoxPrivate.IsChecked == true && CheckBoxPublic.IsChecked == false) {
                m_ModifiedRule.Location = 2;
            } else if (CheckBoxDomain.IsChecked == false && CheckBoxPrivate.IsChecked == false && CheckBoxPublic.IsChecked == true) {
                m_ModifiedRule.Location = 4;
            }
        }

        /// <summary>
        /// Writes "All", or a comma list of the checked types in the order Lan, Wireless,
        /// RemoteAccess. For example, Lan and Wireless checked gives "Lan,Wireless". With Specific
        /// selected and no box checked, InterfaceTypes keeps its earlier value.
        /// </summary>
        private void ComputeInterfaceTypes() {
            if (AllInterfaceTypes.IsChecked == true) {
                m_ModifiedRule.InterfaceTypes = "All";
            } else {
                if (CheckBoxLocalAreaNetwork.IsChecked == true && CheckBoxRemoteAccess.IsChecked == true && CheckBoxWireless.IsChecked == true) {
                    m_ModifiedRule.InterfaceTypes = "Lan,Wireless,RemoteAccess";
                } else if (CheckBoxLocalAreaNetwork.IsChecked == true && CheckBoxRemoteAccess.IsChecked == true && CheckBoxWireless.IsChecked == false) {
                    m_ModifiedRule.InterfaceTypes = "Lan,RemoteAccess";
                } else if (CheckBoxLocalAreaNetwork.IsChecked == true && CheckBoxRemoteAccess.IsChecked == false && CheckBoxWireless.IsChecked == true) {
                    m_ModifiedRule.InterfaceTypes = "Lan,Wireless";
                } else if (CheckBoxLocalAreaNetwork.IsChecked == false && CheckBoxRemoteAccess.IsChecked == true && CheckBoxWireless.IsChecked == true) {
                    m_ModifiedRule.InterfaceTypes = "Wireless,RemoteAccess";
                } else if (CheckBoxLocalAreaNetwork.IsChecked == true && CheckBoxRemoteAccess.IsChecked == false && CheckBoxWireless.IsChecked == false) {
                    m_ModifiedRule.InterfaceTypes = "Lan";
                } else if (CheckBoxLocalAreaNetwork.IsChecked == false && CheckBoxRemoteAccess.IsChecked == true && CheckBoxWireless.IsChecked == false) {
                    m_ModifiedRule.InterfaceTypes = "RemoteAccess";
                } else if (CheckBoxLocalAreaNetwork.IsChecked == false && CheckBoxRemoteAccess.IsChecked == false && CheckBoxWireless.IsChecked == true) {
                    m_ModifiedRule.InterfaceTypes = "Wireless";
                }
            }
        }

        /// <summary>
        /// The first item means any program, so Program is nulled. The extra PropertyChanged makes
        /// the binding recheck Program even when the setter did not raise it, because the indexer
        /// only validates Program while the second item is selected.
        /// </summary>
        private void ComboApplicationNameSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (ComboApplicationName.SelectedIndex == 0) {
                Program = null;
                OnPropertyChanged("Program");
            } else if (ComboApplicationName.SelectedIndex == 1) {
                OnPropertyChanged("Program");
            }
        }

        /// <summary>
        /// Turns the combo index back into the IP protocol number, the reverse of the constructor's
        /// switch; index 0 gives 256.
        /// </summary>
        private void ComboProtocolSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            switch (ComboProtocol.SelectedIndex) {
                case 0:
                    Protocol = 256;
                    break;
                case 1:
                    Protocol = 6;
                    break;
                case 2:
                    Protocol = 17;
                    break;
                case 3:
                    Protocol = 1;
                    break;
                case 4:
                    Protocol = 58;
                    break;
                case 5:
                    Protocol = 2;
                    break;
                case 6:
                    Protocol = 41;
                    break;
                case 7:
                    Protocol = 47;
                    break;
            }
            // Only TCP and UDP keep their port combos. For any other item the port combos go back
            // to their first item, which nulls the ports through their handlers, and are then
            // disabled. The null checks let this run while those controls are still unassigned.
            if (ComboProtocol.SelectedIndex == 1 || ComboProtocol.SelectedIndex == 2) {
                ComboLocalPorts.IsEnabled = true;
                ComboRemotePorts.IsEnabled = true;
            } else {
                if (ComboLocalPorts != null) {
                    ComboLocalPorts.SelectedIndex = 0;
                    ComboLocalPorts.IsEnabled = false;
                }
                if (ComboRemotePorts != null) {
                    ComboRemotePorts.SelectedIndex = 0;
                    ComboRemotePorts.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// First item means any port, so the value is nulled. Either way PropertyChanged makes the
        /// indexer recheck the field, since its rule depends on the selected index. The three
        /// handlers below work the same way for their fields.
        /// </summary>
        private void ComboLocalPortsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (ComboLocalPorts.SelectedIndex == 0) {
                LocalPorts = null;
                OnPropertyChanged("LocalPorts");
            } else if (ComboLocalPorts.SelectedIndex == 1) {
                OnPropertyChanged("LocalPorts");
            }
        }

        private void ComboLocalAddressesSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (ComboLocalAddresses.SelectedIndex == 0) {
                LocalAddresses = null;
                OnPropertyChanged("LocalAddresses");
            } else if (ComboLocalAddresses.SelectedIndex == 1) {
                OnPropertyChanged("LocalAddresses");
            }
        }

        private void ComboRemotePortsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (ComboRemotePorts.SelectedIndex == 0) {
                RemotePorts = null;
                OnPropertyChanged("RemotePorts");
            } else if (ComboRemotePorts.SelectedIndex == 1) {
                OnPropertyChanged("RemotePorts");
            }
        }

        private void ComboRemoteAddressesSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (ComboRemoteAddresses.SelectedIndex == 0) {
                RemoteAddresses = null;
                OnPropertyChanged("RemoteAddresses");
            } else if (ComboRemoteAddresses.SelectedIndex == 1) {
                OnPropertyChanged("RemoteAddresses");
            }
        }

        /// <summary>
        /// Looks up the service name for the chosen display name; the empty entry and any item not
        /// in the map give null.
        /// </summary>
        private void ComboServiceNameSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {

            string selectedValue = ComboServiceName.SelectedItem as string;
            string serviceNameValue;
            Service = selectedValue != null && m_ServiceNames.TryGetValue(selectedValue, out serviceNameValue) ? serviceNameValue : null;

        }

        /// <summary>
        /// Swallows the click when Domain is the only checked profile, so a click cannot uncheck
        /// the last profile. The two handlers below do the same for Private and Public.
        /// </summary>
        private void Checkbox1PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (CheckBoxDomain.IsChecked == true && CheckBoxPrivate.IsChecked == false && CheckBoxPublic.IsChecked == false) {
                e.Handled = true;
            }
        }

        private void Checkbox2PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (CheckBoxPrivate.IsChecked == true && CheckBoxDomain.IsChecked == false && CheckBoxPublic.IsChecked == false) {
                e.Handled = true;
            }
        }

        private void Checkbox3PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (CheckBoxPublic.IsChecked == true && CheckBoxDomain.IsChecked == false && CheckBoxPrivate.IsChecked == false) {
                e.Handled = true;
            }
        }

        /// <summary>
        /// WPF reports each binding error as Added and later as Removed; the running count decides
        /// CanContinue.
        /// </summary>
        private void ValidationError(object sender, System.Windows.Controls.ValidationErrorEventArgs e) {
            if (e.Action == System.Windows.Controls.ValidationErrorEventAction.Added) {
                m_NumberOfErrors++;
            } else {
                m_NumberOfErrors--;
            }
            OnPropertyChanged("CanContinue");
        }
        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// No error for the whole object; all checks are per property in the indexer.
        /// </summary>
        public string Error {
            get { return null; }
        }

        /// <summary>
        /// Called by bindings for each property name and returns a translated message, or null when
        /// the value is valid. Each block only acts on its own property name, so at most one sets
        /// result.
        /// </summary>
        public string this[string propertyName] {
            get {
                string result = null;

                // The program is only checked when the second item is selected. The name "system"
                // in any case is accepted without a file check. Any other path must exist and have
                // one of the listed extensions, compared in lower case, so "C:\tools\app.EXE"
                // passes if the file exists. A path without an extension gives an empty extension
                // and fails the extension check.
                if (propertyName == "Program" && ComboApplicationName.SelectedIndex == 1) {
                    if (string.IsNullOrEmpty(Program)) {
                        result = TranslationService.GetValue("021");
                    } else if (string.Compare(Program, "system", StringComparison.InvariantCultureIgnoreCase) != 0) {
                        string extension = Path.GetExtension(Program);
                        if (extension != null) {
                            string lowerInvariant = extension.ToLowerInvariant();
                            if (!File.Exists(Program)) {
                                result = TranslationService.GetValue("930");
                            } else {
                                if (lowerInvariant != ".exe" &&
                                lowerInvariant != ".dll" &&
                                lowerInvariant != ".bin" &&
                                lowerInvariant != ".setup" &&
                                lowerInvariant != ".scr") {
                                    result = string.Format("{0}: *.exe, *.dll, *.bin, *.setup, *.scr", TranslationService.GetValue("930"));
                                }
                            }
                        }
                    }
                }
                // A rule name is always required, whatever the purpose.
                if (propertyName == "RuleName" && string.IsNullOrEmpty(RuleName)) {
                    result = TranslationService.GetValue("920");
                }
                // Port texts are checked only while their combo asks for specific ports: empty
                // gives a message, otherwise RuleValidation.ValidatePorts decides.
                if (propertyName == "LocalPorts" && ComboLocalPorts.SelectedIndex == 1) {
                    result = string.IsNullOrEmpty(LocalPorts) ? TranslationService.GetValue("929") : RuleValidation.ValidatePorts(LocalPorts);
                }
                if (propertyName == "RemotePorts" && ComboRemotePorts.SelectedIndex == 1) {
                    result = string.IsNullOrEmpty(RemotePorts) ? TranslationService.GetValue("929") : RuleValidation.ValidatePorts(RemotePorts);
                }
                // Address texts are checked only on the second item and while their override flag
                // is clear. Local addresses also go through ValidateRemoteAddresses.
                if (propertyName == "RemoteAddresses" && ComboRemoteAddresses.SelectedIndex == 1 && !m_IsOverrideRemote) {
                    result = string.IsNullOrEmpty(RemoteAddresses) ? TranslationService.GetValue("929") : RuleValidation.ValidateRemoteAddresses(RemoteAddresses);
                }
                if (propertyName == "LocalAddresses" && ComboLocalAddresses.SelectedIndex == 1 && !m_IsOverrideLocal) {
                    result = string.IsNullOrEmpty(LocalAddresses) ? TranslationService.GetValue("929") : RuleValidation.ValidateRemoteAddresses(LocalAddresses);
                }
                return result;
            }
        }

        #endregion

    }
}
