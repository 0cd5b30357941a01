/*
 * Runs SNMP code against an in-process agent on a loopback UDP socket bound to an OS-chosen port.
 * AnswerAsync serves a dictionary keyed by OID strings, returning stored values for GETs and
 * writing incoming values for SETs, so each test can check what a client read or wrote. One test
 * reads a value through SnmpEngine.GetMultiple; the other runs a router association and inspects
 * the table afterwards.
 */
using System.Net;
using System.Net.Sockets;
using Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Shared.Enums;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Remote.SnmpEngine;

namespace Allanor.WaveManager.Tests.Communication;

public class SnmpTests
{
    /// <summary>SNMP v1/v2c agent on 127.0.0.1: answers GETs from its table and stores SETs into it.</summary>
    private static async Task AnswerAsync(UdpClient agent, Dictionary<string, ISnmpData> table, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            var datagram = await agent.ReceiveAsync(token);
            var request = MessageFactory.ParseMessage(datagram.Buffer);
            bool isSet = request.Pdu().TypeCode == SnmpType.SetRequestPdu;
            var variables = request.Pdu().Variables
                .Select(v => new Variable(v.Id, isSet ? (table[v.Id.ToString()] = v.Data) : table[v.Id.ToString()])).ToList();
            await agent.SendAsync(new ResponseMessage(request, ErrorCode.NoError, 0, variables).ToBytes(), datagram.RemoteEndPoint, token);
        }
    }

    [Fact]
    public void RemoteDiscoveryReadsADeviceOnLoopback()
    {
        // Port 0 lets the OS pick a free port, which is read back from LocalEndPoint for the
        // request settings.
        using var agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var stop = new CancellationTokenSource();
        _ = AnswerAsync(agent, new() { ["1.3.6.1.2.1.1.1.0"] = new OctetString("WAP1 3.2.1") }, stop.Token);
        var setting = new SnmpRequestSetting { Port = ((IPEndPoint)agent.Client.LocalEndPoint!).Port, VersionCode = VersionCode.V2, Community = "public", Timeout_ms = 2000 };

        var variables = GetMultiple(IPAddress.Loopback, [new Variable(new ObjectIdentifier("1.3.6.1.2.1.1.1.0"))], setting, out string interfaceIPAddress);
        stop.Cancel();

        Assert.Equal("WAP1 3.2.1", Assert.Single(variables).Data.ToString());
        Assert.Equal("127.0.0.1", interfaceIPAddress);
    }

    [Fact]
    public async Task LocalClientManagerAssociatesTheRouterOverSnmp()
    {
        using var agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var stop = new CancellationTokenSource();
        // Only the apply OID is seeded, at Disable. Every other OID the association writes appears
        // in the table only through its SET, and the assertions below read those entries.
        var table = new Dictionary<string, ISnmpData> { [OID_ADMIN_APPLY] = new Integer32((int)CONFIG_APPLY.Disable) };
        _ = AnswerAsync(agent, table, stop.Token);
        var manager = new LocalClientManagerInterface(NullLogger<LocalClientManagerInterface>.Instance, null, null, null, null);
        var setting = new DiscoverySetting { SnmpPort = ((IPEndPoint)agent.Client.LocalEndPoint!).Port, SnmpVersion = ESnmpVersion.Version2, SnmpReadCommunity = "public", SnmpTimeout_S = 2 };
        // IPAddress and ListeningInterfaceIPAddress are both loopback, so the server IPv4 check
        // holds whichever of them the association writes.
        var router = new DiscoveredProduct { Id = "r1", SerialNumber = "S1", Code = 12, IPAddress = "127.0.0.1", ListeningInterfaceIPAddress = "127.0.0.1", BrokerPort = 443 };

        var response = Assert.Single(await manager.AssociateMqttClientsAsync([router], setting));
        stop.Cancel();

        Assert.True(response.IsAssociated, response.ErrorMessage);
        Assert.Equal(("r1", "S1", 12), (response.Id, response.SerialNumber, response.Code));
        Assert.Equal(manager.GetClientId(), table[OID_CLOUD_CLIENT_ID].ToString());
        Assert.Equal("127.0.0.1", table[OID_CLOUD_SERVER_IPV4].ToString());
        Assert.Equal("443", table[OID_CLOUD_SERVER_PORT].ToString());
        Assert.Equal(((int)CONFIG_SAVE.Save).ToString(), table[OID_ADMIN_SAVE].ToString());
        Assert.Equal(((int)CONFIG_APPLY.Enable).ToString(), table[OID_ADMIN_APPLY].ToString());
    }
}
