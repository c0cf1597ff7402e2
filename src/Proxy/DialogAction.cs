/*
 * Dialog actions: import outcomes, restore, not activated, clearing the log, disabling
 * notifications.
 */
namespace WindowsFirewallControl.Proxy {
    public enum DialogAction {
        ImportComplete,
        ImportPartial,
        Restore,
        NotActivated,
        ClearLog,
        DisableNotifications,
    }
}
