/*
 * Rule action: Allow is zero and Block is one.
 */
namespace WindowsFirewallControl.Enums
{
    public enum RuleAction
    {
        Allow = 0,
        Block
    }
}
