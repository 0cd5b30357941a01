// Device stand-in: the device side of the MQTT exchange (status, configuration, actions, updates) in the formats of MqttData.
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Allanor.WaveManager.MqttData.Actions;
using Allanor.WaveManager.MqttData.Actions.ReferenceConfigurations;
using Allanor.WaveManager.MqttData.CompressedDatas;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.MqttData.ConfigurationStates;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.MqttData.Topics;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.Shared.Enums;
using MQTTnet;
using MQTTnet.Protocol;

namespace DeviceStandIn
{
    public class MqttLink
    {
        private static readonly JsonSerializerOptions IgnoreNulls = new() { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
        private readonly Device _device;
        private readonly IMqttClient _client = new MqttClientFactory().CreateMqttClient();
        private readonly CancellationTokenSource _stop = new();
        private readonly DateTime _started = DateTime.UtcNow;
        private int _messageOrder;

        public MqttLink(Device device)
        {
            _device = device;
        }

        private DeviceSettings S => _device.Settings;

        /// <summary>Topic of the device under a prefix: prefix/clientId/productId.</summary>
        private string Topic(string prefix) => $"{prefix}{S.ClientId}/{S.ProductId}";

        public async Task RunAsync()
        {
            _client.ApplicationMessageReceivedAsync += e => HandleAsync(e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString());
            // Connects, and reconnects after losing the broker, until stopped.
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    if (!_client.IsConnected)
                    {
                        await _client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(S.BrokerHost, S.BrokerPort).WithClientId(S.ProductId).Build(), _stop.Token);
                        foreach (var prefix in new[] { MqttTopics.CONFIGURATION_STATE_TOPIC_PREFIX, MqttTopics.CONFIGURATION_DATA_TOPIC_PREFIX, MqttTopics.COMMAND_ACTION_TOPIC_PREFIX, MqttTopics.COMMAND_UPDATE_TOPIC_PREFIX })
                            await _client.SubscribeAsync(prefix + string.Format(MqttTopics.REQUEST_TOPIC_SUFFIX_FORMAT, S.ClientId, S.ProductId), MqttQualityOfServiceLevel.AtLeastOnce);
                        Console.WriteLine($"MQTT {S.ProductId}: connected to {S.BrokerHost}:{S.BrokerPort} for client {S.ClientId}");
                        await PublishAsync(MqttTopics.CONFIGURATION_STATE_TOPIC_PREFIX, GetConfigurationState());
                    }
                    await PublishStatusAsync();
                }
                catch (Exception ex) when (!_stop.IsCancellationRequested)
                {
                    Console.WriteLine($"MQTT {S.ProductId}: {ex.Message}");
                }
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, S.StatusInterval_S)), _stop.Token).ContinueWith(_ => { });
            }
        }

        public async Task StopAsync()
        {
            _stop.Cancel();
            if (_client.IsConnected)
                await _client.DisconnectAsync();
        }

        private Task PublishAsync(string prefix, object payload)
        {
            var message = new MqttApplicationMessageBuilder().WithTopic(Topic(prefix)).WithPayload(JsonSerializer.Serialize(payload, IgnoreNulls))
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build();
            return _client.PublishAsync(message, _stop.Token);
        }

        private async Task PublishStatusAsync()
        {
            var now = DateTime.UtcNow;
            var status = new GenericProductStatus
            {
                ProductId = S.ProductId,
                MessageOrder = ++_messageOrder,
                Data = new List<JsonObject>
                {
                    JsonSerializer.SerializeToNode(new SystemStatus { Type = EStatusType.SystemStatus, DateTime_Utc = now, SystemDateTime_Utc = now, SystemUpTime_S = (long)(now - _started).TotalSeconds }, IgnoreNulls).AsObject(),
                    JsonSerializer.SerializeToNode(new NetworkStatus { Type = EStatusType.NetworkStatus, DateTime_Utc = now, NetworkInterfaceName = "lan", MACAddress = S.MACAddress,
                        IPv4Addresses = new() { new IPv4AddressItem { IPv4Address = S.IPAddress, IPv4Mask = S.IPMask } }, IPv4Gateway = S.IPGateway }, IgnoreNulls).AsObject(),
                },
            };
            if (!S.CompressStatus)
            {
                await PublishAsync(MqttTopics.STATUS_TOPIC_PREFIX, status);
                return;
            }
            using var compressed = new MemoryStream();
            using (var gzip = new GZipStream(compressed, CompressionLevel.Optimal))
                gzip.Write(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(status, IgnoreNulls)));
            await PublishAsync(MqttTopics.COMPRESSED_STATUS_TOPIC_PREFIX, new CompressedData { CompressionAlgorithm = ECompressionAlgorithm.Gzip, Data = Convert.ToBase64String(compressed.ToArray()) });
        }

        private ProductConfigurationData GetConfigurationData()
        {
            return new ProductConfigurationData
            {
                ProductId = S.ProductId,
                SystemConfiguration = new SystemConfiguration { Hostname = S.Hostname ?? S.Name, Description = S.Name, Version = S.FirmwareVersion, FirmwareId = S.FirmwareId, FirmwareVersion = S.FirmwareVersion, FirmwareExtension = S.FirmwareExtension },
                PhysicalInterfaceConfigurations = new() { new PhysicalInterfaceConfiguration { Name = "eth0", Label = "eth0", State = EState.Enabled, MACAddress = S.MACAddress } },
                NetworkConfigurations = new() { new NetworkConfiguration { Name = "lan", Label = "LAN", State = EState.Enabled, IPv4Mode = S.Dhcp ? EIPv4Mode.DHCP : EIPv4Mode.Static,
                    IPv4Addresses = new() { new IPv4AddressItem { IPv4Address = S.IPAddress, IPv4Mask = S.IPMask } }, IPv4Gateway = S.IPGateway, AssociatedInterfaceNames = new() { "eth0" } } },
                WirelessConfigurations = new(),
                StatusServiceConfiguration = new StatusServiceConfiguration { SamplingInterval_S = S.StatusInterval_S, OutputInterval_S = S.StatusInterval_S },
            };
        }

        private static string Hash(object value) => value == null ? null : Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(value, IgnoreNulls)))[..16].ToLower();

        private ProductConfigurationState GetConfigurationState()
        {
            var data = GetConfigurationData();
            return new ProductConfigurationState
            {
                ProductId = S.ProductId,
                Code = S.Code,
                SerialNumber = S.SerialNumber,
                DefaultIPAddress = S.IPAddress,
                GlobalConfigurationHash = Hash(data),
                SystemConfigurationHash = Hash(data.SystemConfiguration),
                PhysicalInterfaceConfigurationsHash = Hash(data.PhysicalInterfaceConfigurations),
                CapabilityConfigurationHash = Hash(data.CapabilityConfiguration),
                WirelessConfigurationsHash = Hash(data.WirelessConfigurations),
                NetworkConfigurationsHash = Hash(data.NetworkConfigurations),
                StatusServiceConfigurationHash = Hash(data.StatusServiceConfiguration),
                ProtocolVersion = "1.0",
                ConfigurationTemplateHash = string.Empty,
            };
        }

        private async Task HandleAsync(string topic, string payload)
        {
            try
            {
                if (topic.StartsWith(MqttTopics.CONFIGURATION_STATE_TOPIC_PREFIX))
                    await PublishAsync(MqttTopics.CONFIGURATION_STATE_TOPIC_PREFIX, GetConfigurationState());
                else if (topic.StartsWith(MqttTopics.CONFIGURATION_DATA_TOPIC_PREFIX))
                    await PublishAsync(MqttTopics.CONFIGURATION_DATA_TOPIC_PREFIX, Select(GetConfigurationData(), JsonSerializer.Deserialize<ProductConfigurationDataRequest>(payload).ExpectedConfigurationData));
                else if (topic.StartsWith(MqttTopics.COMMAND_ACTION_TOPIC_PREFIX))
                {
                    var request = JsonSerializer.Deserialize<MultipleActionRequest>(payload);
                    var results = new List<ActionResponse>();
                    foreach (var action in request.ActionCommands ?? Array.Empty<ActionRequest>())
                        results.Add(await RunActionAsync(action));
                    await PublishAsync(MqttTopics.COMMAND_ACTION_TOPIC_PREFIX, new MultipleActionResponse { ProductId = S.ProductId, Id = request.Id.ToString(), ActionResults = results.ToArray() });
                }
                else if (topic.StartsWith(MqttTopics.COMMAND_UPDATE_TOPIC_PREFIX))
                {
                    var request = JsonSerializer.Deserialize<MultipleUpdateRequest>(payload);
                    var results = new List<UpdateResponse>();
                    foreach (var update in request.UpdateCommands ?? Array.Empty<UpdateRequest>())
                        results.Add(await UpdateAsync(update));
                    await PublishAsync(MqttTopics.COMMAND_UPDATE_TOPIC_PREFIX, new MultipleUpdateResponse { ProductId = S.ProductId, Id = request.Id.ToString(), UpdateResults = results.ToArray() });
                    await PublishAsync(MqttTopics.CONFIGURATION_STATE_TOPIC_PREFIX, GetConfigurationState());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"MQTT {S.ProductId}: cannot handle {topic}: {ex.Message}");
            }
        }

        /// <summary>Keeps the requested components (names of ProductConfigurationData properties, or AllConfigurations).</summary>
        private static ProductConfigurationData Select(ProductConfigurationData data, List<string> expected)
        {
            if (expected == null || expected.Contains(nameof(EProductConfigurationComponents.AllConfigurations)))
                return data;
            foreach (var property in typeof(ProductConfigurationData).GetProperties())
                if (property.Name != nameof(ProductConfigurationData.ProductId) && !expected.Contains(property.Name))
                    property.SetValue(data, null);
            return data;
        }

        private async Task<ActionResponse> RunActionAsync(ActionRequest action)
        {
            var response = new ActionResponse { Id = action.Id, State = ECommanState.Success };
            var data = action.Data is JsonElement element ? element : default;
            try
            {
                switch (action.Type)
                {
                    case EActionType.LedTrackingAction:
                        Console.WriteLine($"MQTT {S.ProductId}: LED tracking {data}");
                        break;
                    case EActionType.WiFiScanAction:
                        response.Data = S.WiFiScanItems;
                        break;
                    case EActionType.PingAction:
                        var reply = await new Ping().SendPingAsync(data.Deserialize<PingRequestData>().Host, 2000);
                        response.Data = $"{reply.Status} from {reply.Address} time={reply.RoundtripTime} ms";
                        break;
                    case EActionType.TracerouteAction:
                        var lines = new List<string>();
                        for (int ttl = 1; ttl <= 15; ttl++)
                        {
                            var hop = await new Ping().SendPingAsync(data.Deserialize<TracerouteRequestData>().Host, 2000, new byte[32], new PingOptions(ttl, true));
                            lines.Add($"{ttl} {hop.Address} {hop.Status}");
                            if (hop.Status == IPStatus.Success) break;
                        }
                        response.Data = string.Join("\n", lines);
                        break;
                    case EActionType.DnsTestAction:
                        var host = data.Deserialize<DnsTestRequestData>().Host;
                        response.Data = $"{host}: {string.Join(", ", (IEnumerable<IPAddress>)await Dns.GetHostAddressesAsync(host))}";
                        break;
                    case EActionType.ConfigurationFileDownloadAction:
                    case EActionType.ConfigurationTemplateDownloadAction:
                        // Upload the configuration to the presigned URL, answer its metadata.
                        var configuration = GetConfigurationData();
                        string url = action.Type == EActionType.ConfigurationFileDownloadAction ? data.Deserialize<ConfigurationFileDownloadRequestData>().URL : data.Deserialize<ConfigurationTemplateDownloadRequestData>().BaseConfigurationURL;
                        using (var http = new HttpClient())
                            (await http.PutAsync(url, new ByteArrayContent(JsonSerializer.SerializeToUtf8Bytes(configuration, IgnoreNulls)))).EnsureSuccessStatusCode();
                        var metadata = new ConfigurationMetadata { Hash = Hash(configuration), ProductCode = S.Code, FirmwareVersion = S.FirmwareVersion, CompatibleProductCodes = new() { S.Code } };
                        response.Data = action.Type == EActionType.ConfigurationFileDownloadAction ? new ConfigurationFileData { Metadata = metadata } : new ConfigurationTemplateData { Metadata = metadata, CustomizableData = configuration };
                        break;
                    case EActionType.BandwidthTestAction:
                        response.Data = await RunBandwidthTestAsync(data.Deserialize<BandwidthTestRequestData>());
                        break;
                    case EActionType.Reboot:
                    case EActionType.CloudServiceRestartAction:
                        // Answer first, then drop the broker connection as a restart does; RunAsync reconnects.
                        _ = Task.Delay(1000).ContinueWith(_ => _client.DisconnectAsync());
                        break;
                    default:
                        response.State = ECommanState.Failed;
                        response.ErrorMessage = $"{action.Type} is not supported by the device stand-in";
                        break;
                }
            }
            catch (Exception ex)
            {
                response.State = ECommanState.Failed;
                response.ErrorMessage = ex.Message;
            }
            return response;
        }

        private const int BANDWIDTH_TEST_PORT = 5201;

        /// <summary>
        /// TCP bandwidth test: the server accepts and drains connections on port 5201 for Delay_S seconds (answered at once);
        /// the client sends to the server for Delay_S seconds, at most Rate_MBS megabits per second, and answers the rate reached.
        /// </summary>
        private async Task<string> RunBandwidthTestAsync(BandwidthTestRequestData test)
        {
            if (test.Protocol != EBandwidthTestProtocol.TCP)
                throw new NotSupportedException($"{test.Protocol} bandwidth test is not supported by the device stand-in");
            if (test.Mode == EBandwidthTestMode.Server)
            {
                var listener = new System.Net.Sockets.TcpListener(IPAddress.Parse(S.IPAddress), BANDWIDTH_TEST_PORT);
                listener.Start();
                var window = new CancellationTokenSource(TimeSpan.FromSeconds(test.Delay_S));
                window.Token.Register(listener.Stop);
                _ = Task.Run(async () =>
                {
                    while (!window.IsCancellationRequested)
                    {
                        var connection = await listener.AcceptTcpClientAsync(window.Token);
                        _ = connection.GetStream().CopyToAsync(Stream.Null).ContinueWith(_ => connection.Dispose());
                    }
                });
                return $"Server listening on {S.IPAddress}:{BANDWIDTH_TEST_PORT} for {test.Delay_S} s";
            }
            using var client = new System.Net.Sockets.TcpClient();
            await client.ConnectAsync(test.ServerIPAddress, BANDWIDTH_TEST_PORT);
            var stream = client.GetStream();
            var buffer = new byte[64 * 1024];
            long sent = 0;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < test.Delay_S)
            {
                await stream.WriteAsync(buffer);
                sent += buffer.Length;
                // Waits while ahead of the requested rate.
                if (test.Rate_MBS is int rate && rate > 0 && sent * 8 / 1e6 > rate * watch.Elapsed.TotalSeconds)
                    await Task.Delay(10);
            }
            return $"Sent {sent / 1e6:0.0} MB in {watch.Elapsed.TotalSeconds:0.0} s: {sent * 8 / 1e6 / watch.Elapsed.TotalSeconds:0.0} Mbit/s to {test.ServerIPAddress}";
        }

        private async Task<UpdateResponse> UpdateAsync(UpdateRequest update)
        {
            var data = update.Data is JsonElement element ? element : default;
            switch (update.Type)
            {
                case EUpdateType.SystemUpdate:
                    var system = data.Deserialize<SystemUpdateRequestData>();
                    S.Hostname = system.Hostname ?? S.Hostname;
                    S.Name = system.Description ?? S.Name;
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                case EUpdateType.ConfigurationFileUpdate:
                    // Downloads the configuration (as uploaded by the configuration file action) and applies its system part.
                    try
                    {
                        using var http = new HttpClient();
                        var file = JsonSerializer.Deserialize<ProductConfigurationData>(await http.GetByteArrayAsync(data.Deserialize<ConfigurationFileUpdateRequestData>().URL));
                        S.Hostname = file.SystemConfiguration?.Hostname ?? S.Hostname;
                        S.Name = file.SystemConfiguration?.Description ?? S.Name;
                        return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                    }
                    catch (Exception ex)
                    {
                        return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = ex.Message };
                    }
                case EUpdateType.StatusSettingUpdate:
                    S.StatusInterval_S = data.Deserialize<StatusSettingUpdateRequestData>().OutputInterval_S;
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                default:
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = $"{update.Type} is not supported by the device stand-in" };
            }
        }
    }
}
