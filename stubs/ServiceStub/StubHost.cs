// The stand-in for the product's background service: hosts ProxyService over net.tcp.
using System;
using System.ServiceModel;

namespace WindowsFirewallControl.ServiceStub
{
    /// <summary>
    /// Serves one ProxyService on the address until disposed.
    /// </summary>
    public sealed class StubHost : IDisposable
    {
        public const string DefaultAddress = "net.tcp://localhost:8733/wfc";

        private readonly ServiceHost m_Host;
        private readonly ProxyService m_Service;

        public StubHost(string address, string dataFile, string logFile)
        {
            m_Service = new ProxyService(dataFile, logFile);
            var binding = new NetTcpBinding(SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            m_Host = new ServiceHost(m_Service);
            m_Host.AddServiceEndpoint(typeof(IProxyService), binding, address);
            m_Host.Open();
        }

        public void Dispose()
        {
            try
            {
                m_Host.Close(TimeSpan.FromSeconds(2));
            }
            catch (Exception e) when (e is CommunicationException || e is TimeoutException)
            {
                m_Host.Abort();
            }
            m_Service.Dispose();
        }
    }
}
