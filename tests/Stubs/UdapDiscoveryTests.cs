using System.Net;
using System.Net.Sockets;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local;
using DeviceStandIn;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Allanor.WaveManager.Tests.Stubs
{
    /// <summary>
    /// UDAP frames built by 008 LocalRequestHandler, answered by the device stand-in on 127.0.0.1 and decoded by the same handler.
    /// </summary>
    public class UdapDiscoveryTests : IDisposable
    {
        private readonly CancellationTokenSource _stop = new();
        private readonly Device _device = new(new DeviceSettings
        {
            ProductId = "001a2b3c4d5e", MACAddress = "00:1A:2B:3C:4D:5E", Name = "AP-1", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1",
            FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0001", IPAddress = "127.0.0.1", IPMask = "255.0.0.0", IPGateway = "127.0.0.1", UdapPassword = "secret",
        });
        private readonly UdapResponder _responder;
        private readonly Socket _socket = new(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ReceiveTimeout = 2000 };

        public UdapDiscoveryTests()
        {
            _responder = new UdapResponder(new List<Device> { _device }, "127.0.0.1", 0);
            _ = _responder.RunAsync(_stop.Token);
            _socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        }

        private int LocalPort => ((IPEndPoint)_socket.LocalEndPoint).Port;

        public void Dispose()
        {
            _stop.Cancel();
            _socket.Dispose();
        }

        private UdapEngine Exchange(byte[] frame)
        {
            _socket.SendTo(frame, new IPEndPoint(IPAddress.Loopback, _responder.Port));
            var buffer = new byte[1501];
            int received = _socket.Receive(buffer);
            var engine = new UdapEngine(NullLogger.Instance);
            engine.setBytes(buffer.AsSpan(0, received).ToArray());
            return engine;
        }

        private UdapIPAddressUpdateResponse SendUpdate(UdapIPAddressUpdateRequest request)
        {
            var frame = LocalRequestHandler.GetIPUpdateFrame(NullLogger.Instance, "127.0.0.1", LocalPort, request.MACAddress);
            LocalRequestHandler.AddIPAddressRequestToUdapArguments(ref frame, request);
            return LocalRequestHandler.GetUdapIPAddressUpdateResponseFromUdapArguements(Exchange(frame).UcpDatagram.Arguments);
        }

        [Fact]
        public void DiscoveryFrameIsAnsweredAndDecodedIntoADiscoveredItem()
        {
            _socket.SendTo(LocalRequestHandler.GetMACDiscoveryFrame(NullLogger.Instance, "127.0.0.1", LocalPort), new IPEndPoint(IPAddress.Loopback, _responder.Port));
            var buffer = new byte[1501];
            int received = _socket.Receive(buffer);

            var item = LocalRequestHandler.GetLocalDiscoveredItemFromUdapResponse(NullLogger.Instance, "127.0.0.1", "lo", buffer.AsSpan(0, received).ToArray());

            Assert.Equal(("001a2b3c4d5e", "00:1A:2B:3C:4D:5E", 12, "SN-0001"), (item.Id, item.MACAddress, item.Code, item.SerialNumber));
            Assert.Equal(("WAP1", "3.2.1", "127.0.0.1", "255.0.0.0"), (item.FirmwareName, item.FirmwareVersion, item.IPAddress, item.IPMask));
        }

        [Fact]
        public void AnonymousUpdateIsRefusedThenAdminPasswordHashedWithTheChallengeChangesTheAddress()
        {
            var request = new UdapIPAddressUpdateRequest
            {
                MACAddress = "00:1A:2B:3C:4D:5E", NewIPAddress = IPAddress.Parse("127.0.0.9"), IPMask = IPAddress.Parse("255.255.255.0"),
                IPGateway = IPAddress.Parse("127.0.0.1"), Password = "secret",
            };
            var anonymous = SendUpdate(request);
            Assert.Equal(UdapIPAddressUpdateResponse.EMPTY_PASSWORD_ERROR_CODE, anonymous.ErrorCode);

            request.UserName = "Admin";
            request.HashCode = anonymous.HashCode;
            Assert.Equal(UdapIPAddressUpdateResponse.SUCCESS_CODE, SendUpdate(request).ErrorCode);

            var frame = LocalRequestHandler.GetIPDiscoveryFrame(NullLogger.Instance, "127.0.0.1", LocalPort, "00:1A:2B:3C:4D:5E");
            var fetched = LocalRequestHandler.GetUdapIPAddressFetchingResponseFromUdapArguements(Exchange(frame).UcpDatagram.Arguments);
            Assert.Equal(("127.0.0.9", "255.255.255.0"), (fetched.IPAddress, fetched.IPMask));
        }

        [Fact]
        public void WrongAdminPasswordIsRefused()
        {
            var request = new UdapIPAddressUpdateRequest
            {
                MACAddress = "00:1A:2B:3C:4D:5E", NewIPAddress = IPAddress.Parse("127.0.0.9"), IPMask = IPAddress.Parse("255.255.255.0"),
                IPGateway = IPAddress.Parse("127.0.0.1"), UserName = "Admin", Password = "guess",
            };
            request.HashCode = SendUpdate(new UdapIPAddressUpdateRequest { MACAddress = request.MACAddress, NewIPAddress = request.NewIPAddress, IPMask = request.IPMask, IPGateway = request.IPGateway }).HashCode;

            Assert.Equal(UdapIPAddressUpdateResponse.INVALID_PASSWORD_ERROR_CODE, SendUpdate(request).ErrorCode);
            Assert.Equal("127.0.0.1", _device.Settings.IPAddress);
        }
    }
}
