/*
 * Round-trips UDAP discovery through LocalRequestHandler and UdapEngine. A discovery frame is
 * built and decoded back. A device reply is then assembled from a UdapEngine header plus
 * hand-written argument bytes, and parsed into a discovered item whose fields are compared.
 */
using Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Allanor.WaveManager.Tests.Communication;

public class UdapDiscoveryTests
{
    [Fact]
    public void DiscoveryRequestAndDeviceResponseEncodeAndDecode()
    {
        byte[] request = LocalRequestHandler.GetMACDiscoveryFrame(NullLogger.Instance, "127.0.0.1", 11000);
        var decodedRequest = new UdapEngine(NullLogger.Instance);
        decodedRequest.setBytes(request);
        Assert.Equal(UdapEngine.UCP_METHOD_DISCOVER, decodedRequest.getMethod());
        Assert.Equal("127.0.0.1", decodedRequest.UdapDatagram.AdresseSource);

        // A device answers to the requester's address from its MAC (UDAP Ethernet address: code 0001, then 6 bytes),
        // with device name (2), IP address (5) and serial number (76) arguments after the UCP header.
        var device = new UdapEngine(NullLogger.Instance);
        device.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.UDP, decodedRequest.UdapDatagram.AdresseSource, 11000, false);
        device.UdapDatagram.setSourceAddress([0x00, 0x01, 0x00, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E]);
        device.UdapDatagram.setType(UdapDatagram.UDAP_TYPE_UCP);
        device.UcpDatagram.InterfaceClassNumber = UcpDatagram.UAP_CLASS;
        device.UcpDatagram.MethodeNumber = UdapEngine.UCP_METHOD_DISCOVER;
        // Each argument is a code byte, a length byte and that many value bytes: code 5 with
        // length 4 carries 127, 0, 0, 1, which is read back as the IP address 127.0.0.1.
        byte[] response = [.. device.getBytes(), 2, 3, (byte)'A', (byte)'P', (byte)'1', 5, 4, 127, 0, 0, 1, 76, 2, (byte)'S', (byte)'7'];

        var item = LocalRequestHandler.GetLocalDiscoveredItemFromUdapResponse(NullLogger.Instance, "127.0.0.1", "lo", response);

        Assert.NotNull(item);
        Assert.Equal("00:1A:2B:3C:4D:5E", item.MACAddress);
        // The same six MAC bytes give both forms: colon-separated upper-case for MACAddress, and
        // lower-case without separators for Id.
        Assert.Equal("001a2b3c4d5e", item.Id);
        Assert.Equal("AP1", item.Description);
        Assert.Equal("127.0.0.1", item.IPAddress);
        Assert.Equal("S7", item.SerialNumber);
        // The interface name comes from the handler argument, not from the datagram.
        Assert.Equal("lo", item.ListeningInterfaceName);
    }
}
