/*
 * Backs the notifications tab: radio-style flags for the notification level, the popup timeout,
 * the choice between the default sound and a custom WAV file, always-on-top, and availability. The
 * constructor copies current values from Manager.Instance, and the setters write changes back
 * there; the sound and top-most settings are also sent through ProxyClient. Choosing High, Medium
 * or Low calls EnableLogging so that blocked connections go on being logged. The setters for the
 * default and custom sound flags call each other, so choosing one clears the other.
 */
using System.Windows;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;

namespace WindowsFirewallControl.ViewModels.MainPanel {
    public class TabNotificationsViewModel : BaseViewModel, ITabViewModel {
        private bool m_IsHigh;
        private bool m_IsMedium;
        private bool m_IsLow;
        private bool m_IsDisabled;
        private int m_Timeout;
        private bool m_IsNotificationSound;
        private bool m_IsDefaultSound;
        private bool m_IsCustomSound;
        private string m_NotificationSoundFile;
        private bool m_NotificationOnTop;
        /// <summary>
        /// Starts fully opaque; the IsActivated setter lowers it to 0.15 when the product is not
        /// activated.
        /// </summary>
        private double m_Opacity = 1.0;

        public TabNotificationsViewModel() {
            // Only the flag for the current level is set; a value outside these four cases leaves
            // all four flags false.
            switch (Manager.Instance.NotificationLevel) {
            case NotificationLevel.High:
                m_IsHigh = true;
                break;
            case NotificationLevel.Medium:
                m_IsMedium = true;
                break;
            case NotificationLevel.Low:
                m_IsLow = true;
                break;
            case NotificationLevel.Disabled:
                m_IsDisabled = true;
                break;
            }
            m_Timeout = Manager.Instance.Timeout;
            m_IsNotificationSound = Manager.Instance.IsNotificationSound;
            // A null or empty stored file name means the default sound is selected; any other
            // value selects the custom sound and shows its path.
            if (string.IsNullOrEmpty(Manager.Instance.NotificationSoundFile))
                m_IsDefaultSound = true;
            else {
                m_IsCustomSound = true;
                m_NotificationSoundFile = Manager.Instance.NotificationSoundFile;
            }
            m_NotificationOnTop = Manager.Instance.NotificationOnTop;
            // Assigning through the overridden IsActivated setter below also sets Opacity and
            // IsAvailable.
            IsActivated = Manager.Instance.IsActivated;
            IsAvailable = Manager.Instance.IsAvailable;
        }

        public bool IsHigh
        {
            get { return m_IsHigh; }
            set
            {
                m_IsHigh = value;
                // Only a true value writes the level, so clearing this flag, as a radio group does
                // to the button it deselects, leaves Manager.Instance unchanged.
                if (m_IsHigh)
                    Manager.Instance.NotificationLevel = NotificationLevel.High;
                OnPropertyChanged("IsHigh");
                EnableLogging();
            }
        }

        public bool IsMedium
        {
            get { return m_IsMedium; }
            set
            {
                m_IsMedium = value;
                if (m_IsMedium)
                    Manager.Instance.NotificationLevel = NotificationLevel.Medium;
                OnPropertyChanged("IsMedium");
                EnableLogging();
            }
        }

        public bool IsLow
        {
            get { return m_IsLow; }
            set
            {
                m_IsLow = value;
                if (m_IsLow)
                    Manager.Instance.NotificationLevel = NotificationLevel.Low;
                OnPropertyChanged("IsLow");
                EnableLogging();
            }
        }

        public bool IsDisabled
        {
            get { return m_IsDisabled; }
            set
            {
                m_IsDisabled = value;
                if (m_IsDisabled)
                    Manager.Instance.NotificationLevel = NotificationLevel.Disabled;
                // Unlike the other three levels, Disabled does not call EnableLogging, so the log
                // setting stays as it was.
                OnPropertyChanged("IsDisabled");
            }
        }

        public int Timeout
        {
            get { return m_Timeout; }
            set
            {
                // The equality check skips writing Manager.Instance and raising a change when the
                // value is the same.
                if (m_Timeout == value) return;
                m_Timeout = value;
                Manager.Instance.Timeout = m_Timeout;
                OnPropertyChanged("Timeout");
            }
        }

        public bool IsNotificationSound
        {
            get { return m_IsNotificationSound; }
            set
            {
                // The value is stored in three places: this field, Manager.Instance, and the proxy
                // client.
                m_IsNotificationSound = value;
                Manager.Instance.IsNotificationSound = value;
                Manager.Instance.ProxyClient.SetNotificationSound(m_IsNotificationSound);
            }
        }

        public bool IsDefaultSound
        {
            get { return m_IsDefaultSound; }
            set
            {
                // Setting the value it already has, as when the selected option is clicked again,
                // only plays the sound as a preview.
                if (m_IsDefaultSound == value) {
                    Manager.Instance.PlayNotificationSound();
                    return;
                }
                // Refuses to clear this flag while the custom flag is also off, so that one of the
                // two stays selected.
                if (!m_IsCustomSound && !value) {
                    return;
                }
                m_IsDefaultSound = value;
                // Choosing the default sound clears the file in Manager.Instance (to null), in the
                // proxy (to an empty string) and in the displayed path. The field is set first so
                // that, inside IsCustomSound(false), the guard "!m_IsDefaultSound && !value" sees
                // the default as on and lets the custom flag clear.
                if (m_IsDefaultSound) {
                    Manager.Instance.NotificationSoundFile = null;
                    Manager.Instance.ProxyClient.SetNotificationSoundFile(string.Empty);
                    NotificationSoundFile = string.Empty;
                    IsCustomSound = false;
                    Manager.Instance.PlayNotificationSound();
                }
                OnPropertyChanged("IsDefaultSound");
            }
        }

        public bool IsCustomSound
        {
            get { return m_IsCustomSound; }
            set
            {
                if (m_IsCustomSound == value) {
                    Manager.Instance.PlayNotificationSound();
                    return;
                }
                // Mirrors the default setter: clearing custom is refused while default is also
                // off.
                if (!m_IsDefaultSound && !value) {
                    return;
                }
                m_IsCustomSound = value;
                if (m_IsCustomSound) {
                    // Asks for one existing .wav file; the dialog title comes from the language
                    // table.
                    var openFileDialog = new Microsoft.Win32.OpenFileDialog {
                        DefaultExt = "wav",
                        Multiselect = false,
                        CheckFileExists = true,
                        CheckPathExists = true,
                        Filter = "Wav files (*.wav)|*.wav",
                        Title = Utils.Lang.Items["216"]
                    };
                    // ShowDialog returns a nullable bool, so both false and null count as a
                    // cancel.
                    if (openFileDialog.ShowDialog() == true) {
                        NotificationSoundFile = openFileDialog.FileName;
                        Manager.Instance.NotificationSoundFile = openFileDialog.FileName;
                        Manager.Instance.ProxyClient.SetNotificationSoundFile(openFileDialog.FileName);
                        // m_IsCustomSound is already true at this point, so the default setter's
                        // guard lets the default flag clear.
                        IsDefaultSound = false;
                        Manager.Instance.PlayNotificationSound();
                    } else {
                        // On cancel, when the default was already selected, IsDefaultSound(true)
                        // finds no change and only plays the sound. The custom field is then reset
                        // directly, and the change below reverts the radio button.
                        IsDefaultSound = true;
                        m_IsCustomSound = false;
                    }
                }
                OnPropertyChanged("IsCustomSound");
            }
        }

        public string NotificationSoundFile
        {
            get { return m_NotificationSoundFile; }
            set
            {
                m_NotificationSoundFile = value;
                OnPropertyChanged("NotificationSoundFile");
            }
        }

        public double Opacity
        {
            get { return m_Opacity; }
            set
            {
                m_Opacity = value;
                OnPropertyChanged("Opacity");
            }
        }

        public override bool IsActivated
        {
            get { return base.IsActivated; }
            set
            {
                // When not activated, the tab fades to 0.15 opacity and is unavailable; when
                // activated, it returns to full opacity and Manager's availability.
                base.IsActivated = value;
                if (value) {
                    Opacity = 1.0;
                    IsAvailable = Manager.Instance.IsAvailable;
                } else {
                    Opacity = 0.15;
                    IsAvailable = false;
                }
            }
        }

        public bool NotificationOnTop
        {
            get { return m_NotificationOnTop; }
            set
            {
                // Stored locally, in Manager.Instance, and sent through the proxy so the
                // notification window's top-most state follows it.
                m_NotificationOnTop = value;
                Manager.Instance.NotificationOnTop = m_NotificationOnTop;
                Manager.Instance.ProxyClient.SetNotificationTopMost(m_NotificationOnTop);
                OnPropertyChanged("NotificationOnTop");
            }
        }

        /// <summary>
        /// While any notification level other than Disabled is on, blocked connections must be
        /// logged. Allowed is raised to All, and None to Blocked. Blocked and All already include
        /// blocked connections and stay as they are. When the connections panel is open, the change
        /// goes through its connections view model instead.
        /// </summary>
        private void EnableLogging() {
            switch (Manager.Instance.Log) {
            case Log.Allowed:
                if (m_IsHigh || m_IsMedium || m_IsLow) {
                    if (Manager.Instance.ViewManager.ConnectionsPanel != null) {
                        Manager.Instance.ViewManager.ConnectionsPanel.ConnectionsViewModel.BlockedConnections = true;
                    } else {
                        Manager.Instance.Log = Log.All;
                    }
                }
                break;
            case Log.None:
                if (m_IsHigh || m_IsMedium || m_IsLow) {
                    if (Manager.Instance.ViewManager.ConnectionsPanel != null) {
                        Manager.Instance.ViewManager.ConnectionsPanel.ConnectionsViewModel.BlockedConnections = true;
                    } else {
                        Manager.Instance.Log = Log.Blocked;
                    }
                }
                break;
            }
        }
    }
}
