namespace WindowsFirewallControl.Enums
{
    /// <summary>
    /// How the firewall treats inbound connections that no rule matches.
    /// </summary>
    public enum InboundMode
    {
        Allow = 0,
        AllowAll,
        Block,
        BlockAll
    }
}
