/*
 * The two actions a rule can take: allow or block.
 */
namespace WindowsFirewallControl.Proxy {
    public enum RuleAction {
        Allow,
        Block
    }
}
