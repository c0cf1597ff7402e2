/*
 * Runs ProxyClient against StubHost, which comes from the assembly referenced under the extern
 * alias stub. xUnit builds a new instance for every test, so each test gets its own temporary
 * folder with service.json and connections.log, its own loopback port, a host and a connected
 * client. Dispose tears these down in reverse order. Tests reach the stub only through the client,
 * except for writing lines into the log file to feed it entries.
 */
extern alias stub;

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WindowsFirewallControl.Data;
using WindowsFirewallControl.Enums;
using WindowsFirewallControl.Services;
using Xunit;
using StubHost = stub::WindowsFirewallControl.ServiceStub.StubHost;

namespace WindowsFirewallControl.Tests
{
    /// <summary>
    /// ProxyClient against the service's stand-in, hosted in this process on a free loopback port
    /// with its files in a temporary folder.
    /// </summary>
    public sealed class ProxyClientTests : IDisposable
    {
        /// <summary>
        /// A fresh Guid in the name keeps each test instance's files apart from those of any other
        /// run.
        /// </summary>
        private readonly string m_Folder;
        private readonly string m_LogFile;
        private readonly StubHost m_Host;
        private readonly ProxyClient m_Client;

        public ProxyClientTests()
        {
            m_Folder = Path.Combine(Path.GetTempPath(), "wfc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_Folder);
            m_LogFile = Path.Combine(m_Folder, "connections.log");
            string address = "net.tcp://127.0.0.1:" + FreePort() + "/wfc";
            m_Host = new StubHost(address, Path.Combine(m_Folder, "service.json"), m_LogFile);
            m_Client = new ProxyClient(address);
            Assert.True(m_Client.Connect());
        }

        /// <summary>
        /// The client goes first so its channel closes while the host still answers. The host then
        /// waits up to two seconds before aborting. The folder goes last because the host was given
        /// files inside it.
        /// </summary>
        public void Dispose()
        {
            m_Client.Dispose();
            m_Host.Dispose();
            Directory.Delete(m_Folder, true);
        }

        [Fact]
        public void CreatedRuleIsReadBackToggledAndDeleted()
        {
            var rule = new RuleData { Name = "Editor", Program = @"C:\Apps\editor.exe", Direction = RuleDirection.Out, Protocol = 6 };

            Assert.True(m_Client.CreateRule(rule));
            RuleData stored = m_Client.GetRules().Single();
            Assert.NotEqual(Guid.Empty, stored.Guid);
            Assert.Equal(rule.Program, stored.Program);
            Assert.Equal(RuleAction.Allow, stored.Action);

            // ToggleRule gets the stored copy, Guid included, with both Action and Enabled
            // changed, and both changes must come back.
            stored.Action = RuleAction.Block;
            stored.Enabled = RuleEnabled.No;
            Assert.True(m_Client.ToggleRule(stored));
            RuleData toggled = m_Client.GetRules().Single();
            Assert.Equal(RuleAction.Block, toggled.Action);
            Assert.Equal(RuleEnabled.No, toggled.Enabled);

            Assert.True(m_Client.DeleteRule(toggled));
            Assert.Empty(m_Client.GetRules());
            // A second delete of the same rule gives false because it is no longer there.
            Assert.False(m_Client.DeleteRule(toggled));
        }

        [Fact]
        public void UnreachableServiceGivesFalseAndEmptyAnswers()
        {
            // FreePort gives a port with no host behind it, so nothing answers there.
            using (var client = new ProxyClient("net.tcp://127.0.0.1:" + FreePort() + "/wfc"))
            {
                Assert.False(client.Connect());
                Assert.False(client.IsConnected);
                // After a failed Connect, calls give false, an empty list or Profile.NotSet
                // instead of throwing.
                Assert.False(client.CreateRule(new RuleData()));
                Assert.Empty(client.GetRules());
                Assert.Equal(Profile.NotSet, client.GetProfile());
            }
        }

        [Fact]
        public void BlockedEntryIsNotPushedWhileActivationIsRefused()
        {
            var received = new ManualResetEventSlim();
            Action<RuleData> handler = x => received.Set();
            // CallbackNotification is static, so the handler is removed in finally; otherwise it
            // would stay subscribed into later tests.
            ProxyClient.CallbackNotification += handler;
            try
            {
                Assert.False(m_Client.CheckActivationCode("any-hash"));
                // The fields are pipe-separated. As the log test below shows, the second is the
                // event kind, the third the direction, the fourth the program and the ninth the
                // remote port.
                File.AppendAllText(m_LogFile, "2026-12-13T15:30:00|5157|out|C:\\Apps\\game.exe|4321|192.168.1.2|50000|93.184.216.34|443|6\n");

                // The stand-in polls the log every second.
                Assert.False(received.Wait(TimeSpan.FromSeconds(3)));
                Assert.False(m_Client.GetActivationStatus());
            }
            finally
            {
                ProxyClient.CallbackNotification -= handler;
            }
        }

        [Fact]
        public void LockKeepsTheHashAndOnlyItUnlocks()
        {
            Assert.True(m_Client.SetLockMode("right-hash", true));
            // GetLockMode answers false while locked and true once unlocked, the opposite of the
            // flag passed to SetLockMode.
            Assert.False(m_Client.GetLockMode());

            Assert.False(m_Client.SetLockMode("wrong-hash", false));
            Assert.False(m_Client.GetLockMode());

            Assert.True(m_Client.SetLockMode("right-hash", false));
            Assert.True(m_Client.GetLockMode());
        }

        [Fact]
        public void RuleIsDuplicatedGroupedAndExportedAlone()
        {
            Assert.True(m_Client.CreateRule(new RuleData { Name = "Editor", Program = @"C:\Apps\editor.exe" }));
            RuleData rule = m_Client.GetRules().Single();
            // Sending the read-back rule with IsDuplicate set makes CreateRule add a copy. Two
            // distinct Guids show that the copy got its own Guid instead of replacing the
            // original.
            rule.IsDuplicate = true;
            Assert.True(m_Client.CreateRule(rule));
            Assert.Equal(2, m_Client.GetRules().Select(x => x.Guid).Distinct().Count());

            // Last relies on GetRules listing the copy after the original.
            RuleData duplicate = m_Client.GetRules().Last();
            duplicate.Group = "Tools";
            Assert.True(m_Client.ModifyRule(duplicate));

            string file = Path.Combine(m_Folder, "selected.xml");
            Assert.True(m_Client.ExportPartialPolicy(m_Client.GetRules().Where(x => x.Group == "Tools").ToList(), file));
            // RestorePolicy leaves no rules, so the rule the import brings back can only come from
            // the file, and it keeps its exported Guid.
            Assert.True(m_Client.RestorePolicy());
            Assert.Empty(m_Client.GetRules());
            Assert.True(m_Client.ImportPolicy(file));
            Assert.Equal(duplicate.Guid, m_Client.GetRules().Single().Guid);
        }

        [Fact]
        public void SettingsAndRulesAreKeptForTheNextStart()
        {
            Assert.True(m_Client.CreateRule(new RuleData { Name = "Editor", Program = @"C:\Apps\editor.exe" }));
            Assert.True(m_Client.SetProfile(Profile.Low));
            Assert.True(m_Client.SetNotificationLevel(NotificationLevel.Low));
            Assert.True(m_Client.SetShellIntegration(@"C:\wfc\wfc.exe", true));
            Assert.True(m_Client.SetStartWithWindows(@"C:\wfc\wfc.exe", true));
            Assert.True(m_Client.SetSecureRules(true));
            // Both are disposed, so the second host, on a new port, can learn the values only from
            // service.json.
            m_Client.Dispose();
            m_Host.Dispose();

            string address = "net.tcp://127.0.0.1:" + FreePort() + "/wfc";
            using (new StubHost(address, Path.Combine(m_Folder, "service.json"), m_LogFile))
            using (var client = new ProxyClient(address))
            {
                Assert.Equal("Editor", client.GetRules().Single().Name);
                Assert.Equal(Profile.Low, client.GetProfile());
                Assert.Equal(NotificationLevel.Low, client.GetNotificationLevel());
                Assert.True(client.GetShellIntegration(@"C:\wfc\wfc.exe"));
                Assert.True(client.GetStartWithWindows());
                Assert.True(client.GetSecureRules());
                // SecureBoot was never set, so its default of false comes back.
                Assert.False(client.GetSecureBoot());
            }
        }

        [Fact]
        public void LogIsFilteredByDirectionKindAndEntriesAndCleared()
        {
            File.WriteAllLines(m_LogFile, new[]
            {
                "2026-12-13T15:00:00|5157|out|C:\\Apps\\a.exe|1|10.0.0.2|50000|1.1.1.1|443|6",
                "2026-12-13T15:01:00|5157|out|C:\\Apps\\b.exe|2|10.0.0.2|50001|1.1.1.1|443|6",
                "2026-12-13T15:02:00|5157|out|C:\\Apps\\b.exe|2|10.0.0.2|50002|1.1.1.1|80|6",
                "2026-12-13T15:03:00|5156|out|C:\\Apps\\c.exe|3|10.0.0.2|50003|1.1.1.1|443|6",
                "2026-12-13T15:04:00|5157|in|C:\\Apps\\d.exe|4|10.0.0.2|3389|1.1.1.2|50004|6",
            });

            // The first argument limits the count (0 for all), the second picks out (0) or in (1),
            // and the third the event kind. Kind 5157 out matches a and both b lines but not c
            // (5156) or d (in). Newest comes first: the later b (remote port 80), the earlier b
            // (443), then a.
            var blockedOut = m_Client.GetLogConnections(0, 0, 5157);
            Assert.Equal(new[] { @"C:\Apps\b.exe", @"C:\Apps\b.exe", @"C:\Apps\a.exe" }, blockedOut.Select(x => x.Program));
            Assert.Equal(new[] { "80", "443" }, blockedOut.Take(2).Select(x => x.RemotePorts));
            // A first argument of 1 keeps only the newest match.
            Assert.Equal(@"C:\Apps\b.exe", m_Client.GetLogConnections(1, 0, 5157).Single().Program);
            Assert.Equal(@"C:\Apps\c.exe", m_Client.GetLogConnections(0, 0, 5156).Single().Program);
            Assert.Equal(@"C:\Apps\d.exe", m_Client.GetLogConnections(0, 1, 5157).Single().Program);

            Assert.True(m_Client.ClearSecurityEventLog());
            Assert.Empty(m_Client.GetLogConnections(0, 0, 5157));
        }

        [Fact]
        public void UninstallIsRefusedWhileLocked()
        {
            Assert.True(m_Client.CreateRule(new RuleData { Name = "Editor", Program = @"C:\Apps\editor.exe" }));
            Assert.True(m_Client.SetLockMode("hash", true));
            // While locked, uninstall is refused and the rule stays.
            Assert.False(m_Client.Uninstall(0));
            Assert.Single(m_Client.GetRules());

            Assert.True(m_Client.SetLockMode("hash", false));
            Assert.True(m_Client.Uninstall(0));
            Assert.Empty(m_Client.GetRules());
        }

        /// <summary>
        /// Port 0 lets the system choose an unused loopback port. The listener stops at once to
        /// release it, either for a host or, in one test, to leave it unserved.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
