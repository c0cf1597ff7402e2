/*
 * Each member names one saved value. Manager and App pass the member to RegistryServices.GetValue
 * or SetValue; UserColor, for example, holds the colour text Manager writes back.
 */
namespace WindowsFirewallControl.Enums
{
    /// <summary>
    /// Names of the values the program saves in the user's registry key.
    /// </summary>
    public enum RegValue
    {
        /// <summary>
        /// If both hot keys hold the same string, a press opens the main panel, since
        /// OnHotKeyPressed checks it first.
        /// </summary>
        HotKeyMainPanel,
        HotKeyRulesPanel,
        LogColumnsOrder,
        LogColumnsSize,
        LogColumnsVisibility,
        LogConnections,
        LogDays,
        LogDirection,
        LogEntries,
        LogTimeFrame,
        RulesColumnsFreeze,
        RulesColumnsOrder,
        RulesColumnsSize,
        RulesColumnsVisibility,
        RulesDisplay,
        RulesFilter,
        PlacementMainPanel,
        PlacementRulesPanel,
        PlacementNotification,
        PlacementProperties,
        UserColor,
        UserConfirmDeletion,
        UserConfirmProfile,
        UserConfirmRule,
        UserLastPolicyPath,
        /// <summary>
        /// UrlCheckIp and UrlCheckWhoIs are read once at start; UrlCheckFile is read again at each
        /// file check.
        /// </summary>
        UrlCheckIp,
        UrlCheckFile,
        UrlCheckWhoIs,
        UrlCheckPort
    }
}
