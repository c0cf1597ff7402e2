// The stand-in for the product's background service. It does the work for real on its own
// files: rules and settings in a JSON file, the connection log in a text file. Activation always
// refuses: GetActivationStatus, CheckActivationCode and SetActivationCode answer false. It cannot
// start Windows services or programs here: EnableService and ExecuteExternalApplication record
// the request and answer false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl.ServiceStub
{
    /// <summary>
    /// One instance serves every client. Changes are saved to the JSON file at once; rule changes
    /// raise RefreshCallback(0) to the subscribers, and blocked outgoing entries appended to the
    /// log file are pushed as NotificationCallback while the program is activated (never here),
    /// notifications are on, blocked connections are logged and no rule has the program.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ProxyService : IProxyService, IDisposable
    {
        #region Fields

        private readonly object m_Lock = new object();
        private readonly string m_DataFile;
        private readonly StubStore m_Store;
        private readonly ConnectionLog m_Log;
        private readonly List<IProxyCallback> m_Subscribers = new List<IProxyCallback>();
        private readonly Timer m_LogTimer;
        private readonly Timer m_RestoreTimer;

        #endregion

        /// <summary>
        /// Keeps its state in dataFile and reads connections from logFile, which it polls every
        /// second.
        /// </summary>
        public ProxyService(string dataFile, string logFile)
        {
            m_DataFile = dataFile;
            m_Store = StubStore.Load(dataFile);
            m_Log = new ConnectionLog(logFile);
            m_LogTimer = new Timer(x => PollLog(), null, 1000, Timeout.Infinite);
            m_RestoreTimer = new Timer(x => RestoreTimedProfile(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            m_LogTimer.Dispose();
            m_RestoreTimer.Dispose();
        }

        #region Subscription

        public bool Subscribe()
        {
            IProxyCallback callback = OperationContext.Current.GetCallbackChannel<IProxyCallback>();
            lock (m_Subscribers)
            {
                if (!m_Subscribers.Contains(callback))
                    m_Subscribers.Add(callback);
            }
            return true;
        }

        /// <summary>
        /// Sends to every subscriber in turn; a subscriber that cannot be reached is dropped.
        /// </summary>
        private void Broadcast(Action<IProxyCallback> send)
        {
            IProxyCallback[] subscribers;
            lock (m_Subscribers)
            {
                subscribers = m_Subscribers.ToArray();
            }

            foreach (IProxyCallback subscriber in subscribers)
            {
                try
                {
                    if (((ICommunicationObject)subscriber).State != CommunicationState.Opened)
                        throw new CommunicationObjectAbortedException();
                    send(subscriber);
                }
                catch (Exception e) when (e is CommunicationException || e is TimeoutException || e is ObjectDisposedException)
                {
                    lock (m_Subscribers)
                    {
                        m_Subscribers.Remove(subscriber);
                    }
                }
            }
        }

        #endregion

        #region Rules

        public List<RuleData> GetRules()
        {
            lock (m_Lock)
            {
                return m_Store.Rules.ToList();
            }
        }

        /// <summary>
        /// Gives the rule a Guid when it has none or is a duplicate of another, and its program's
        /// file name when it has no name; refuses a Guid already used.
        /// </summary>
        public bool CreateRule(RuleData ruleData)
        {
            if (ruleData == null)
                return false;
            if (ruleData.Guid == Guid.Empty || ruleData.IsDuplicate)
                ruleData.Guid = Guid.NewGuid();
            if (string.IsNullOrEmpty(ruleData.Name) && !string.IsNullOrEmpty(ruleData.Program))
                ruleData.Name = ConnectionLog.FileName(ruleData.Program);
            return ChangeRules(rules =>
            {
                if (rules.Any(x => x.Guid == ruleData.Guid))
                    return false;
                rules.Add(Stored(ruleData));
                return true;
            });
        }

        public bool ModifyRule(RuleData ruleData)
        {
            return ruleData != null && ChangeRules(rules =>
            {
                int index = rules.FindIndex(x => x.Guid == ruleData.Guid);
                if (index < 0)
                    return false;
                rules[index] = Stored(ruleData);
                return true;
            });
        }

        /// <summary>
        /// IsInvalid and IsDuplicate belong to one view of the client's, so the rule is kept
        /// without them.
        /// </summary>
        private static RuleData Stored(RuleData ruleData)
        {
            ruleData.IsInvalid = false;
            ruleData.IsDuplicate = false;
            return ruleData;
        }

        public bool DeleteRule(RuleData ruleData)
        {
            return ruleData != null && ChangeRules(rules => rules.RemoveAll(x => x.Guid == ruleData.Guid) > 0);
        }

        public bool ToggleRule(RuleData ruleData)
        {
            return ruleData != null && ChangeRules(rules =>
            {
                RuleData rule = rules.FirstOrDefault(x => x.Guid == ruleData.Guid);
                if (rule == null)
                    return false;
                rule.Action = ruleData.Action;
                rule.Enabled = ruleData.Enabled;
                return true;
            });
        }

        #endregion

        #region Connection log

        public List<RuleData> GetLogConnections(int entries, int direction, int eventId)
        {
            return m_Log.GetConnections(entries, direction, eventId);
        }

        public bool ClearSecurityEventLog()
        {
            return m_Log.Clear();
        }

        /// <summary>
        /// Pushes each new blocked outgoing entry whose program no rule has, in the log's order,
        /// while the program is activated, notifications are on and blocked connections are
        /// logged; then waits a second for the next poll.
        /// </summary>
        private void PollLog()
        {
            try
            {
                Notify(m_Log.ReadNew());
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }

            try
            {
                m_LogTimer.Change(1000, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Notify(List<RuleData> entries)
        {
            foreach (RuleData entry in entries.Where(x => x.Action == RuleAction.Block && x.Direction == RuleDirection.Out))
            {
                lock (m_Lock)
                {
                    if (!GetActivationStatus()
                        || m_Store.Settings.NotificationLevel == NotificationLevel.Disabled
                        || m_Store.Settings.Log != Log.All && m_Store.Settings.Log != Log.Blocked
                        || m_Store.Rules.Any(x => string.Equals(x.Program, entry.Program, StringComparison.OrdinalIgnoreCase)))
                        continue;
                }
                Broadcast(x => x.NotificationCallback(entry));
            }
        }

        #endregion

        #region Policy

        /// <summary>
        /// Adds the rules of a partial file to the current ones, or replaces the rules with those
        /// of a complete file. A rule gets a new Guid when it has none or its Guid is in use.
        /// </summary>
        public bool ImportPolicy(string file)
        {
            PolicyFile policy = ReadPolicy(file);
            if (policy?.Rules == null)
                return false;

            return ChangeRules(rules =>
            {
                if (!policy.Partial)
                    rules.Clear();
                foreach (RuleData rule in policy.Rules)
                {
                    if (rule.Guid == Guid.Empty || rules.Any(x => x.Guid == rule.Guid))
                        rule.Guid = Guid.NewGuid();
                    rules.Add(Stored(rule));
                }
                return true;
            });
        }

        public bool IsPartialPolicy(string file)
        {
            return ReadPolicy(file)?.Partial == true;
        }

        /// <summary>
        /// The file's policy; null when it cannot be read.
        /// </summary>
        private static PolicyFile ReadPolicy(string file)
        {
            try
            {
                return StubStore.ReadPolicy(file);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException || e is ArgumentException)
            {
                return null;
            }
        }

        public bool ExportPolicy(string file)
        {
            return WritePolicy(file, new PolicyFile { Rules = GetRules() });
        }

        public bool ExportPartialPolicy(List<RuleData> rules, string file)
        {
            return WritePolicy(file, new PolicyFile { Partial = true, Rules = rules ?? new List<RuleData>() });
        }

        private static bool WritePolicy(string file, PolicyFile policy)
        {
            try
            {
                StubStore.WriteJson(file, policy);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// The stand-in's original policy has no rules of the program, so restoring removes them.
        /// </summary>
        public bool RestorePolicy()
        {
            return ChangeRules(rules =>
            {
                rules.Clear();
                return true;
            });
        }

        /// <summary>
        /// Recreates the small recommended set, Windows update and name resolution allowed out:
        /// a rule of the same name is replaced, and the other rules stay.
        /// </summary>
        public bool RestoreRecommendedRules()
        {
            var recommended = new[]
            {
                Recommended("Windows Update", @"%SystemRoot%\System32\svchost.exe", "wuauserv", 6, "80,443"),
                Recommended("DNS Client", @"%SystemRoot%\System32\svchost.exe", "dnscache", 17, "53")
            };
            return ChangeRules(rules =>
            {
                rules.RemoveAll(x => recommended.Any(y => y.Name == x.Name));
                rules.AddRange(recommended);
                return true;
            });
        }

        private static RuleData Recommended(string name, string program, string serviceName, int protocol, string remotePorts)
        {
            return new RuleData
            {
                Guid = Guid.NewGuid(),
                Name = name,
                Program = Environment.ExpandEnvironmentVariables(program),
                ServiceName = serviceName,
                Direction = RuleDirection.Out,
                Action = RuleAction.Allow,
                Enabled = RuleEnabled.Yes,
                Protocol = protocol,
                RemotePorts = remotePorts,
                InterfaceTypes = "All",
                Location = int.MaxValue,
                Group = "Recommended"
            };
        }

        #endregion

        #region Settings

        public Profile GetProfile() => Read(x => x.Settings.Profile);

        /// <summary>
        /// While the timed restore is active, each change starts its time again.
        /// </summary>
        public bool SetProfile(Profile profile) => Change(x =>
        {
            x.Settings.Profile = profile;
            if (x.Settings.RestoreActive)
                m_RestoreTimer.Change(TimeSpan.FromMinutes(x.Settings.RestoreTimeout), Timeout.InfiniteTimeSpan);
        });

        /// <summary>
        /// The timed restore: sets the restore profile when the restore is still active and the
        /// profile is another, then tells the clients with RefreshCallback(2).
        /// </summary>
        private void RestoreTimedProfile()
        {
            lock (m_Lock)
            {
                StubSettings settings = m_Store.Settings;
                if (!settings.RestoreActive || settings.Profile == settings.RestoreProfile)
                    return;
                settings.Profile = settings.RestoreProfile;
                if (!Save())
                    return;
            }
            Broadcast(x => x.RefreshCallback(2));
        }

        public NotificationLevel GetNotificationLevel() => Read(x => x.Settings.NotificationLevel);

        public bool SetNotificationLevel(NotificationLevel notificationLevel) => Change(x => x.Settings.NotificationLevel = notificationLevel);

        public int GetNotificationTimeout() => Read(x => x.Settings.NotificationTimeout);

        public bool SetNotificationTimeout(int timeout) => Change(x => x.Settings.NotificationTimeout = timeout);

        public bool GetNotificationSound() => Read(x => x.Settings.NotificationSound);

        public bool SetNotificationSound(bool isNotificationSound) => Change(x => x.Settings.NotificationSound = isNotificationSound);

        public string GetNotificationSoundFile() => Read(x => x.Settings.NotificationSoundFile);

        public bool SetNotificationSoundFile(string file) => Change(x => x.Settings.NotificationSoundFile = file ?? string.Empty);

        public Log GetLog() => Read(x => x.Settings.Log);

        public bool SetLog(Log log) => Change(x => x.Settings.Log = log);

        public RuleDirection GetDirection() => Read(x => x.Settings.Direction);

        public bool SetDirection(RuleDirection direction) => Change(x => x.Settings.Direction = direction);

        public Location GetLocation() => Read(x => x.Settings.Location);

        public bool SetLocation(Location location) => Change(x => x.Settings.Location = location);

        public int GetFirewallLocation() => Read(x => x.Settings.FirewallLocation);

        public InboundMode GetInboundMode() => Read(x => x.Settings.InboundMode);

        public bool GetShellIntegration(string applicationLocation) => Read(x => x.Settings.ShellIntegration);

        public bool SetShellIntegration(string applicationLocation, bool value) => Change(x => x.Settings.ShellIntegration = value);

        public bool GetStartWithWindows() => Read(x => x.Settings.StartWithWindows);

        public bool SetStartWithWindows(string applicationLocation, bool value) => Change(x => x.Settings.StartWithWindows = value);

        public bool GetSecureRules() => Read(x => x.Settings.SecureRules);

        public bool SetSecureRules(bool value) => Change(x => x.Settings.SecureRules = value);

        public bool GetSecureBoot() => Read(x => x.Settings.SecureBoot);

        public bool SetSecureBoot(bool value) => Change(x => x.Settings.SecureBoot = value);

        public bool GetNotificationTopMost() => Read(x => x.Settings.NotificationTopMost);

        public bool SetNotificationTopMost(bool value) => Change(x => x.Settings.NotificationTopMost = value);

        public bool GetRestoreActive() => Read(x => x.Settings.RestoreActive);

        public bool SetRestoreActive(bool value) => Change(x => x.Settings.RestoreActive = value);

        public Profile GetRestoreProfile() => Read(x => x.Settings.RestoreProfile);

        public bool SetRestoreProfile(Profile profile) => Change(x => x.Settings.RestoreProfile = profile);

        public int GetRestoreTimeout() => Read(x => x.Settings.RestoreTimeout);

        public bool SetRestoreTimeout(int timeout) => Change(x => x.Settings.RestoreTimeout = timeout);

        #endregion

        #region Activation and lock

        public string GetInstallationId() => Read(x => x.InstallationId);

        public bool GetActivationStatus() => false;

        public bool CheckActivationCode(string hashedActivationCode) => false;

        public bool SetActivationCode(string hashedActivationCode) => false;

        public bool GetLockMode() => Read(x => x.LockHash == null);

        /// <summary>
        /// Locking needs a hash and an unlocked program; unlocking needs the hash kept.
        /// </summary>
        public bool SetLockMode(string hash, bool lockMode)
        {
            if (string.IsNullOrEmpty(hash))
                return false;
            lock (m_Lock)
            {
                if (lockMode)
                {
                    if (m_Store.LockHash != null)
                        return false;
                    m_Store.LockHash = hash;
                }
                else
                {
                    if (m_Store.LockHash == null)
                        return true;
                    if (m_Store.LockHash != hash)
                        return false;
                    m_Store.LockHash = null;
                }
                return Save();
            }
        }

        /// <summary>
        /// Resetting or restoring removes the program's rules, as RestorePolicy does; keeping leaves
        /// them. Refused while locked.
        /// </summary>
        public bool Uninstall(int option)
        {
            if (!GetLockMode())
                return false;
            return option == 2 || RestorePolicy();
        }

        #endregion

        #region Requests it cannot carry out

        public bool EnableService(string serviceName)
        {
            Record("EnableService " + serviceName);
            return false;
        }

        public bool ExecuteExternalApplication(int index)
        {
            Record("ExecuteExternalApplication " + index);
            return false;
        }

        private void Record(string request)
        {
            string line = DateTime.Now.ToString("s") + " " + request;
            Console.WriteLine("Not carried out here: " + line);
            Change(x => x.Requests.Add(line));
        }

        #endregion

        #region Private Methods

        private T Read<T>(Func<StubStore, T> read)
        {
            lock (m_Lock)
            {
                return read(m_Store);
            }
        }

        private bool Change(Action<StubStore> change)
        {
            lock (m_Lock)
            {
                change(m_Store);
                return Save();
            }
        }

        /// <summary>
        /// Applies the change to the rules; when it reports true, saves and tells the subscribers.
        /// </summary>
        private bool ChangeRules(Func<List<RuleData>, bool> change)
        {
            lock (m_Lock)
            {
                if (!change(m_Store.Rules) || !Save())
                    return false;
            }
            // Sent off the caller's thread, so its answer does not wait for the subscribers.
            Task.Run(() => Broadcast(x => x.RefreshCallback(0)));
            return true;
        }

        private bool Save()
        {
            try
            {
                m_Store.Save(m_DataFile);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        #endregion
    }
}
