namespace WindowsFirewallControl.Update
{
    /// <summary>
    /// The update check's proxy, edited by the proxy configuration dialog; the dialog writes it back
    /// only when confirmed.
    /// </summary>
    class ProxyData
    {
        public bool IsProxyEnabled { get; set; }
        public string Address { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
