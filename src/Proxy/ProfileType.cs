/*
 * Flag values for firewall profiles; combined members OR the single bits, and All uses
 * int.MaxValue.
 */
namespace WindowsFirewallControl.Proxy
{
  public enum ProfileType
  {
    All = int.MaxValue,
    Domain = 1,
    Private = 2,
    DomainPrivate = 1 | 2,
    Public = 4,
    DomainPublic = 1 | 4,
    PrivatePublic = 2 | 4,
  }
}
