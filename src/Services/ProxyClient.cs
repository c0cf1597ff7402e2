using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Sockets;
using System.ServiceModel;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;

namespace WindowsFirewallControl.Services
{
    /// <summary>
    /// The client of the product's background service: a duplex WCF channel over net.tcp that
    /// carries every IProxyService operation and hands the service's callbacks on as the static
    /// events CallbackRefresh and CallbackNotification, raised off the UI thread.
    /// No caller catches a WCF exception and RulesViewModel calls Any() on the rules it gets, so a
    /// service that cannot be reached never throws here: Connect returns false, and an operation
    /// returns its fallback (false, an empty list, an empty string, Profile.NotSet, otherwise the
    /// type's default). An operation on a channel that is not open first tries to connect again,
    /// so the client recovers once the service is back.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class ProxyClient : IProxyCallback, IDisposable
    {
        #region Fields

        private const string DefaultAddress = "net.tcp://localhost:8733/wfc";
        private static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(1);

        private readonly string m_Address;
        private readonly object m_Lock = new object();
        private DuplexChannelFactory<IProxyService> m_Factory;
        private IProxyService m_Channel;

        #endregion

        /// <summary>
        /// Raised when the service calls RefreshCallback: 0 after its rules changed.
        /// </summary>
        public static event Action<int> CallbackRefresh;

        /// <summary>
        /// Raised when the service calls NotificationCallback with a blocked connection that no
        /// rule covers.
        /// </summary>
        public static event Action<RuleData> CallbackNotification;

        /// <summary>
        /// Uses the address in the appSettings key ServiceAddress of the program's config file,
        /// or net.tcp://localhost:8733/wfc when it has none.
        /// </summary>
        public ProxyClient()
            : this(ConfigurationManager.AppSettings["ServiceAddress"])
        {
        }

        public ProxyClient(string address)
        {
            m_Address = string.IsNullOrWhiteSpace(address) ? DefaultAddress : address;
        }

        /// <summary>
        /// True while the channel to the service is open.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                var channel = m_Channel as ICommunicationObject;
                return channel != null && channel.State == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// Opens a new channel and subscribes to the service's callbacks. False, without throwing,
        /// when the service cannot be reached or refuses the subscription.
        /// </summary>
        public bool Connect()
        {
            lock (m_Lock)
            {
                Abort();
                try
                {
                    var binding = new NetTcpBinding(SecurityMode.None)
                    {
                        MaxReceivedMessageSize = int.MaxValue,
                        ReceiveTimeout = TimeSpan.MaxValue
                    };
                    binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
                    binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

                    m_Factory = new DuplexChannelFactory<IProxyService>(new InstanceContext(this), binding, new EndpointAddress(m_Address));
                    m_Channel = m_Factory.CreateChannel();
                    ((ICommunicationObject)m_Channel).Open();
                    if (m_Channel.Subscribe())
                        return true;
                }
                catch (CommunicationException)
                {
                }
                catch (TimeoutException)
                {
                }
                catch (SocketException)
                {
                    // Mono connects while creating the channel and lets the socket's error through.
                }

                Abort();
                return false;
            }
        }

        /// <summary>
        /// Closes the channel to the service.
        /// </summary>
        public void Dispose()
        {
            lock (m_Lock)
            {
                try
                {
                    // Short, as the client is leaving anyway; under Mono the close waits out its
                    // whole timeout, and Abort below then drops the channel.
                    if (IsConnected)
                    {
                        ((ICommunicationObject)m_Channel).Close(CloseTimeout);
                        m_Factory.Close(CloseTimeout);
                    }
                }
                catch (CommunicationException)
                {
                }
                catch (TimeoutException)
                {
                }

                Abort();
            }
        }

        #region IProxyCallback

        void IProxyCallback.NotificationCallback(RuleData ruleData)
        {
            CallbackNotification?.Invoke(ruleData);
        }

        void IProxyCallback.RefreshCallback(int input)
        {
            CallbackRefresh?.Invoke(input);
        }

        #endregion

        #region IProxyService operations

        public List<RuleData> GetRules() => Call(x => x.GetRules(), null) ?? new List<RuleData>();

        public bool CreateRule(RuleData ruleData) => Call(x => x.CreateRule(ruleData), false);

        public bool ModifyRule(RuleData ruleData) => Call(x => x.ModifyRule(ruleData), false);

        public bool DeleteRule(RuleData ruleData) => Call(x => x.DeleteRule(ruleData), false);

        public bool ToggleRule(RuleData ruleData) => Call(x => x.ToggleRule(ruleData), false);

        public List<RuleData> GetLogConnections(int entries, int direction, int eventId) =>
            Call(x => x.GetLogConnections(entries, direction, eventId), null) ?? new List<RuleData>();

        public bool ClearSecurityEventLog() => Call(x => x.ClearSecurityEventLog(), false);

        public bool ImportPolicy(string file) => Call(x => x.ImportPolicy(file), false);

        public bool IsPartialPolicy(string file) => Call(x => x.IsPartialPolicy(file), false);

        public bool ExportPolicy(string file) => Call(x => x.ExportPolicy(file), false);

        public bool ExportPartialPolicy(List<RuleData> rules, string file) => Call(x => x.ExportPartialPolicy(rules, file), false);

        public bool RestorePolicy() => Call(x => x.RestorePolicy(), false);

        public bool RestoreRecommendedRules() => Call(x => x.RestoreRecommendedRules(), false);

        public Profile GetProfile() => Call(x => x.GetProfile(), Profile.NotSet);

        public bool SetProfile(Profile profile) => Call(x => x.SetProfile(profile), false);

        public NotificationLevel GetNotificationLevel() => Call(x => x.GetNotificationLevel(), NotificationLevel.Disabled);

        public bool SetNotificationLevel(NotificationLevel notificationLevel) => Call(x => x.SetNotificationLevel(notificationLevel), false);

        public int GetNotificationTimeout() => Call(x => x.GetNotificationTimeout(), 0);

        public bool SetNotificationTimeout(int timeout) => Call(x => x.SetNotificationTimeout(timeout), false);

        public bool GetNotificationSound() => Call(x => x.GetNotificationSound(), false);

        public bool SetNotificationSound(bool isNotificationSound) => Call(x => x.SetNotificationSound(isNotificationSound), false);

        public string GetNotificationSoundFile() => Call(x => x.GetNotificationSoundFile(), null) ?? string.Empty;

        public bool SetNotificationSoundFile(string file) => Call(x => x.SetNotificationSoundFile(file), false);

        public Log GetLog() => Call(x => x.GetLog(), default(Log));

        public bool SetLog(Log log) => Call(x => x.SetLog(log), false);

        public RuleDirection GetDirection() => Call(x => x.GetDirection(), default(RuleDirection));

        public bool SetDirection(RuleDirection direction) => Call(x => x.SetDirection(direction), false);

        public Location GetLocation() => Call(x => x.GetLocation(), default(Location));

        public bool SetLocation(Location location) => Call(x => x.SetLocation(location), false);

        public int GetFirewallLocation() => Call(x => x.GetFirewallLocation(), 0);

        public InboundMode GetInboundMode() => Call(x => x.GetInboundMode(), default(InboundMode));

        public bool GetShellIntegration(string applicationLocation) => Call(x => x.GetShellIntegration(applicationLocation), false);

        public bool SetShellIntegration(string applicationLocation, bool value) => Call(x => x.SetShellIntegration(applicationLocation, value), false);

        public bool GetStartWithWindows() => Call(x => x.GetStartWithWindows(), false);

        public bool SetStartWithWindows(string applicationLocation, bool value) => Call(x => x.SetStartWithWindows(applicationLocation, value), false);

        public bool GetSecureRules() => Call(x => x.GetSecureRules(), false);

        public bool SetSecureRules(bool value) => Call(x => x.SetSecureRules(value), false);

        public bool GetSecureBoot() => Call(x => x.GetSecureBoot(), false);

        public bool SetSecureBoot(bool value) => Call(x => x.SetSecureBoot(value), false);

        public string GetInstallationId() => Call(x => x.GetInstallationId(), null) ?? string.Empty;

        public bool GetActivationStatus() => Call(x => x.GetActivationStatus(), false);

        public bool CheckActivationCode(string hashedActivationCode) => Call(x => x.CheckActivationCode(hashedActivationCode), false);

        public bool SetActivationCode(string hashedActivationCode) => Call(x => x.SetActivationCode(hashedActivationCode), false);

        /// <summary>
        /// True when the program is unlocked; false too when the service cannot be reached.
        /// </summary>
        public bool GetLockMode() => Call(x => x.GetLockMode(), false);

        public bool SetLockMode(string hash, bool lockMode) => Call(x => x.SetLockMode(hash, lockMode), false);

        public bool EnableService(string serviceName) => Call(x => x.EnableService(serviceName), false);

        public bool ExecuteExternalApplication(int index) => Call(x => x.ExecuteExternalApplication(index), false);

        public bool Uninstall(int option) => Call(x => x.Uninstall(option), false);

        public bool GetNotificationTopMost() => Call(x => x.GetNotificationTopMost(), false);

        public bool SetNotificationTopMost(bool value) => Call(x => x.SetNotificationTopMost(value), false);

        public bool GetRestoreActive() => Call(x => x.GetRestoreActive(), false);

        public bool SetRestoreActive(bool value) => Call(x => x.SetRestoreActive(value), false);

        public Profile GetRestoreProfile() => Call(x => x.GetRestoreProfile(), Profile.NotSet);

        public bool SetRestoreProfile(Profile profile) => Call(x => x.SetRestoreProfile(profile), false);

        public int GetRestoreTimeout() => Call(x => x.GetRestoreTimeout(), 0);

        public bool SetRestoreTimeout(int timeout) => Call(x => x.SetRestoreTimeout(timeout), false);

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs the operation on the open channel, connecting first when it is not open. Returns
        /// fallback when the service cannot be reached, fails or answers with a fault; a broken
        /// channel is dropped so the next call connects anew.
        /// </summary>
        private T Call<T>(Func<IProxyService, T> operation, T fallback)
        {
            IProxyService channel;
            lock (m_Lock)
            {
                // Checked under the lock, so threads that find the channel closed connect once.
                if (!IsConnected && !Connect())
                    return fallback;
                channel = m_Channel;
            }

            try
            {
                return operation(channel);
            }
            catch (FaultException)
            {
                return fallback;
            }
            catch (CommunicationException)
            {
            }
            catch (TimeoutException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            lock (m_Lock)
            {
                if (ReferenceEquals(channel, m_Channel))
                    Abort();
            }
            return fallback;
        }

        /// <summary>
        /// Drops the channel and its factory without waiting for the service.
        /// </summary>
        private void Abort()
        {
            (m_Channel as ICommunicationObject)?.Abort();
            m_Factory?.Abort();
            m_Channel = null;
            m_Factory = null;
        }

        #endregion
    }
}
