/*
 * Location bits Domain 1, Private 2, Public 4; for example, DomainPublic 5 = 1 | 4.
 */
namespace WindowsFirewallControl.Proxy {
    public enum Location {
        All = 0x7FFFFFFF,
        Domain = 1,
        Private = 2,
        DomainPrivate = 3,
        Public = 4,
        DomainPublic = 5,
        PrivatePublic = 6
    }
}
