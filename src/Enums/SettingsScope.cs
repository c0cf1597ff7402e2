/*
 * Settings scope: per user (zero) or global (one).
 */
namespace WindowsFirewallControl.Enums
{
    public enum SettingsScope
    {
        User = 0,
        Global
    }
}
