namespace WindowsFirewallControl.Update
{
    /// <summary>
    /// Update check settings edited by the proxy configuration dialog; the dialog writes them back
    /// only when confirmed.
    /// </summary>
    class ProxyData
    {
        public bool IsAutomaticUpdate { get; set; }
        public bool IsProxyEnabled { get; set; }
        public string Address { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
