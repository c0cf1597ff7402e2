/*
 * Shows a popup in the screen corner for a network connection described by a Proxy.RuleData, and
 * turns the user's choice into a Data.RuleData sent to Manager.Instance.ProxyClient.CreateRule.
 * The constructor fills the labels, plays the sound, sets the icon and starts a one-second
 * countdown that closes the window when it runs out. It also starts a background signature check
 * whose result fills the Signed text. Opening the customize expander copies the incoming values
 * into bound properties; the IDataErrorInfo indexer checks them only while the expander is open,
 * and ValidationError counts errors to drive CanContinue. OnClosed detaches the static manager
 * event and disposes the timer.
 */
using System;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Utils;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Icon = System.Drawing.Icon;

namespace WindowsFirewallControl
{
    /// <summary>
    ///     Popup Window
    /// </summary>
    public partial class NotificationDialog : WindowBase, IDataErrorInfo
    {
        #region Variables

        private BitmapSource m_AppIcon;
        private string m_CountDown = string.Empty;
        /// <summary>
        /// Seconds left before the popup closes itself; the constructor replaces the 30 with the
        /// value chosen by the timeout setting.
        /// </summary>
        private int m_Counter = 30;
        private string m_RuleName;
        private string m_ApplicationName;
        private string m_ApplicationNameToolTip;
        private string m_LocalPorts;
        private string m_RemotePorts;
        private string m_RemoteAddresses;
        private string m_Protocol;
        /// <summary>
        /// Protocol choice from the radio buttons' Tag: 1 and 4 turn off the port boxes, 2 is set
        /// for TCP, 3 for UDP and 4 for ICMPv4 when the expander is first opened; 0 means no choice
        /// was made.
        /// </summary>
        private int m_SelectedRadioItem;
        /// <summary>
        /// Outgoing rule, reused across Create clicks, so each click overwrites the fields it was
        /// sent with.
        /// </summary>
        private readonly Data.RuleData m_RuleDataExtOut;
        /// <summary>
        /// Incoming connection data. It is only read, and is the source for labels, the icon, the
        /// signature check and the rule's program path.
        /// </summary>
        private readonly Proxy.RuleData m_RuleDataExtIn;

        /// <summary>
        /// Makes ExpanderExpanded seed the fields only the first time, so later openings keep the
        /// user's edits.
        /// </summary>
        private bool m_WasExpanded;
        private System.Timers.Timer m_Timer;
        /// <summary>
        /// Number of binding validation errors on screen right now, kept by ValidationError;
        /// CanContinue is true only at zero.
        /// </summary>
        private int m_NoOfErrorsOnScreen;
        private bool m_IsTempRule;

        #endregion

        #region Constructor

        /// <summary>
        ///     Initialization
        /// </summary>
        public NotificationDialog(Proxy.RuleData ruleDataExt)
        {
            // The event is static, so this subscription lasts until OnClosed removes it.
            Manager.DisableNotificationTimer += ManagerDisableNotificationTimer;
            m_RuleDataExtIn = ruleDataExt;
            m_RuleDataExtOut = new Data.RuleData();

            InitializeComponent();

            if (Manager.Instance.IsNotificationSound)
            {
                try
                {
                    // When no custom file is set, the embedded default wave is played from a pack
                    // resource stream; otherwise the configured path is loaded. Any failure is
                    // only written to the event log as a warning, so a bad sound file never stops
                    // the popup from opening.
                    using (SoundPlayer player = new SoundPlayer())
                    {
                        if (string.IsNullOrEmpty(Manager.Instance.NotificationSoundFile))
                        {
                            System.Windows.Resources.StreamResourceInfo res = Application.GetResourceStream(new Uri("pack://application:,,,/wfc;Component/Resources/Sounds/notify.wav"));
                            if (res != null) player.Stream = res.Stream;
                        }
                        else
                        {
                            player.SoundLocation = Manager.Instance.NotificationSoundFile;
                        }

                        player.Play();
                    }
                }
                catch (Exception exc)
                {
                    EventLog.WriteEntry("WFC", string.Format("Could not play custom notification sound.\n{0}", exc), EventLogEntryType.Warning, 170);
                }
            }

            // Title joins a localized caption with the time the connection was reported.
            Title = string.Format("{0} - {1}", Lang.Items["900"], m_RuleDataExtIn.TimeGenerated);

            Program.Content = Path.GetFileName(m_RuleDataExtIn.Program);
            // Tooltip shows the incoming rule name with its process id in parentheses.
            ApplicationNameToolTip = string.Format("{0} ({1})", m_RuleDataExtIn.Name, m_RuleDataExtIn.ProcessId);
            // Names over 34 characters are cut to 34 and followed by "..."; a 40-character file
            // name shows 37 characters.
            if (Program.Content != null && Program.Content.ToString().Length > 34)
            {
                Program.Content = Program.Content.ToString().Substring(0, 34) + "...";
            }

            ApplicationName = m_RuleDataExtIn.Program;

            Source.Text = m_RuleDataExtIn.LocalAddresses + " : " + m_RuleDataExtIn.LocalPorts;
            Remote.Content = m_RuleDataExtIn.RemoteAddresses + " : " + m_RuleDataExtIn.RemotePorts;
            ProtocolType.Text = m_RuleDataExtIn.Protocol;

            // Get App icon
            try
            {
                // The pseudo-program "system" (any letter case) has no file to take an icon from,
                // so the svchost executable's icon is used. The same icon is used when extraction
                // from the real program throws.
                if (string.Compare(m_RuleDataExtIn.Program, "system", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    using (Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(m_RuleDataExtIn.Program))
                    {
                        if (icon != null)
                            AppIcon = BmpToBmpSource(icon.ToBitmap());
                    }
                }
                else
                {
                    using (Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(@"C:\Windows\System32\svchost.exe"))
                    {
                        if (icon != null)
                            AppIcon = BmpToBmpSource(icon.ToBitmap());
                    }
                }
            }
            catch
            {
                using (Icon icon = System.Drawing.Icon.ExtractAssociatedIcon( @"C:\Windows\System32\svchost.exe"))
                {
                    if (icon != null)
                        AppIcon = BmpToBmpSource(icon.ToBitmap());
                }
            }

            // Puts the window in the bottom-right corner of the work area, 6 pixels in from each
            // edge, so it stays clear of the taskbar.
            Left = SystemParameters.WorkArea.Right - Width - 6;
            Top = SystemParameters.WorkArea.Bottom - Height - 6;

            // Maps the timeout setting to seconds: 0 gives 15, 1 gives 30, 2 gives 60, 3 gives 300
            // and 4 gives 1000. Any other value keeps the default 30.
            switch (Manager.Instance.Timeout)
            {
                case 0:
                    m_Counter = 15;
                    break;
                case 1:
                    m_Counter = 30;
                    break;
                case 2:
                    m_Counter = 60;
                    break;
                case 3:
                    m_Counter = 300;
                    break;
                case 4:
                    m_Counter = 1000;
                    break;
            }

            m_Timer = new System.Timers.Timer { Interval = 1000 };
            m_Timer.Elapsed += TimerElapsed;

            // 1000 acts as "no timeout": the timer never starts and the countdown text is hidden,
            // so the popup stays until the user acts.
            if (m_Counter < 1000)
                m_Timer.Enabled = true;
            else
            {
                m_Timer.Enabled = false;
                CountDownText.Visibility = Visibility.Collapsed;
            }

            // Check if file is signed asynchronous
            BackgroundWorker validateWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            validateWorker.RunWorkerCompleted += ValidateRunWorkerCompleted;
            validateWorker.DoWork += ValidateDoWork;
            validateWorker.RunWorkerAsync();
        }

        private void ValidateDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; the returned object becomes e.Result for the completion
            // handler.
            e.Result = AuthenticodeTools.CheckIfSigned(m_RuleDataExtIn.Program);
        }

        private void ValidateRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides the spinner and shows the check result as text through its ToString.
            LoadingAnimation.Visibility = Visibility.Hidden;
            Signed.Text = e.Result.ToString();
        }

        /// <summary>
        /// Handler for the manager's static DisableNotificationTimer event: it stops the countdown
        /// for good and hides its text.
        /// </summary>
        private void ManagerDisableNotificationTimer()
        {
            m_Timer.Enabled = false;
            CountDownText.Visibility = Visibility.Collapsed;
        }

        #endregion


        #region Public properties


        /// <summary>
        /// Bound to CountDownText. It stays empty until the first timer tick.
        /// </summary>
        public string CountDown
        {
            get { return m_CountDown; }

            set
            {
                if (m_CountDown != value)
                {
                    m_CountDown = value;
                    OnPropertyChanged("CountDown");
                }
            }
        }

        /// <summary>
        ///     Gets / sets AppIcon
        /// </summary>
        public BitmapSource AppIcon
        {
            get { return m_AppIcon; }

            set
            {
                if (Equals(m_AppIcon, value))
                    return;

                m_AppIcon = value;
                OnPropertyChanged("AppIcon");
            }
        }

        /// <summary>
        ///     Gets / sets RuleName
        /// </summary>
        public string RuleName
        {
            get { return m_RuleName; }

            set
            {
                if (m_RuleName != value)
                {
                    m_RuleName = value;
                    OnPropertyChanged("RuleName");
                }
            }
        }

        /// <summary>
        ///     Gets / sets ApplicationName
        /// </summary>
        public string ApplicationName
        {
            get { return m_ApplicationName; }

            set
            {
                if (m_ApplicationName != value)
                {
                    m_ApplicationName = value;
                    OnPropertyChanged("ApplicationName");
                }
            }
        }

        public string ApplicationNameToolTip
        {
            get { return m_ApplicationNameToolTip; }

            set
            {
                if (m_ApplicationNameToolTip != value)
                {
                    m_ApplicationNameToolTip = value;
                    OnPropertyChanged("ApplicationNameToolTip");
                }
            }
        }

        /// <summary>
        ///     Gets / sets LocalPorts
        /// </summary>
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

        /// <summary>
        ///     Gets / sets RemotePorts
        /// </summary>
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

        /// <summary>
        ///     Gets / sets RemoteAddresses
        /// </summary>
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

        /// <summary>
        ///     Gets / sets Protocol
        /// </summary>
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

        /// <summary>
        ///     Gets / sets SelectedRadioItem
        /// </summary>
        public int SelectedRadioItem
        {
            get { return m_SelectedRadioItem; }

            set
            {
                if (m_SelectedRadioItem != value)
                {
                    m_SelectedRadioItem = value;
                    OnPropertyChanged("SelectedRadioItem");
                }
            }
        }

        /// <summary>
        /// Bound so the create buttons turn off while any field shows a validation error.
        /// </summary>
        public bool CanContinue => m_NoOfErrorsOnScreen == 0;

        #endregion

        #region Window eventhandlers

        /// <summary>
        /// Detaching both handlers stops later timer ticks and manager events from reaching a
        /// closed window; disposing the timer stops its ticks.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            m_Timer.Elapsed -= TimerElapsed;
            Manager.DisableNotificationTimer -= ManagerDisableNotificationTimer;
            m_Timer.Dispose();
            m_Timer = null;
            base.OnClosed(e);
        }

        /// <summary>
        /// Hovering the popup asks the manager to stop the timer. The visibility check means this
        /// is done only while a countdown is still shown.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (CountDownText.Visibility == Visibility.Visible)
                Manager.Instance.DisableTimer();
            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Escape acts like the "ask me later" button and closes the popup without creating a rule.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                AskMeLater(null, e);
            base.OnKeyDown(e);
        }

        #endregion

        #region Private eventhandlers
        /// <summary>
        /// Reads the choice from the button's Tag as an integer. Choices 1 and 4 turn off both port
        /// boxes. The two notifications make WPF query the indexer again, and it skips disabled
        /// boxes, so errors already shown on them go away.
        /// </summary>
        private void RadioClick(object sender, RoutedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;
            if (!ReferenceEquals(rb, null))
            {
                SelectedRadioItem = Convert.ToInt32(rb.Tag);

                if (SelectedRadioItem == 1 || SelectedRadioItem == 4)
                {
                    LocalPortsTextBox.IsEnabled = false;
                    RemotePortsTextBox.IsEnabled = false;
                }
                else
                {
                    LocalPortsTextBox.IsEnabled = true;
                    RemotePortsTextBox.IsEnabled = true;
                }

                OnPropertyChanged("LocalPorts");
                OnPropertyChanged("RemotePorts");
            }
        }

        /// <summary>
        /// Seeds the rule name with a direction suffix, such as "App (TCP-Out)" for TCP, and checks
        /// the matching radio button. Any other protocol leaves the name without a suffix and
        /// SelectedRadioItem at 0. Program and Remote are turned off while the editor is open, so
        /// clicking them does not open a folder or web page.
        /// </summary>
        private void ExpanderExpanded(object sender, RoutedEventArgs e)
        {
            if (!m_WasExpanded)
            {
                RuleName = m_RuleDataExtIn.Name;

                if (m_RuleDataExtIn.Protocol == "TCP")
                {
                    RuleName += " (TCP-Out)";
                    RadioTcp.IsChecked = true;
                    SelectedRadioItem = 2;
                }
                else if (m_RuleDataExtIn.Protocol == "UDP")
                {
                    RuleName += " (UDP-Out)";
                    RadioUdp.IsChecked = true;
                    SelectedRadioItem = 3;
                }
                else if (m_RuleDataExtIn.Protocol == "ICMPv4")
                {
                    RuleName += " (ICMPv4-Out)";
                    RadioIcmpV4.Visibility = Visibility.Visible;
                    LocalPorts = null;
                    RemotePorts = null;
                    LocalPortsTextBox.IsEnabled = false;
                    RemotePortsTextBox.IsEnabled = false;
                    RadioIcmpV4.IsChecked = true;
                    SelectedRadioItem = 4;
                }

                LocalPorts = m_RuleDataExtIn.LocalPorts;
                RemotePorts = m_RuleDataExtIn.RemotePorts;
                RemoteAddresses = m_RuleDataExtIn.RemoteAddresses;
                Protocol = m_RuleDataExtIn.Protocol;
                m_WasExpanded = true;
            }

            Program.IsEnabled = false;
            Remote.IsEnabled = false;
            // Validation depends on CustomizeExpander.IsExpanded, so the fields are re-evaluated whenever
            // it changes. Collapsing clears their errors and re-enables the buttons.
            UpdateProperties();
        }

        /// <summary>
        /// Collapsing turns validation off in the indexer, so refreshing the properties clears the
        /// errors; Program and Remote can be clicked again.
        /// </summary>
        private void ExpanderCollapsed(object sender, RoutedEventArgs e)
        {
            UpdateProperties();
            Program.IsEnabled = true;
            Remote.IsEnabled = true;
        }

        /// <summary>
        /// Each notification makes WPF call the indexer for that property, so validation follows
        /// CustomizeExpander.IsExpanded; CanContinue is raised last so the buttons read the updated
        /// error count.
        /// </summary>
        private void UpdateProperties()
        {
            OnPropertyChanged("RuleName");
            OnPropertyChanged("LocalPorts");
            OnPropertyChanged("RemotePorts");
            OnPropertyChanged("RemoteAddresses");
            OnPropertyChanged("CanContinue");
        }

        private void AskMeLater(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The two temporary variants also set m_IsTempRule, which places the rule in the
        /// "Temporary Rules" group. The dialog closes once the rule is created; a failure is shown
        /// and the dialog stays.
        /// </summary>
        private void CreateRule(object sender, RoutedEventArgs e)
        {
            // A Tag other than the four cases, or a sender that is not a Button, leaves Action as
            // it was set by an earlier click.
            Button button = sender as Button;
            // Reset on each click, as the dialog stays after a failure.
            m_IsTempRule = false;

            if (button != null)
                switch (button.Tag.ToString())
                {
                    case "Allow":
                        m_RuleDataExtOut.Action = RuleAction.Allow;
                        break;
                    case "Block":
                        m_RuleDataExtOut.Action = RuleAction.Block;
                        break;
                    case "TempAllow":
                        m_IsTempRule = true;
                        m_RuleDataExtOut.Action = RuleAction.Allow;
                        break;
                    case "TempBlock":
                        m_IsTempRule = true;
                        m_RuleDataExtOut.Action = RuleAction.Block;
                        break;
                }

            // Any exception, including the one raised when CreateRule returns false, is shown in a
            // message box over this window and the popup stays open.
            try
            {
                CreateRuleExtension();
                if (!Manager.Instance.ProxyClient.CreateRule(m_RuleDataExtOut))
                    throw new InvalidOperationException(Services.TranslationService.GetValue("054"));
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
            }
        }

        /// <summary>
        /// Fills the outgoing rule from the dialog state.
        /// </summary>
        private void CreateRuleExtension()
        {
            // Direction always comes from the manager, whatever the expander state.
            m_RuleDataExtOut.Direction = Manager.Instance.Direction;

            // With the editor open, the user's values are sent, with whitespace trimmed and nulls
            // kept as null. With it closed, only the program and a protocol are sent.
            if (CustomizeExpander.IsExpanded)
            {
                m_RuleDataExtOut.Program = m_RuleDataExtIn.Program;
                m_RuleDataExtOut.LocalPorts = LocalPorts?.Trim();
                m_RuleDataExtOut.RemotePorts = RemotePorts?.Trim();
                m_RuleDataExtOut.RemoteAddresses = RemoteAddresses?.Trim();
                m_RuleDataExtOut.Name = RuleName;

                // 2 and 3 give 6 and 17, the IP protocol numbers for TCP and UDP, and 4 gives 1
                // for ICMP. Choices 1 and 4 also drop ports, as those boxes are disabled. With 0
                // no case matches and Protocol keeps its earlier value.
                switch (SelectedRadioItem)
                {
                    case 1:
                        m_RuleDataExtOut.Protocol = 256;
                        m_RuleDataExtOut.LocalPorts = null;
                        m_RuleDataExtOut.RemotePorts = null;
                        break;
                    case 2:
                        m_RuleDataExtOut.Protocol = 6;
                        break;
                    case 3:
                        m_RuleDataExtOut.Protocol = 17;
                        break;
                    case 4:
                        m_RuleDataExtOut.Protocol = 1;
                        m_RuleDataExtOut.LocalPorts = null;
                        m_RuleDataExtOut.RemotePorts = null;
                        break;
                }
            }
            else
            {
                m_RuleDataExtOut.Program = m_RuleDataExtIn.Program;
                m_RuleDataExtOut.LocalPorts = null;
                m_RuleDataExtOut.RemotePorts = null;
                m_RuleDataExtOut.RemoteAddresses = null;
                m_RuleDataExtOut.Name = null;
                // Collapsed rules keep ICMPv4 traffic as protocol 1; every other protocol is sent
                // as 256, the same value radio choice 1 sends.
                m_RuleDataExtOut.Protocol = m_RuleDataExtIn.Protocol == "ICMPv4" ? 1 : 256;
            }

            // Temporary rules get the "Temporary Rules" group; all other rules get the fixed
            // default group name.
            m_RuleDataExtOut.Group = !m_IsTempRule ? "Windows Firewall Control" : "Temporary Rules";
        }

        #endregion

        /// <summary>
        /// Converts the extracted icon bitmap into a WPF image source for the AppIcon binding.
        /// </summary>
        private static BitmapSource BmpToBmpSource(System.Drawing.Bitmap bmp)
        {
            return Extract.BmpToBmpSource(bmp);
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so Close is sent to the UI dispatcher. From 30,
        /// ticks 1 to 30 show "(29)" down to "(0)", and tick 31 closes the window.
        /// </summary>
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (m_Counter == 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(Close));
            }
            else
            {
                m_Counter--;
                CountDown = string.Format("({0})", m_Counter);
            }
        }

        /// <summary>
        /// Each clear button's Tag picks the field it empties ("1" to "4") and moves focus to that
        /// text box so the user can type right away.
        /// </summary>
        private void ClearFieldClick(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;

            if (button != null)
                switch (button.Tag.ToString())
                {
                    case "1":
                        RuleName = string.Empty;
                        RuleNameTextBox.Focus();
                        break;
                    case "2":
                        LocalPorts = string.Empty;
                        LocalPortsTextBox.Focus();
                        break;
                    case "3":
                        RemotePorts = string.Empty;
                        RemotePortsTextBox.Focus();
                        break;
                    case "4":
                        RemoteAddresses = string.Empty;
                        RemoteAddressesTextBox.Focus();
                        break;
                }
        }


        /// <summary>
        /// Each Added raises the count and each other action lowers it, so the count stays right
        /// only if every Added is later matched by a removal. CanContinue is raised after each
        /// change.
        /// </summary>
        private void ValidationError(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
                m_NoOfErrorsOnScreen++;
            else
                m_NoOfErrorsOnScreen--;
            OnPropertyChanged("CanContinue");
        }

        #region Implementation of Error


        /// <summary>
        ///     Gets the error message for the object as a whole.
        /// </summary>
        public string Error => null;

        #endregion

        #region Implementation of this

        /// <summary>
        /// Returns a message for a field that fails, and null when it passes. Every check runs only
        /// while the expander is open. An empty rule name is an error. Empty port or address fields
        /// pass, and port fields also pass while their box is disabled. Other text goes to
        /// RuleValidation, whose return value is used as is.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                string ret = null;

                if (propertyName == "RuleName")
                {
                    if (CustomizeExpander.IsExpanded && string.IsNullOrEmpty(RuleName))
                        ret = Lang.Items["920"];
                }

                if (propertyName == "LocalPorts")
                {
                    if (CustomizeExpander.IsExpanded)
                    {
                        if (string.IsNullOrEmpty(LocalPorts)) return ret;
                        if (!LocalPortsTextBox.IsEnabled) return ret;
                        ret = RuleValidation.ValidatePorts(LocalPorts);
                    }
                }

                if (propertyName == "RemotePorts")
                {
                    if (CustomizeExpander.IsExpanded)
                    {
                        if (string.IsNullOrEmpty(RemotePorts)) return ret;
                        if (!RemotePortsTextBox.IsEnabled) return ret;
                        ret = RuleValidation.ValidatePorts(RemotePorts);
                    }
                }

                if (propertyName == "RemoteAddresses")
                {
                    if (CustomizeExpander.IsExpanded)
                    {
                        if (string.IsNullOrEmpty(RemoteAddresses)) return ret;
                        ret = RuleValidation.ValidateRemoteAddresses(RemoteAddresses);
                    }
                }

                return ret;
            }
        }

        #endregion

        /// <summary>
        /// Opens a web lookup page for the remote address in the default browser. Failures to start
        /// it are ignored.
        /// </summary>
        private void Remote_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(string.Format("http://www.ipvoid.com/scan/{0}/", m_RuleDataExtIn.RemoteAddresses));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Opens a whois page for the remote address in the default browser; failures are ignored.
        /// </summary>
        private void Remote_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(string.Format("http://networktools.nl/whois/{0}", m_RuleDataExtIn.RemoteAddresses));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Hashes the file contents and returns the digest as hex with the dashes removed from
        /// BitConverter's output, so a 32-byte digest becomes 64 uppercase hex characters.
        /// </summary>
        private static string GetSHA256Checksum(string file)
        {
            using (FileStream fileStream = File.OpenRead(file))
            {
                var sha256 = new SHA256Managed();

                byte[] checksum = sha256.ComputeHash(fileStream);
                return BitConverter.ToString(checksum).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// Opens the program's folder through the shell. Any failure, such as a path with no folder
        /// part, is ignored.
        /// </summary>
        private void Program_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(Path.GetDirectoryName(ApplicationName));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Opens a web analysis page for the program, keyed by its SHA-256 hash. A file that cannot
        /// be read or hashed throws inside the try, and the click does nothing.
        /// </summary>
        private void Program_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(string.Format("https://www.virustotal.com/file/{0}/analysis/", GetSHA256Checksum(ApplicationName)));
            }
            catch
            {
                // ignored
            }
        }
    }
}
