/*
 * Update check outcomes: no new version, new version, download completed, or connection blocked or
 * failing through a proxy.
 */
namespace WindowsFirewallControl.Proxy {
    public enum Updates {
        NoNewVersion,
        NewVersion,
        DownloadCompleted,
        CantConnectBlocked,
        CantConnectProxy
    }
}
