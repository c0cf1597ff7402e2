using System.ServiceModel;
using WindowsFirewallControl.Data;

namespace WindowsFirewallControl
{
    public interface IProxyCallback
    {
        /// <summary>
        /// One-way, so the service sends the rule notification without waiting for the client to
        /// answer.
        /// </summary>
        [OperationContract (IsOneWay = true)]
        void NotificationCallback (RuleData ruleData);        

        /// <summary>
        /// One-way. The service raises it after its rules changed (0), its connection log
        /// changed (1), whoever changed them, or its timed restore changed the profile (2); the
        /// client hands it on as ProxyClient.CallbackRefresh.
        /// </summary>
        [OperationContract (IsOneWay = true)]
        void RefreshCallback (int input);
    }
}

// The oldest version's enums. The program uses WindowsFirewallControl.Enums and .Proxy; these
// stay for the oldest windows, whose names the newer enums lack.
namespace WindowsFirewallControl.Legacy
{
    public enum DialogAction
    {
        Import,
        Restore,
        NotActivated
    }

    public enum Location
    {
        OwnerWindow,
        Desktop
    }

    public enum MessageType
    {
        RuleAllowed,
        RuleBlocked,
        AlreadyAllowed,
        AlreadyBlocked,
        PolicyRestored,
        PolicyImported,
        PolicyExported,
        RulesAllowed,
        RulesBlocked
    }

    public enum NotificationLevel
    {
        High,
        Medium,
        Low,
        Disabled
    }

    public enum OwnerParent
    {
        MainWindowView,
        ManageRulesView
    }

    public enum Profile
    {
        High,
        Medium,
        Low,
        Disabled,
        NotSet
    }

    /// <summary>
    /// Values are bit flags: Domain 1, Private 2, Public 4, and combinations are their sums, e.g.
    /// DomainPublic = 1 + 4 = 5.
    /// </summary>
    public enum ProfileType
    {
        /// <summary>
        /// All is int.MaxValue, so every profile bit is set.
        /// </summary>
        All = 2147483647,
        Domain = 1,
        Private = 2,
        DomainPrivate = 3,
        Public = 4,
        DomainPublic = 5,
        PrivatePublic = 6
    }

    public enum RegValue
    {
        ColumnsOrderLog,
        ColumnsOrderRules,
        ColumnsVisibilityLog,
        ColumnsVisibilityRules,
        Display,
        Dpi,
        Filter,
        HotKeyControlPanel,
        HotKeyManageRules,
        PlacementNotification,
        PlacementManageRules,
        PlacementControlPanel
    }

    public enum RuleType
    {
        Outbound,
        Inbound,
        BothWays,
        NotSet
    }

    public enum Updates
    {
        NoNewVersion,
        NewVersion,
        DownloadCompleted,
        CantConnect
    }
}
