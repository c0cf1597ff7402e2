/*
 * Keys for stored settings: hot keys; column order, size and visibility for the log and rules
 * lists; log and rules filters; window placements; user color and DPI; the last policy path; and
 * URLs for checking an IP, file, WhoIs or port.
 */
namespace WindowsFirewallControl.Proxy {
    public enum RegValue {
        HotKeyMainPanel,
        HotKeyRulesPanel,
        LogColumnsOrder,
        LogColumnsSize,
        LogColumnsVisibility,
        LogConnections,
        LogDirection,
        LogTimeFrame,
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
        UserDpi,
        UserLastPolicyPath,
        UrlCheckIp,
        UrlCheckFile,
        UrlCheckWhoIs,
        UrlCheckPort
    }
}
