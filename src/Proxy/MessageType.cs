/*
 * Message kinds: single and multiple allow or block results, already-applied rules, policy
 * restore, import and export outcomes, invalid policy, and recommended rules.
 */
namespace WindowsFirewallControl.Proxy {
    public enum MessageType {
        RuleAllowed,
        RuleBlocked,
        AlreadyAllowed,
        AlreadyBlocked,
        PolicyRestored,
        PolicyCompleteImported,
        PolicyCompleteExported,
        PolicyPartialImported,
        PolicyPartialExported,
        PolicyInvalid,
        RulesAllowed,
        RulesBlocked,
        RecommendedRules
    }
}
