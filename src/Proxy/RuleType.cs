/*
 * Rule directions, with BothWays and NotSet as extra values.
 */
namespace WindowsFirewallControl.Proxy
{
  public enum RuleType
  {
    Outbound = 0,
    Inbound = 1,
    BothWays = 2,
    NotSet = 3,
  };
}
