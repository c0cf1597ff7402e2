/*
 * Backs the profiles tab: four radio-style flags for the current firewall profile, and the restore
 * settings (on or off, the profile to restore chosen by index, and the timeout). GetProfile fills
 * the flags from Manager.Instance.Profile and raises a change for every property; the constructor
 * calls it and then copies the restore values. The profile setters write Manager.Instance.Profile
 * and refresh the current icon. The restore setters store each value in Manager.Instance and also
 * send it through ProxyClient.
 */
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;

namespace WindowsFirewallControl.ViewModels.MainPanel {
    public class TabProfilesViewModel : BaseViewModel, ITabViewModel {
        private bool m_IsHigh;
        private bool m_IsMedium;
        private bool m_IsLow;
        private bool m_IsDisabled;
        private bool m_IsRestoreActive;
        private int m_RestoreProfile;
        private int m_RestoreTimeout;

        public TabProfilesViewModel() {
            GetProfile();
            IsAvailable = Manager.Instance.IsAvailable;
            m_IsRestoreActive = Manager.Instance.IsRestoreActive;
            m_RestoreTimeout = Manager.Instance.RestoreTimeout;
            // Maps the restore profile to selector indices 0 to 3; NotSet matches no case and
            // leaves the default 0, so it shows as High.
            switch (Manager.Instance.RestoreProfile) {
            case Profile.High:
                m_RestoreProfile = 0;
                break;
            case Profile.Medium:
                m_RestoreProfile = 1;
                break;
            case Profile.Low:
                m_RestoreProfile = 2;
                break;
            case Profile.Disabled:
                m_RestoreProfile = 3;
                break;
            }
        }

        public bool IsHigh
        {
            get { return m_IsHigh; }
            set
            {
                // Only a true value changes the profile, so the deselected radio button's false
                // write has no effect; these setters raise no change themselves.
                m_IsHigh = value;
                if (m_IsHigh)
                {
                    Manager.Instance.Profile = Profile.High;
                    Manager.Instance.SetCurrentIcon(Manager.Instance.Profile);
                }
            }
        }

        public bool IsMedium
        {
            get { return m_IsMedium; }
            set
            {
                m_IsMedium = value;
                if (m_IsMedium)
                {
                    Manager.Instance.Profile = Profile.Medium;
                    Manager.Instance.SetCurrentIcon(Manager.Instance.Profile);
                }
            }
        }

        public bool IsLow
        {
            get { return m_IsLow; }
            set
            {
                m_IsLow = value;
                if (m_IsLow)
                {
                    Manager.Instance.Profile = Profile.Low;
                    Manager.Instance.SetCurrentIcon(Manager.Instance.Profile);
                }
            }
        }

        public bool IsDisabled
        {
            get { return m_IsDisabled; }
            set
            {
                m_IsDisabled = value;
                if (m_IsDisabled)
                {
                    Manager.Instance.Profile = Profile.Disabled;
                    Manager.Instance.SetCurrentIcon(Manager.Instance.Profile);
                }
            }
        }

        public bool IsRestoreActive
        {
            get { return m_IsRestoreActive; }
            set
            {
                // The equality check skips the Manager write and the proxy call when nothing
                // changed.
                if (m_IsRestoreActive == value) return;
                m_IsRestoreActive = value;
                Manager.Instance.IsRestoreActive = m_IsRestoreActive;
                Manager.Instance.ProxyClient.SetRestoreActive(m_IsRestoreActive);
                OnPropertyChanged("IsRestoreActive");
            }
        }

        public int RestoreProfile
        {
            get { return m_RestoreProfile; }
            set
            {
                // The index is stored even when it is outside 0 to 3, for example -1. In that case
                // Manager.Instance.RestoreProfile keeps its previous value, and that previous
                // value is what the proxy is sent again.
                m_RestoreProfile = value;
                switch (m_RestoreProfile) {
                case 0:
                    Manager.Instance.RestoreProfile = Profile.High;
                    break;
                case 1:
                    Manager.Instance.RestoreProfile = Profile.Medium;
                    break;
                case 2:
                    Manager.Instance.RestoreProfile = Profile.Low;
                    break;
                case 3:
                    Manager.Instance.RestoreProfile = Profile.Disabled;
                    break;
                }
                // Sends the Manager value after the mapping, so the proxy receives a Profile
                // rather than the index.
                Manager.Instance.ProxyClient.SetRestoreProfile(Manager.Instance.RestoreProfile);
                OnPropertyChanged("RestoreProfile");
            }
        }

        public int RestoreTimeout
        {
            get { return m_RestoreTimeout; }
            set
            {
                // The equality check skips the Manager write and the proxy call when nothing
                // changed.
                if (m_RestoreTimeout == value) return;
                m_RestoreTimeout = value;
                Manager.Instance.RestoreTimeout = m_RestoreTimeout;
                Manager.Instance.ProxyClient.SetRestoreTimeout(m_RestoreTimeout);
                OnPropertyChanged("RestoreTimeout");
            }
        }

        /// <summary>
        /// Sets exactly one flag to match Manager.Instance.Profile; for NotSet, all four flags keep
        /// their previous values.
        /// </summary>
        public void GetProfile() {
            switch (Manager.Instance.Profile) {
            case Profile.High:
                m_IsHigh = true;
                m_IsMedium = false;
                m_IsLow = false;
                m_IsDisabled = false;
                break;
            case Profile.Medium:
                m_IsHigh = false;
                m_IsMedium = true;
                m_IsLow = false;
                m_IsDisabled = false;
                break;
            case Profile.Low:
                m_IsHigh = false;
                m_IsMedium = false;
                m_IsLow = true;
                m_IsDisabled = false;
                break;
            case Profile.Disabled:
                m_IsHigh = false;
                m_IsMedium = false;
                m_IsLow = false;
                m_IsDisabled = true;
                break;
            }
            // Passes an empty property name, the WPF signal that all properties changed, so
            // bindings read all four flags again at once.
            OnPropertyChanged(string.Empty);
        }
    }
}
