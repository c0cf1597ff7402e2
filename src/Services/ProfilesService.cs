namespace WindowsFirewallControl.Services
{
    /// <summary>
    /// Names of the program's rule groups and of its own rules.
    /// </summary>
    internal static class ProfilesService
    {
        /// <summary>
        /// Group of the rules the program creates (the older windows write the same text).
        /// </summary>
        internal const string DefaultGroup = "Windows Firewall Control";

        /// <summary>
        /// Group of the temporary rules made from notifications.
        /// </summary>
        internal const string TemporaryGroup = "Temporary Rules";

        /// <summary>
        /// Names of the program's own rules, left out when selected rules are exported.
        /// </summary>
        internal const string InboundRule = DefaultGroup + " (inbound)";

        internal const string OutboundRule = DefaultGroup + " (outbound)";
    }
}
