/*
 * Backs the options tab. It loads settings once at construction from the proxy client, the
 * registry and Manager, then writes each change back to where it came from. Shell integration,
 * startup, secure rules and secure boot change their fields only when the proxy client reports
 * success. Hot key texts are plain bound strings. The colour is edited as three channels that
 * rebuild a brush on every change, and the URL choices are saved to the registry and mirrored into
 * Manager.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Media;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Interfaces;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.ViewModels.MainPanel
{
    public class TabOptionsViewModel : BaseViewModel, ITabViewModel
    {
        public TabOptionsViewModel()
        {
            // Fields are filled directly, bypassing the setters, so loading does not call back
            // into the proxy client.
            m_IsShellIntegration = Manager.Instance.ProxyClient.GetShellIntegration(App.ApplicationLocation);

            m_IsStartWithWindows = Manager.Instance.ProxyClient.GetStartWithWindows();
            m_IsSecureRules = Manager.Instance.ProxyClient.GetSecureRules();
            m_IsSecureBoot = Manager.Instance.ProxyClient.GetSecureBoot();
            // A missing registry value shows as None.
            MpHotKeyText = RegistryServices.GetValue(RegValue.HotKeyMainPanel) ?? "None";
            RpHotKeyText = RegistryServices.GetValue(RegValue.HotKeyRulesPanel) ?? "None";
            IsAvailable = Manager.Instance.IsAvailable;

            // Channels are read from Manager's brush rather than the main panel's. They are stored
            // in fields so that no brush is written during construction.
            m_Red = Manager.Instance.Color.Color.R;
            m_Green = Manager.Instance.Color.Color.G;
            m_Blue = Manager.Instance.Color.Color.B;
        }

        private bool m_IsShellIntegration;
        public bool IsShellIntegration
        {
            get { return m_IsShellIntegration; }
            set
            {
                // Equal values return early, so the proxy client is called only for real changes.
                if(m_IsShellIntegration==value)
                    return;

                // On failure the field keeps its old value. No change notice is raised in either
                // case.
                if (Manager.Instance.ProxyClient.SetShellIntegration(App.ApplicationLocation, value))
                {
                    m_IsShellIntegration = value;
                }
            }
        }

        private bool m_IsStartWithWindows;
        public bool IsStartWithWindows
        {
            get { return m_IsStartWithWindows; }
            set
            {
                if(m_IsStartWithWindows==value)
                    return;

                if (Manager.Instance.ProxyClient.SetStartWithWindows(App.ApplicationLocation, value))
                {
                    m_IsStartWithWindows = value;
                }
            }
        }

        private bool m_IsSecureRules;
        public bool IsSecureRules
        {
            get { return m_IsSecureRules; }
            set
            {
                if(m_IsSecureRules==value)
                    return;

                if (Manager.Instance.ProxyClient.SetSecureRules(value))
                {
                    m_IsSecureRules = value;
                }
            }
        }

        private bool m_IsSecureBoot;
        public bool IsSecureBoot
        {
            get { return m_IsSecureBoot; }
            set
            {
                if(m_IsSecureBoot==value)
                    return;

                if (Manager.Instance.ProxyClient.SetSecureBoot(value))
                {
                    m_IsSecureBoot = value;
                }
            }
        }
       
        private string m_MpHotKeyText;
        public string MpHotKeyText
        {
            get { return m_MpHotKeyText; }

            // Only the text is stored; nothing here writes it to the registry.
            set
            {
                if (m_MpHotKeyText == value)
                    return;

                m_MpHotKeyText = value;
                OnPropertyChanged("MpHotKeyText");
            }
        }

        private string m_RpHotKeyText;
        public string RpHotKeyText
        {
            get { return m_RpHotKeyText; }

            set
            {
                if (m_RpHotKeyText == value)
                    return;

                m_RpHotKeyText = value;
                OnPropertyChanged("RpHotKeyText");
            }
        }

        /// <summary>
        /// This property reads the brush from the main panel and writes it to Manager.Instance.Color
        /// and to the main panel, which saves its colour when it closes.
        /// </summary>
        public SolidColorBrush Color
        {
            get { return Manager.Instance.ViewManager.MainPanel.Color; }
            set { Manager.Instance.Color = value; Manager.Instance.ViewManager.MainPanel.Color = value; }
        }

        private int m_Red;
        public int Red
        {
            get { return m_Red; }
            // There is no equality check, so every assignment, even of the same number, raises Red
            // and rebuilds the brush through SetColor.
            set
            {
                m_Red = value;
                OnPropertyChanged("Red");
                SetColor();
            }
        }

        private int m_Green;
        public int Green
        {
            get { return m_Green; }
            set
            {
                m_Green = value;
                OnPropertyChanged("Green");
                SetColor();
            }
        }

        private int m_Blue;
        public int Blue
        {
            get { return m_Blue; }
            set
            {
                m_Blue = value;
                OnPropertyChanged("Blue");
                SetColor();
            }
        }

        /// <summary>
        /// In the default unchecked context the casts keep only the low eight bits, so channels
        /// outside 0 to 255 wrap: 256 becomes 0 and 300 becomes 44. Alpha is always fully opaque.
        /// </summary>
        private void SetColor()
        {
            Color = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, (byte)m_Red, (byte)m_Green, (byte)m_Blue));
        }

        public List<string> UrlsCheckIp { get { return UrlServices.UrlCheckIp; } }
        public List<string> UrlsCheckFile { get { return UrlServices.UrlCheckFile; } }
        public List<string> UrlsCheckWhoIs { get { return UrlServices.UrlCheckWhoIs; } }
        public List<string> UrlsCheckPort { get { return UrlServices.UrlCheckPort; } }

        public int UrlCheckIp
        {
            get { return Manager.Instance.UrlCheckIp; }
            set
            {
                // The choice is saved as invariant-culture text (2 becomes "2") before Manager is
                // updated. The getter reads Manager, not the registry.
                RegistryServices.SetValue(RegValue.UrlCheckIp, value.ToString(CultureInfo.InvariantCulture));
                Manager.Instance.UrlCheckIp = value;
            }
        }

        public int UrlCheckWhoIs
        {
            get { return Manager.Instance.UrlCheckWhoIs; }
            set
            {
                // Same save-then-mirror order as UrlCheckIp, using the WhoIs registry value.
                RegistryServices.SetValue(RegValue.UrlCheckWhoIs, value.ToString(CultureInfo.InvariantCulture));
                Manager.Instance.UrlCheckWhoIs = value;
            }
        }
    }
}
