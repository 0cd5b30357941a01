using System.Net;
using System.Net.Sockets;
using Allanor.WaveManager.Communication.Data.Provisioning;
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

/// <summary>Product association over SNMP v2c against an agent on 127.0.0.1 that answers GETs from and stores SETs into its table.</summary>
public class SnmpAssociationTests
{
    private static async Task AnswerAsync(UdpClient agent, Dictionary<string, ISnmpData> table, CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            var datagram = await agent.ReceiveAsync(token);
            var request = MessageFactory.ParseMessage(datagram.Buffer);
            bool isSet = request.Pdu().TypeCode == SnmpType.SetRequestPdu;
            var variables = request.Pdu().Variables
                .Select(v => isSet ? (table[v.Id.ToString()] = v.Data) : table[v.Id.ToString()])
                .Zip(request.Pdu().Variables, (data, v) => new Variable(v.Id, data)).ToList();
            await agent.SendAsync(new ResponseMessage(request, ErrorCode.NoError, 0, variables).ToBytes(), datagram.RemoteEndPoint, token);
        }
    }

    private static readonly LocalClientManagerInterface Manager = new(NullLogger<LocalClientManagerInterface>.Instance, null, null, null, null);

    private static async Task<(MqttClientAssociationResponse Response, Dictionary<string, ISnmpData> Table)> AssociateAsync(CONFIG_APPLY applyStatus)
    {
        using var agent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        using var stop = new CancellationTokenSource();
        var table = new Dictionary<string, ISnmpData> { [OID_ADMIN_APPLY] = new Integer32((int)applyStatus) };
        _ = AnswerAsync(agent, table, stop.Token);
        var setting = new DiscoverySetting { SnmpPort = ((IPEndPoint)agent.Client.LocalEndPoint!).Port, SnmpVersion = ESnmpVersion.Version2, SnmpReadCommunity = "public", SnmpTimeout_S = 2 };
        var router = new DiscoveredProduct { Id = "r1", SerialNumber = "S1", IPAddress = "127.0.0.1", ListeningInterfaceIPAddress = "127.0.0.1", BrokerPort = 443 };

        var responses = await Manager.AssociateMqttClientsAsync([router], setting);
        stop.Cancel();
        return (Assert.Single(responses), table);
    }

    [Fact]
    public async Task AssociationSetsCloudSettingsThenSavesAndApplies()
    {
        var (response, table) = await AssociateAsync(CONFIG_APPLY.Disable);

        Assert.True(response.IsAssociated, response.ErrorMessage);
        Assert.Equal(Manager.GetClientId(), table[OID_CLOUD_CLIENT_ID].ToString());
        Assert.Equal("127.0.0.1", table[OID_CLOUD_SERVER_IPV4].ToString());
        Assert.Equal("443", table[OID_CLOUD_SERVER_PORT].ToString());
        Assert.Equal(((int)CONFIG_SAVE.Save).ToString(), table[OID_ADMIN_SAVE].ToString());
        Assert.Equal(((int)CONFIG_APPLY.Enable).ToString(), table[OID_ADMIN_APPLY].ToString());
    }

    [Fact]
    public async Task ProductWithPendingConfigurationIsNotAssociated()
    {
        var (response, table) = await AssociateAsync(CONFIG_APPLY.ApplyRequired);

        Assert.False(response.IsAssociated);
        Assert.Contains("pending", response.ErrorMessage);
        Assert.False(table.ContainsKey(OID_CLOUD_CLIENT_ID));
    }
}
