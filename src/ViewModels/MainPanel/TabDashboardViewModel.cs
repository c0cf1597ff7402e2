/*
 * Fills a dashboard tab with localized firewall state, inbound mode, outbound mode and location
 * text, taken from Manager.Instance's profile and proxy client. UpdateStatus writes these values
 * through setters that also notify the matching color binding. The color and icon properties keep
 * no state; they compare the stored text against fresh translation lookups. GlobalColor and
 * GlobalPath depend on several texts, so UpdateStatus notifies them only once all the texts are
 * set.
 */
using System.Windows.Input;
using WindowsFirewallControl.Common;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Interfaces;

namespace WindowsFirewallControl.ViewModels.MainPanel
{
    internal class TabDashboardViewModel : BaseViewModel, ITabViewModel
    {
        /// <summary>
        /// Runs UpdateStatus at once so the bindings have text when first shown; any later refresh
        /// needs another call.
        /// </summary>
        internal TabDashboardViewModel()
        {
            UpdateStatus();
        }

        internal void UpdateStatus()
        {
            switch (Manager.Instance.Profile)
            {
                case Profile.High:
                    FirewallState = TranslationService.GetValue("074");
                    InboundMode = TranslationService.GetValue("081");
                    OutboundMode = TranslationService.GetValue("081");
                    break;

                // Medium and Low ask the proxy client for the inbound text, while High and
                // Disabled set both directions to one fixed key.
                case Profile.Medium:
                    FirewallState = TranslationService.GetValue("074");
                    InboundMode = GetInboundMode();
                    OutboundMode = TranslationService.GetValue("080");
                    break;

                case Profile.Low:
                    FirewallState = TranslationService.GetValue("074");
                    InboundMode = GetInboundMode();
                    OutboundMode = TranslationService.GetValue("079");
                    break;

                case Profile.Disabled:
                    FirewallState = TranslationService.GetValue("075");
                    InboundMode = TranslationService.GetValue("078");
                    OutboundMode = TranslationService.GetValue("078");
                    break;
            }

            // Only locations 1, 2, 4 and int.MaxValue change FirewallLocation; 3 or any other
            // value keeps the previous text.
            switch (Manager.Instance.ProxyClient.GetFirewallLocation())
            {
                case 1:
                    FirewallLocation = TranslationService.GetValue("775");
                    break;
                case 2:
                    FirewallLocation = TranslationService.GetValue("776");
                    break;
                case 4:
                    FirewallLocation = TranslationService.GetValue("777");
                    break;
                case int.MaxValue:
                    FirewallLocation = TranslationService.GetValue("778");
                    break;
                case 3:
                    break;
            }

            // These two read all three texts and no setter raises them, so they are notified here,
            // after every text is set.
            OnPropertyChanged("GlobalColor");
            OnPropertyChanged("GlobalPath");
        }

        /// <summary>
        /// Maps the proxy client's inbound mode to translated text, reusing keys from the profile
        /// switch; an unmatched mode gives an empty string, which InboundModeColor shows as green.
        /// </summary>
        private string GetInboundMode()
        {
            switch (Manager.Instance.ProxyClient.GetInboundMode())
            {
                case Enums.InboundMode.AllowAll:
                    return TranslationService.GetValue("078");
                case Enums.InboundMode.Allow:
                    return TranslationService.GetValue("079");
                case Enums.InboundMode.BlockAll:
                    return TranslationService.GetValue("081");
                case Enums.InboundMode.Block:
                    return TranslationService.GetValue("080");
            }

            return string.Empty;
        }

        #region Declarations

        private string m_FirewallState;
        private string m_InboundMode;
        private string m_OutboundMode;
        private string m_FirewallLocation;
        private const string m_ColorGreen = "#FF57B573";
        private const string m_ColorOrange = "#FFFF9200";
        private const string m_ColorRed = "#FFD33D41";

        #endregion

        #region Bindings

        public ICommand HelpCommand { get; } = new RelayCommand(() => Manager.Instance.OpenHelpFile(11));

        /// <summary>
        /// The setter also notifies FirewallStateColor, because that getter-only property is
        /// computed from this text.
        /// </summary>
        public string FirewallState
        {
            get { return m_FirewallState; }
            set
            {
                m_FirewallState = value;
                OnPropertyChanged("FirewallState");
                OnPropertyChanged("FirewallStateColor");
            }
        }

        public string InboundMode
        {
            get { return m_InboundMode; }
            set
            {
                m_InboundMode = value;
                OnPropertyChanged("InboundMode");
                OnPropertyChanged("InboundModeColor");
            }
        }

        public string OutboundMode
        {
            get { return m_OutboundMode; }
            set
            {
                m_OutboundMode = value;
                OnPropertyChanged("OutboundMode");
                OnPropertyChanged("OutboundModeColor");
            }
        }

        public string FirewallLocation
        {
            get { return m_FirewallLocation; }
            set
            {
                m_FirewallLocation = value;
                OnPropertyChanged("FirewallLocation");
            }
        }

        public string FirewallStateColor => FirewallState == TranslationService.GetValue("075") ? m_ColorRed : m_ColorGreen;

        /// <summary>
        /// Example: the Disabled profile sets the text for key "078", so this is red; the High
        /// profile's "081" text gives green.
        /// </summary>
        public string InboundModeColor => InboundMode == TranslationService.GetValue("078") || InboundMode == TranslationService.GetValue("079") ? m_ColorRed : m_ColorGreen;

        /// <summary>
        /// Example: the Low profile sets outbound to the "079" text, which gives orange; Disabled
        /// gives red; Medium and High give green.
        /// </summary>
        public string OutboundModeColor => OutboundMode == TranslationService.GetValue("078") ? m_ColorRed : OutboundMode == TranslationService.GetValue("079") ? m_ColorOrange : m_ColorGreen;

        /// <summary>
        /// Disabled comes first and gives red; otherwise the "079" text in either direction gives
        /// orange, and the Low profile always sets it for outbound.
        /// </summary>
        public string GlobalColor => FirewallState == TranslationService.GetValue("075") ? m_ColorRed : InboundMode == TranslationService.GetValue("079") || OutboundMode == TranslationService.GetValue("079") ? m_ColorOrange : m_ColorGreen;

        /// <summary>
        /// Uses the same condition as a non-green GlobalColor; both geometries draw two arcs from x
        /// 0 to 23, then either vertical strokes or a three-point polyline.
        /// </summary>
        public string GlobalPath => FirewallState == TranslationService.GetValue("075") || InboundMode == TranslationService.GetValue("079") || OutboundMode == TranslationService.GetValue("079") ? "M 0,12 A 1,1 0 0 1 23,12 M 0,12 A 1,1 1 0 0 23,12 M 11.5,4 11.5,16 M 11.5,18 11.5,20" : "M 0,12 A 1,1 0 0 1 23,12 M 0,12 A 1,1 1 0 0 23,12 M 6,12 11,17 17,7";

        #endregion
    }
}
