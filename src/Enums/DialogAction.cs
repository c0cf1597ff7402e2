/*
 * Distinct dialog actions, numbered from zero in declaration order, ImportComplete through
 * ReconfirmSecureRules.
 */
namespace WindowsFirewallControl.Enums
{
    public enum DialogAction
    {
        ImportComplete = 0,
        ImportPartial,
        RestoreOriginal,
        RestoreRecommended,
        NotActivated,
        ClearLog,
        DisableNotifications,
        UserSettingsImport,
        ConfirmSecureRules,
        ReconfirmSecureRules
    }
}
