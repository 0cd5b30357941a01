/*
 * Exercises LocalRequestHandler's IP address update against a UdapResponder that answers for one
 * DeviceStandIn Device on UDAP_DEFAULT_PORT, with the destination address pointed at loopback. The
 * password flow takes two requests. The first is refused but returns a HashCode, and the second,
 * sent as "Admin" with that HashCode, is checked against the device's UdapPassword. The named
 * collection keeps these tests from running in parallel with other tests in the same collection.
 */
using System.Net;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local;
using DeviceStandIn;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Allanor.WaveManager.Tests.Stubs
{
    /// <summary>
    /// IP address updates of 008 LocalRequestHandler (the password branches), sent to 127.0.0.1 (its destination setting) and answered by the device stand-in on port 17784.
    /// </summary>
    [Collection("UDAP port 17784")]
    public class UdapDeviceExchangeTests : IDisposable
    {
        private const string MAC = "00:1A:2B:3C:4D:5E";
        private readonly CancellationTokenSource _stop = new();
        private readonly Device _device = new(new DeviceSettings
        {
            ProductId = "001a2b3c4d5e", MACAddress = MAC, Name = "AP-1", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1",
            FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0001", IPAddress = "127.0.0.1", IPMask = "255.0.0.0", IPGateway = "127.0.0.1", UdapPassword = "secret",
        });

        public UdapDeviceExchangeTests()
        {
            // UdapDestinationAddress is static, so this setting applies to every use of
            // LocalRequestHandler in the process, not only to this class.
            LocalRequestHandler.UdapDestinationAddress = IPAddress.Loopback;
            // The responder's task is discarded; it stops when Dispose cancels _stop.
            _ = new UdapResponder(new List<Device> { _device }, "127.0.0.1", UdapDatagram.UDAP_DEFAULT_PORT).RunAsync(_stop.Token);
        }

        public void Dispose() => _stop.Cancel();

        /// <summary>
        /// Every request asks GetFreePort(11000) for its own listening port and carries a
        /// one-second timeout; NewIPAddress and IPMask are the values the success path must leave
        /// on the device.
        /// </summary>
        private static UdapIPAddressUpdateRequest UpdateRequest(string userName, string password) => new()
        {
            MACAddress = MAC, InterfaceIPAddress = "127.0.0.1", InterfaceName = "lo", ListeningPort = LocalRequestHandler.GetFreePort(11000), Timeout_S = 1,
            NewIPAddress = IPAddress.Parse("127.0.0.9"), IPMask = IPAddress.Parse("255.255.255.0"), IPGateway = IPAddress.Parse("127.0.0.1"),
            UserName = userName, Password = password,
        };

        [Fact]
        public void AnonymousUpdateIsRefusedThenTheAdminPasswordHashedWithTheChallengeChangesTheAddress()
        {
            // A null user name is refused with EMPTY_PASSWORD_ERROR_CODE even when the password is
            // correct; the HashCode of that refusal is the challenge the next request must carry.
            var request = UpdateRequest(null, "secret");
            var anonymous = LocalRequestHandler.SendSetIPAddressRequest(NullLogger.Instance, request);
            Assert.Equal(UdapIPAddressUpdateResponse.EMPTY_PASSWORD_ERROR_CODE, anonymous.ErrorCode);

            request.UserName = "Admin";
            request.HashCode = anonymous.HashCode;
            Assert.Equal(UdapIPAddressUpdateResponse.SUCCESS_CODE, LocalRequestHandler.SendSetIPAddressRequest(NullLogger.Instance, request).ErrorCode);

            var fetched = LocalRequestHandler.GetIPAddress(NullLogger.Instance, new LocalDiscoveryRequest
            {
                MACAddress = MAC, ListeningInterfaceIPAddress = "127.0.0.1", ListeningInterfaceName = "lo", ListeningPort = LocalRequestHandler.GetFreePort(11000), Timeout_S = 1,
            });
            Assert.Equal(("127.0.0.9", "255.255.255.0"), (fetched.IPAddress, fetched.IPMask));
        }

        [Fact]
        public void WrongAdminPasswordIsRefused()
        {
            var request = UpdateRequest("Admin", "guess");
            // The challenge comes from an anonymous request with no password at all; only its
            // HashCode is used.
            request.HashCode = LocalRequestHandler.SendSetIPAddressRequest(NullLogger.Instance, UpdateRequest(null, null)).HashCode;

            Assert.Equal(UdapIPAddressUpdateResponse.INVALID_PASSWORD_ERROR_CODE, LocalRequestHandler.SendSetIPAddressRequest(NullLogger.Instance, request).ErrorCode);
            Assert.Equal("127.0.0.1", _device.Settings.IPAddress);
        }
    }
}
