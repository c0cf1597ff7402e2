using System.Collections.Generic;
using System.ServiceModel;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl
{
    /// <summary>
    /// The operations of the product's background service, which owns the Windows firewall rules,
    /// the security event log, the settings, activation and the lock. Boolean answers are true
    /// when the service did what was asked. Its callbacks reach the client through IProxyCallback.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(IProxyCallback))]
    public interface IProxyService
    {
        /// <summary>
        /// Registers the caller for callbacks: notifications and refreshes.
        /// </summary>
        [OperationContract]
        bool Subscribe();

        [OperationContract]
        List<RuleData> GetRules();

        [OperationContract]
        bool CreateRule(RuleData ruleData);

        [OperationContract]
        bool ModifyRule(RuleData ruleData);

        [OperationContract]
        bool DeleteRule(RuleData ruleData);

        /// <summary>
        /// Saves the rule's Action and Enabled as the caller set them.
        /// </summary>
        [OperationContract]
        bool ToggleRule(RuleData ruleData);

        /// <summary>
        /// The newest entries of the connection log, newest first: entries is how many entries,
        /// direction 0 out, 1 in, eventId 5156 allowed, 5157 blocked.
        /// </summary>
        [OperationContract]
        List<RuleData> GetLogConnections(int entries, int direction, int eventId);

        [OperationContract]
        bool ClearSecurityEventLog();

        /// <summary>
        /// Adds the rules of a partial policy file, or replaces all rules with those of a complete
        /// one.
        /// </summary>
        [OperationContract]
        bool ImportPolicy(string file);

        /// <summary>
        /// True when the file is a partial policy, as ExportPartialPolicy writes; false for a
        /// complete one, as ExportPolicy writes.
        /// </summary>
        [OperationContract]
        bool IsPartialPolicy(string file);

        [OperationContract]
        bool ExportPolicy(string file);

        [OperationContract]
        bool ExportPartialPolicy(List<RuleData> rules, string file);

        [OperationContract]
        bool RestorePolicy();

        [OperationContract]
        bool RestoreRecommendedRules();

        [OperationContract]
        Profile GetProfile();

        [OperationContract]
        bool SetProfile(Profile profile);

        [OperationContract]
        NotificationLevel GetNotificationLevel();

        [OperationContract]
        bool SetNotificationLevel(NotificationLevel notificationLevel);

        [OperationContract]
        int GetNotificationTimeout();

        [OperationContract]
        bool SetNotificationTimeout(int timeout);

        [OperationContract]
        bool GetNotificationSound();

        [OperationContract]
        bool SetNotificationSound(bool isNotificationSound);

        [OperationContract]
        string GetNotificationSoundFile();

        [OperationContract]
        bool SetNotificationSoundFile(string file);

        [OperationContract]
        Log GetLog();

        [OperationContract]
        bool SetLog(Log log);

        [OperationContract]
        RuleDirection GetDirection();

        [OperationContract]
        bool SetDirection(RuleDirection direction);

        /// <summary>
        /// The profiles new rules apply to.
        /// </summary>
        [OperationContract]
        Location GetLocation();

        [OperationContract]
        bool SetLocation(Location location);

        /// <summary>
        /// The Windows network profiles now active, as bit flags (1 domain, 2 private, 4 public,
        /// int.MaxValue all).
        /// </summary>
        [OperationContract]
        int GetFirewallLocation();

        [OperationContract]
        InboundMode GetInboundMode();

        [OperationContract]
        bool GetShellIntegration(string applicationLocation);

        [OperationContract]
        bool SetShellIntegration(string applicationLocation, bool value);

        [OperationContract]
        bool GetStartWithWindows();

        [OperationContract]
        bool SetStartWithWindows(string applicationLocation, bool value);

        [OperationContract]
        bool GetSecureRules();

        [OperationContract]
        bool SetSecureRules(bool value);

        [OperationContract]
        bool GetSecureBoot();

        [OperationContract]
        bool SetSecureBoot(bool value);

        [OperationContract]
        string GetInstallationId();

        [OperationContract]
        bool GetActivationStatus();

        [OperationContract]
        bool CheckActivationCode(string hashedActivationCode);

        [OperationContract]
        bool SetActivationCode(string hashedActivationCode);

        /// <summary>
        /// True when the program is unlocked.
        /// </summary>
        [OperationContract]
        bool GetLockMode();

        /// <summary>
        /// Locks with the password hash, or unlocks when the hash matches the one kept.
        /// </summary>
        [OperationContract]
        bool SetLockMode(string hash, bool lockMode);

        /// <summary>
        /// Sets the Windows firewall service to start automatically and starts it.
        /// </summary>
        [OperationContract]
        bool EnableService(string serviceName);

        [OperationContract]
        bool ExecuteExternalApplication(int index);

        /// <summary>
        /// Uninstalls: 0 resets the firewall to the Windows defaults, 1 restores the rules found at
        /// installation, 2 keeps the current rules.
        /// </summary>
        [OperationContract]
        bool Uninstall(int option);

        /// <summary>
        /// Whether notifications open on top of other windows.
        /// </summary>
        [OperationContract]
        bool GetNotificationTopMost();

        [OperationContract]
        bool SetNotificationTopMost(bool value);

        /// <summary>
        /// The timed restore: when active, the service goes back to the restore profile after the
        /// timeout (minutes) once the profile was changed.
        /// </summary>
        [OperationContract]
        bool GetRestoreActive();

        [OperationContract]
        bool SetRestoreActive(bool value);

        [OperationContract]
        Profile GetRestoreProfile();

        [OperationContract]
        bool SetRestoreProfile(Profile profile);

        [OperationContract]
        int GetRestoreTimeout();

        [OperationContract]
        bool SetRestoreTimeout(int timeout);
    }
}
