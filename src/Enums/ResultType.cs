/*
 * Lists the outcomes the result dialog can report, with fixed numeric values for allowed or
 * blocked rules and for policy, recommended-rule and settings operations.
 */
namespace WindowsFirewallControl.Enums
{
    public enum ResultType
    {
        RuleAllowed = 0,
        RuleBlocked = 1,
        PolicyRestored = 2,
        PolicyCompleteImported = 3,
        PolicyCompleteExported = 4,
        PolicyPartialImported = 5,
        PolicyPartialExported = 6,
        PolicyError = 7,
        PolicyImportFailed = 8,
        PolicyExportFailed = 9,
        RecommendedRules = 10,
        UserSettingsExported = 11
    }
}
