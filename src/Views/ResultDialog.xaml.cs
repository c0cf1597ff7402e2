/*
 * Shows a small notification window with the outcome of a firewall or settings operation, then
 * closes it after a few seconds or on any mouse click. The constructor places the window, fills
 * its two text fields through UpdateMessage and starts a one-second timer. Each tick raises
 * Elapsed until TimerElapsed closes the window on the UI thread. Closing reopens any main or rules
 * panel the shared view manager still holds, clears the manager's dialog reference and releases
 * the timer.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Views
{
    /// <summary>
    /// Logique d'interaction pour ResultDialog.xaml.
    /// </summary>
    public partial class ResultDialog : DialogBase
    {
        #region Core
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why TimerElapsed
        /// passes Close to the dispatcher.
        /// </summary>
        private readonly Timer m_Timer;
        /// <summary>
        /// A null owner gives a topmost toast in the screen corner; otherwise the dialog is centred
        /// on its owner.
        /// </summary>
        public ResultDialog(ResultType resultType, Window owner, string filePath = "")
        {
            if (owner == null)
            {
                Topmost = true;
                Width = 390;
                Height = 70;
                // Places the window 6 pixels in from the bottom-right corner of the work area, so
                // it stays clear of the taskbar; for example a work area from 0 to 1920 gives Left =
                // 1920 - 390 - 6 = 1524.
                Left = SystemParameters.WorkArea.Right - Width - 6;
                Top = SystemParameters.WorkArea.Bottom - Height - 6;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Owner = owner;
            }

            // Must run before UpdateMessage, since it creates the MessageText and DetailText
            // elements that method writes to.
            InitializeComponent();
            UpdateMessage(resultType, filePath);

            // Started last, so the countdown begins only once the content is set; ticks every 1000
            // ms.
            m_Timer = new Timer { Interval = 1000 };
            m_Timer.Elapsed += TimerElapsed;
            m_Timer.Enabled = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Number of timer ticks counted so far; TimerElapsed closes the window once it has reached
        /// 5.
        /// </summary>
        public int Elapsed { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// A press of any mouse button on the window dismisses it at once.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            Close();
            base.OnMouseDown(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (Manager.Instance.ViewManager.MainPanel != null)
            {
                Manager.Instance.ViewManager.OpenMainPanel();
            }

            if (Manager.Instance.ViewManager.RulesPanel != null)
            {
                Manager.Instance.ViewManager.OpenRulesPanel();
            }

            // Unhooking and disposing the timer stops later ticks from calling Close on a window
            // that is already closing.
            Manager.Instance.ViewManager.ResultDialog = null;
            m_Timer.Elapsed -= TimerElapsed;
            m_Timer.Dispose();
            base.OnClosing(e);
        }

        public void UpdateMessage(ResultType resultType, string filePath)
        {
            // Default detail is the given path, or the translated not-available text when the path
            // is blank; several cases below replace it.
            DetailText.Text = string.IsNullOrWhiteSpace(filePath) ? TranslationService.GetValue("784") : filePath; // N/A

            switch (resultType)
            {
                case ResultType.RuleAllowed:
                    MessageText.Text = $"{TranslationService.GetValue("012")} :"; // Application allowed
                    // Unlike the default, an empty path stays empty here rather than showing the
                    // not-available text.
                    DetailText.Text = filePath;
                    break;
                case ResultType.RuleBlocked:
                    MessageText.Text = $"{TranslationService.GetValue("013")} :"; // Application blocked
                    DetailText.Text = filePath;
                    break;
                case ResultType.PolicyCompleteImported:
                    MessageText.Text = $"{TranslationService.GetValue("016")} :"; // Policy imported
                    break;
                case ResultType.PolicyCompleteExported:
                    MessageText.Text = $"{TranslationService.GetValue("017")} :"; // Policy exported
                    break;
                case ResultType.PolicyPartialImported:
                    MessageText.Text = $"{TranslationService.GetValue("022")} :"; // Partial policy imported
                    break;
                case ResultType.PolicyPartialExported:
                    MessageText.Text = $"{TranslationService.GetValue("023")} :"; // Partial policy exported
                    break;
                case ResultType.PolicyImportFailed:
                    MessageText.Text = $"{TranslationService.GetValue("024")} :"; // Partial policy import error
                    break;
                case ResultType.PolicyExportFailed:
                    MessageText.Text = $"{TranslationService.GetValue("025")} :"; // Partial policy export error
                    break;
                case ResultType.PolicyRestored:
                    MessageText.Text = TranslationService.GetValue("018"); // Policy restored 
                    // The restore time uses invariant formatting, so the text does not depend on
                    // the user's culture settings.
                    DetailText.Text = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                    break;
                case ResultType.PolicyError:
                    MessageText.Text = TranslationService.GetValue("422"); // Policy error 
                    break;
                case ResultType.RecommendedRules:
                    MessageText.Text = TranslationService.GetValue("418"); // Recommended rules imported
                    DetailText.Text = TranslationService.GetValue("419");
                    break;
                case ResultType.UserSettingsExported:
                    MessageText.Text = $"{TranslationService.GetValue("328")} :"; // User settings exported
                    break;
                default:
                    // Unknown values leave MessageText as set in XAML or by an earlier call, with
                    // only DetailText updated.
                    return;
            }
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Ticks one to five raise Elapsed from 0 to 5, and the sixth tick closes the window,
            // so it stays open about six seconds; Invoke blocks this thread until Close has run.
            if (Elapsed == 5)
                Application.Current.Dispatcher.Invoke(Close);
            else
                Elapsed++;
        }

        #endregion
    }
}
