/*
 * Network locations, with a combined member for each pair of domain, private and public.
 */
namespace WindowsFirewallControl.Enums
{
    public enum Location
    {
        All = 0,
        Domain,
        Private,
        DomainPrivate,
        Public,
        DomainPublic,
        PrivatePublic
    }
}
