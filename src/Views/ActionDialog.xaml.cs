/*
 * A confirmation dialog whose text depends on the action it was built with. Message maps each
 * DialogAction to a translated string, and YesClick sets Action and closes. Action stays false
 * unless YesClick runs.
 */
using System.Windows;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using WindowsFirewallControl.Utils;

namespace WindowsFirewallControl.Views
{
    /// <summary>
    /// Asks the user to confirm an action; Action is true only when Yes was chosen.
    /// </summary>
    public partial class ActionDialog : DialogBase
    {
        private readonly DialogAction m_DialogAction;

        public ActionDialog(DialogAction dialogAction)
        {
            // Set before InitializeComponent, so Message already returns the action's text if it
            // is read while the view loads.
            m_DialogAction = dialogAction;
            InitializeComponent();
        }

        public string Message
        {
            get
            {
                // Each case returns the text under one translation key. For example, ClearLog
                // reads key 420 and DisableNotifications reads key 759.
                switch (m_DialogAction)
                {
                    case DialogAction.ImportComplete:
                        return TranslationService.GetValue("414");
                    case DialogAction.ImportPartial:
                        return TranslationService.GetValue("421");
                    case DialogAction.RestoreOriginal:
                        return TranslationService.GetValue("415");
                    case DialogAction.RestoreRecommended:
                        return TranslationService.GetValue("423");
                    case DialogAction.NotActivated:
                        return TranslationService.GetValue("218");
                    case DialogAction.ClearLog:
                        return TranslationService.GetValue("420");
                    case DialogAction.DisableNotifications:
                        return TranslationService.GetValue("759");
                    case DialogAction.UserSettingsImport:
                        return TranslationService.GetValue("329");
                    case DialogAction.ConfirmSecureRules:
                        return TranslationService.GetValue("460");
                    case DialogAction.ReconfirmSecureRules:
                        return TranslationService.GetValue("466");
                    // An action without a case gets null, and the dialog shows no message for it.
                    // A new DialogAction value needs its own case here.
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// False by default. The internal setter lets other code in the assembly change it too.
        /// </summary>
        internal bool Action { get; set; }

        private void YesClick(object sender, RoutedEventArgs e)
        {
            // Set before Close, so a caller that reads Action after ShowDialog returns sees true.
            Action = true;
            Close();
        }
    }
}
