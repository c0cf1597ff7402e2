/*
 * Groups ten named message kinds for rule, policy and user settings outcomes.
 */
namespace WindowsFirewallControl.Enums {
    public enum MessageType {
        /// <summary>
        /// Members get implicit values from 0 here to 9, so inserting or reordering members
        /// renumbers the ones after them.
        /// </summary>
        RuleAllowed,
        RuleBlocked,
        PolicyRestored,
        PolicyCompleteImported,
        PolicyCompleteExported,
        PolicyPartialImported,
        PolicyPartialExported,
        PolicyInvalid,
        RecommendedRules,
        UserSettingsExported
    }
}
