/*
 * Rule enabled state, where Yes is zero and No is one.
 */
namespace WindowsFirewallControl.Enums
{
    public enum RuleEnabled
    {
        Yes = 0,
        No,
    }
}
