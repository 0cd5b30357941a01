/*
 * Each test starts a DeviceStandIn Device with its SnmpAgent on loopback and drives SnmpEngine
 * against it. The tests cover a V3 association with authentication and privacy, a V3 request from
 * an unknown user, a set sent to a UDP socket that never replies, and an association refused
 * because a configuration save is pending. Results are judged from the response's ErrorMessage and
 * from the broker settings recorded on the device.
 */
using System.Net;
using Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Remote;
using Allanor.WaveManager.Data.Models;
using DeviceStandIn;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Security;
using Xunit;

namespace Allanor.WaveManager.Tests.Stubs
{
    /// <summary>
    /// Association of a product over SNMP (008 SnmpEngine) against the device stand-in's agent on 127.0.0.1.
    /// </summary>
    public class SnmpAssociationTests : IDisposable
    {
        private readonly CancellationTokenSource _stop = new();
        /// <summary>
        /// Holds the settings that the agent reads and writes; the tests inspect ClientId,
        /// BrokerHost and BrokerPort on it after an association.
        /// </summary>
        private readonly Device _device;
        private readonly SnmpAgent _agent;

        public SnmpAssociationTests()
        {
            // SnmpPort is 0, and the tests reach the agent only through _agent.Port. The V3 user
            // and both passphrases must match the values V3 builds for the authenticated case to
            // succeed.
            _device = new Device(new DeviceSettings
            {
                ProductId = "001a2b3c4d5e", MACAddress = "00:1A:2B:3C:4D:5E", Name = "AP-1", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1",
                FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0001", SnmpPort = 0, WriteCommunity = "public",
                V3User = "admin_allanor_user", V3AuthPassphrase = "authpass123", V3PrivPassphrase = "privpass123",
                BrokerPort = 1, // no broker in these tests: the association only has to be recorded
            });
            _agent = new SnmpAgent(_device);
            // The agent's task is discarded; it ends when Dispose cancels _stop.
            _ = _agent.RunAsync(_stop.Token);
        }

        public void Dispose()
        {
            _stop.Cancel();
            // Blocks until the device has stopped, so the next test's new device does not overlap
            // with this one.
            _device.StopAsync().Wait();
        }

        /// <summary>
        /// V2c requests use the "public" community, which is also the device's WriteCommunity, and
        /// wait at most 2000 ms.
        /// </summary>
        private SnmpRequestSetting V2c() => new() { Port = _agent.Port, VersionCode = VersionCode.V2, Community = "public", Timeout_ms = 2000 };

        /// <summary>
        /// Builds auth-and-privacy V3 settings for any user name, using the device's passphrases;
        /// only "admin_allanor_user" is configured on the device, so "intruder" is an unknown user.
        /// </summary>
        private SnmpRequestSetting V3(string user) => new()
        {
            Port = _agent.Port, VersionCode = VersionCode.V3, SecurityName = user, Timeout_ms = 2000,
            Levels = Levels.Authentication | Levels.Privacy | Levels.Reportable,
            PrivacyProvider = new AESPrivacyProvider(new OctetString("privpass123"), new SHA512AuthenticationProvider(new OctetString("authpass123"))),
        };

        [Fact]
        public async Task V3AuthPrivAssociationGoesThroughDiscoveryAndEncryptedRequests()
        {
            var response = await SnmpEngine.SendAssociationSnmpRequest(IPAddress.Loopback, V3("admin_allanor_user"), "client8", "127.0.0.1", 1883);

            Assert.Equal(string.Empty, response.ErrorMessage);
            Assert.Equal(("client8", "127.0.0.1", 1883), (_device.Settings.ClientId, _device.Settings.BrokerHost, _device.Settings.BrokerPort));
        }

        [Fact]
        public async Task V3UnknownUserIsReportedAndNothingIsAssociated()
        {
            var response = await SnmpEngine.SendAssociationSnmpRequest(IPAddress.Loopback, V3("intruder"), "client9", "127.0.0.1", 1883);

            // The unknown user's report already fails the read of the apply status, so nothing is set.
            Assert.Contains("configuration status could not be read", response.ErrorMessage);
            Assert.Null(_device.Settings.ClientId);
        }

        [Fact]
        public async Task SetToAProductThatNeverAnswersEndsWithAnErrorAfterTheTimeout()
        {
            // Binds a UDP socket on a free loopback port; it receives datagrams but never answers
            // them.
            using var silentProduct = new System.Net.Sockets.UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var receiver = (IPEndPoint)silentProduct.Client.LocalEndPoint!;

            var set = SnmpEngine.SendVariablesViaSnmp(V2c(), receiver, new OctetString("public"), new List<Variable> { new(new ObjectIdentifier(SnmpEngine.OID_CLOUD_TYPE), new Integer32(1)) });

            // WhenAny returns the set task only if that task finished within 10 s, so the request
            // must end through its own timeout instead of hanging.
            Assert.Same(set, await Task.WhenAny(set, Task.Delay(10000)));
            Assert.NotEqual(string.Empty, (await set).ErrorMessage);
        }

        [Fact]
        public async Task PendingConfigurationOnTheProductRefusesTheAssociation()
        {
            var receiver = new IPEndPoint(IPAddress.Loopback, _agent.Port);
            var community = new OctetString("public");
            // Setting the cloud type and then requesting CONFIG_SAVE.Save leaves a configuration
            // pending on the device, which the association's status check then refuses.
            await SnmpEngine.SendVariablesViaSnmp(V2c(), receiver, community, new List<Variable> { new(new ObjectIdentifier(SnmpEngine.OID_CLOUD_TYPE), new Integer32(1)) });
            await SnmpEngine.SendVariablesViaSnmp(V2c(), receiver, community, new List<Variable> { new(new ObjectIdentifier(SnmpEngine.OID_ADMIN_SAVE), new Integer32((int)SnmpEngine.CONFIG_SAVE.Save)) });

            var response = await SnmpEngine.SendAssociationSnmpRequest(IPAddress.Loopback, V2c(), "client7", "127.0.0.1", 1883);

            Assert.Contains("configuration pending application", response.ErrorMessage);
            Assert.Null(_device.Settings.ClientId);
        }
    }
}
