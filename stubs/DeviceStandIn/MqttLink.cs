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
    public partial class MqttLink
    {
        private static readonly JsonSerializerOptions IgnoreNulls = new() { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
        /// <summary>MqttData's status value converter only reads ("N/A" or a number), so the stand-in writes those members as plain numbers.</summary>
        private static readonly JsonSerializerOptions StatusWriting = new(IgnoreNulls)
        {
            TypeInfoResolver = new System.Text.Json.Serialization.Metadata.DefaultJsonTypeInfoResolver { Modifiers = { info => { foreach (var property in info.Properties.Where(p => p.CustomConverter is DynamicStatusValueConverter)) property.CustomConverter = null; } } },
        };
        /// <summary>Statuses waiting for the next status message (bandwidth test samples).</summary>
        private readonly List<BaseStatus> _pendingStatuses = new();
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
            var statuses = new List<BaseStatus>
            {
                new SystemStatus { Type = EStatusType.SystemStatus, DateTime_Utc = now, SystemDateTime_Utc = now, SystemUpTime_S = (long)(now - _started).TotalSeconds },
                new NetworkStatus { Type = EStatusType.NetworkStatus, DateTime_Utc = now, NetworkInterfaceName = "lan", MACAddress = S.MACAddress,
                    IPv4Addresses = new() { new IPv4AddressItem { IPv4Address = S.IPAddress, IPv4Mask = S.IPMask } }, IPv4Gateway = S.IPGateway },
            };
            foreach (var radio in S.WirelessElements)
                foreach (var wifi in radio.Interfaces)
                {
                    int signal = wifi.Clients.Count > 0 ? (int)wifi.Clients.Average(c => c.Signal_dBm) : wifi.Signal_dBm;
                    statuses.Add(new WirelessStatus { Type = EStatusType.WirelessStatus, DateTime_Utc = now, WirelessInterfaceName = wifi.Name, ConnectionState = radio.State == EState.Enabled ? EConnectionState.Connected : EConnectionState.NotConnected, BSsid = wifi.BSsid,
                        ChannelWidth = radio.ChannelWidth, PrimaryChannel = radio.Channel, AssociatedClientsNumber = wifi.Clients.Count, Signal_dBm = signal, SignalQuality = Quality(signal), Noise_dBm = wifi.Noise_dBm, SNR = signal - wifi.Noise_dBm });
                    statuses.AddRange(wifi.Clients.Select(c => new AssociationStatus { Type = EStatusType.AssociationStatus, DateTime_Utc = now, WirelessInterfaceName = wifi.Name, Ssid = wifi.Ssid, BSsid = wifi.BSsid,
                        Channel = radio.Channel, Signal_dBm = c.Signal_dBm, SignalQuality = Quality(c.Signal_dBm), Noise_dBm = c.Noise_dBm, SNR = c.Signal_dBm - c.Noise_dBm, ClientMACAddress = c.MACAddress }));
                    statuses.AddRange(wifi.MeshLinks.Select(m => new MeshLinkStatus { Type = EStatusType.MeshLinkStatus, DateTime_Utc = now, WirelessInterfaceName = wifi.Name, State = EMeshState.Active, MeshId = m.MeshId,
                        Metric = m.Metric, DestinationMACAddress = m.DestinationMACAddress, NextHopMACAddress = m.NextHopMACAddress }));
                    if (S.RoamingCollectionState == EState.Enabled && wifi.RoamingAccessPoints.Count > 0)
                        statuses.Add(new RoamingStatus { Type = EStatusType.RoamingStatus, DateTime_Utc = now, WirelessInterfaceName = wifi.Name, TopAccessPoints = wifi.RoamingAccessPoints.Take(S.RoamingMaximumTopAccessPoints).ToList(), CompatibleAccessPointsNumber = wifi.RoamingAccessPoints.Count });
                }
            // Syslog lines at or above the minimum severity (Emergency = 0 ... Debug = 7).
            if (S.SyslogCollectionState == EState.Enabled)
                statuses.AddRange(S.SyslogMessages.Where(m => Enum.TryParse(m.Split('|')[1], out ESyslogSeverityLevel level) && level <= S.SyslogMinimumSeverityLevel)
                    .Select(m => new SyslogStatus { Type = EStatusType.SyslogStatus, DateTime_Utc = now, Message = m }));
            if (S.Cellular is { } cellular)
                statuses.Add(new CellularStatus { Type = EStatusType.CellularStatus, DateTime_Utc = now, PhysicalInterfaceName = cellular.Name, CurrentSim = ECurrentSim.Sim1, Signal_dBm = cellular.Signal_dBm, RSRP_dBm = cellular.RSRP_dBm,
                    RSRQ_dB = cellular.RSRQ_dB, SINR_dB = cellular.SINR_dB, DataCount = (ulong)(now - _started).TotalSeconds * 1000, RegisterState = ERegisterState.Registered, Operator = cellular.Operator, IMEI = cellular.IMEI, CellularModel = cellular.CellularModel });
            if (S.Gnss is { } gnss)
                statuses.Add(new GNSSStatus { Type = EStatusType.GNSSStatus, DateTime_Utc = now, PhysicalInterfaceName = gnss.Name, GNSSState = EGnssState.Valid, Latitude = gnss.Latitude, Longitude = gnss.Longitude, Altitude = gnss.Altitude, Speed_Kmh = 0 });
            lock (_pendingStatuses)
            {
                statuses.AddRange(_pendingStatuses);
                _pendingStatuses.Clear();
            }
            var status = new GenericProductStatus
            {
                ProductId = S.ProductId,
                MessageOrder = ++_messageOrder,
                Data = statuses.Select(entry => JsonSerializer.SerializeToNode(entry, entry.GetType(), StatusWriting).AsObject()).ToList(),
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

        /// <summary>Signal quality in percent: -100 dBm is 0, -50 dBm and above 100.</summary>
        private static int Quality(int signal_dBm) => Math.Clamp(2 * (signal_dBm + 100), 0, 100);

        private ProductConfigurationData GetConfigurationData()
        {
            return new ProductConfigurationData
            {
                ProductId = S.ProductId,
                SystemConfiguration = new SystemConfiguration { Hostname = S.Hostname ?? S.Name, Description = S.Name, Version = S.FirmwareVersion, FirmwareId = S.FirmwareId, FirmwareVersion = S.FirmwareVersion, FirmwareExtension = S.FirmwareExtension,
                    NTPServerNames = S.NtpServerNames, NTPServerPort = S.NtpServerPort },
                PhysicalInterfaceConfigurations = new List<PhysicalInterfaceConfiguration> { new() { Name = "eth0", Type = EElementType.Ethernet, Label = "eth0", State = EState.Enabled, MACAddress = S.MACAddress } }
                    .Concat(S.WirelessElements.Select(r => new PhysicalInterfaceConfiguration { Name = r.Name, Type = EElementType.Wireless, Label = r.Label, State = r.State, Band = r.Band, WiFiMode = r.WiFiMode,
                        ChannelWidth = r.ChannelWidth, PrimaryChannel = r.Channel, MaximalTransmitPower_dBm = r.MaximalTransmitPower_dBm, MACAddress = r.MACAddress }))
                    .Concat(S.Cellular == null ? [] : [new PhysicalInterfaceConfiguration { Name = S.Cellular.Name, Type = EElementType.Cellular, Label = S.Cellular.Operator, State = EState.Enabled }])
                    .Concat(S.Gnss == null ? [] : [new PhysicalInterfaceConfiguration { Name = S.Gnss.Name, Type = EElementType.Gnss, State = EState.Enabled }]).ToList(),
                CapabilityConfiguration = new CapabilityConfiguration { CountryCode = "FR", WirelessCapabilities = S.WirelessElements.Select(r => new WirelessCapability { PhysicalInterfaceName = r.Name, SupportedBands = new() { new SupportedBand { Band = r.Band,
                    SupportedWiFiModes = new() { new SupportedWiFiMode { WiFiMode = r.WiFiMode, SupportedChannelWidths = new() { new SupportedChannelWidth { ChannelWidth = r.ChannelWidth, SupportedPrimaryChannels = r.SupportedChannels.Select(c => new SupportedChannel
                    { Channel = c, Description = $"ch{c}", MaximalTransmitPower_dBm = r.MaximalTransmitPower_dBm, Frequency_GHz = (r.Band == EBand.Band24 ? 2.407 : r.Band == EBand.Band6 ? 5.95 : 5) + 0.005 * c }).ToList() } } } } } } }).ToList() },
                NetworkConfigurations = new() { new NetworkConfiguration { Name = "lan", Label = S.NetworkLabel, State = S.NetworkState, IPv4Mode = S.Dhcp ? EIPv4Mode.DHCP : EIPv4Mode.Static,
                    IPv4Addresses = new() { new IPv4AddressItem { IPv4Address = S.IPAddress, IPv4Mask = S.IPMask } }, IPv4Gateway = S.IPGateway, AssociatedInterfaceNames = S.WirelessElements.SelectMany(r => r.Interfaces).Select(w => w.Name).Prepend("eth0").ToList() } },
                WirelessConfigurations = S.WirelessElements.SelectMany(r => r.Interfaces.Select(w => new WirelessConfiguration { PhysicalInterfaceName = r.Name, Name = w.Name, Role = w.Role, Ssid = w.Ssid, SecurityMode = w.SecurityMode, SecurityKey = w.SecurityKey })).ToList(),
                StatusServiceConfiguration = new StatusServiceConfiguration { SamplingInterval_S = S.StatusInterval_S, OutputInterval_S = S.StatusInterval_S, WirelessCollectionState = EState.Enabled,
                    RoamingCollectionState = S.RoamingCollectionState, SyslogCollectionState = S.SyslogCollectionState, CellularCollectionState = S.Cellular == null ? EState.Disabled : EState.Enabled, GNSSCollectionState = S.Gnss == null ? EState.Disabled : EState.Enabled },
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
                ConfigurationTemplateHash = S.ConfigurationTemplateHash ?? string.Empty,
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
        /// The rates (bytes per second: the client's each second, the server's per connection) go with the next status
        /// as bandwidth statuses of the device's first wireless interface, or of eth0 without one.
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
                        _ = Task.Run(async () =>
                        {
                            using (connection)
                            {
                                var watch = System.Diagnostics.Stopwatch.StartNew();
                                long received = 0;
                                for (int read; (read = await connection.GetStream().ReadAsync(new byte[64 * 1024])) > 0;)
                                    received += read;
                                AddBandwidthStatus((long)(received / watch.Elapsed.TotalSeconds), 0);
                            }
                        });
                    }
                });
                return $"Server listening on {S.IPAddress}:{BANDWIDTH_TEST_PORT} for {test.Delay_S} s";
            }
            using var client = new System.Net.Sockets.TcpClient();
            await client.ConnectAsync(test.ServerIPAddress, BANDWIDTH_TEST_PORT);
            var stream = client.GetStream();
            var buffer = new byte[64 * 1024];
            long sent = 0, sentBefore = 0;
            int second = 0;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < test.Delay_S)
            {
                await stream.WriteAsync(buffer);
                sent += buffer.Length;
                if (watch.Elapsed.TotalSeconds >= second + 1)
                {
                    AddBandwidthStatus(0, sent - sentBefore);
                    sentBefore = sent;
                    second++;
                }
                // Waits while ahead of the requested rate.
                if (test.Rate_MBS is int rate && rate > 0 && sent * 8 / 1e6 > rate * watch.Elapsed.TotalSeconds)
                    await Task.Delay(10);
            }
            return $"Sent {sent / 1e6:0.0} MB in {watch.Elapsed.TotalSeconds:0.0} s: {sent * 8 / 1e6 / watch.Elapsed.TotalSeconds:0.0} Mbit/s to {test.ServerIPAddress}";
        }

        private void AddBandwidthStatus(long rxSpeed_Bs, long txSpeed_Bs)
        {
            var wifi = S.WirelessElements.SelectMany(r => r.Interfaces).FirstOrDefault();
            lock (_pendingStatuses)
                _pendingStatuses.Add(new BandwidthStatus { Type = EStatusType.BandwidthStatus, DateTime_Utc = DateTime.UtcNow, InterfaceName = wifi?.Name ?? "eth0",
                    InterfaceType = wifi == null ? EProductItemType.EthernetElement : EProductItemType.WirelessInterface, RXSpeed_Bs = rxSpeed_Bs, TXSpeed_Bs = txSpeed_Bs });
        }

        private async Task<UpdateResponse> UpdateAsync(UpdateRequest update)
        {
            var data = update.Data is JsonElement element ? element : default;
            switch (update.Type)
            {
                case EUpdateType.FirmwareUpdate:
                    return await UpdateFirmwareAsync(update.Id, data.Deserialize<FirmwareUpdateRequestData>());
                case EUpdateType.SystemUpdate:
                    var system = data.Deserialize<SystemUpdateRequestData>();
                    S.Hostname = system.Hostname ?? S.Hostname;
                    S.Name = system.Description ?? S.Name;
                    S.NtpServerNames = system.NTPServerNames ?? S.NtpServerNames;
                    S.NtpServerPort = system.NTPServerPort ?? S.NtpServerPort;
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                case EUpdateType.ConfigurationFileUpdate:
                case EUpdateType.ConfigurationTemplateUpdate:
                    // Downloads the configuration (as uploaded by the configuration file or template action) and applies its system part;
                    // a template then applies its customizations (system, radio, SSID and network updates) and reports its hash.
                    try
                    {
                        var template = update.Type == EUpdateType.ConfigurationTemplateUpdate ? data.Deserialize<ConfigurationTemplateUpdateRequestData>() : null;
                        using var http = new HttpClient();
                        var file = JsonSerializer.Deserialize<ProductConfigurationData>(await http.GetByteArrayAsync(template?.BaseConfigurationURL ?? data.Deserialize<ConfigurationFileUpdateRequestData>().URL));
                        S.Hostname = file.SystemConfiguration?.Hostname ?? S.Hostname;
                        S.Name = file.SystemConfiguration?.Description ?? S.Name;
                        foreach (var customization in template?.Customizations ?? [])
                            if (await UpdateAsync(new UpdateRequest { Id = update.Id, Type = customization.Type, Data = customization.Data }) is { State: not ECommanState.Success } failed)
                                return failed;
                        S.ConfigurationTemplateHash = template?.ConfigurationTemplateHash;
                        return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                    }
                    catch (Exception ex)
                    {
                        return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = ex.Message };
                    }
                case EUpdateType.HighVolumeDataCollectionUpdate:
                    var collection = data.Deserialize<Allanor.WaveManager.MqttData.Updates.HighVolumeDataCollectionRequestData>();
                    // Options as the worker sends them: MaximumTopAccessPoints, MinimumSeverityLevel; either may be null.
                    var options = collection.Options is JsonElement o && o.ValueKind == JsonValueKind.Object ? o : default;
                    JsonElement option = default;
                    if (collection.DataType == EHighVolumeDataType.RoamingData)
                    {
                        S.RoamingCollectionState = collection.State;
                        if (options.ValueKind == JsonValueKind.Object && options.TryGetProperty(nameof(RoamingCollectionRequestOptions.MaximumTopAccessPoints), out option) && option.ValueKind == JsonValueKind.Number)
                            S.RoamingMaximumTopAccessPoints = option.GetInt32();
                    }
                    else if (collection.DataType == EHighVolumeDataType.Syslogs)
                    {
                        S.SyslogCollectionState = collection.State;
                        if (options.ValueKind == JsonValueKind.Object && options.TryGetProperty(nameof(SyslogCollectionRequestOptions.MinimumSeverityLevel), out option) && option.ValueKind == JsonValueKind.Number)
                            S.SyslogMinimumSeverityLevel = (ESyslogSeverityLevel)option.GetInt32();
                    }
                    else
                        return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = $"{collection.DataType} collection is not supported by the device stand-in" };
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                case EUpdateType.NetworkInterfaceUpdate:
                    foreach (var network in data.Deserialize<NetworkInterfaceUpdateRequestData[]>())
                    {
                        if (network.Name != "lan")
                            return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = $"Unknown network interface {network.Name}" };
                        S.NetworkLabel = network.Label ?? S.NetworkLabel;
                        S.NetworkState = network.State ?? S.NetworkState;
                        S.Dhcp = network.IPv4Mode is { } mode ? mode == EIPv4Mode.DHCP : S.Dhcp;
                        S.IPAddress = network.IPv4Addresses?.FirstOrDefault()?.IPv4Address ?? S.IPAddress;
                        S.IPMask = network.IPv4Addresses?.FirstOrDefault()?.IPv4Mask ?? S.IPMask;
                        S.IPGateway = network.IPv4Gateway ?? S.IPGateway;
                    }
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                case EUpdateType.WirelessElementUpdate:
                    foreach (var radioUpdate in data.Deserialize<WirelessElementUpdateRequestData[]>())
                    {
                        if (S.WirelessElements.FirstOrDefault(r => r.Name == radioUpdate.Name) is not { } radio)
                            return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = $"Unknown wireless element {radioUpdate.Name}" };
                        radio.State = radioUpdate.State ?? radio.State;
                        radio.Label = radioUpdate.Label ?? radio.Label;
                        radio.Band = radioUpdate.Band ?? radio.Band;
                        radio.WiFiMode = radioUpdate.WiFiMode ?? radio.WiFiMode;
                        radio.ChannelWidth = radioUpdate.ChannelWidth ?? radio.ChannelWidth;
                        radio.Channel = radioUpdate.PrimaryChannel ?? radio.Channel;
                        radio.MaximalTransmitPower_dBm = radioUpdate.MaximalTransmitPower_dBm ?? radio.MaximalTransmitPower_dBm;
                    }
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                case EUpdateType.WirelessInterfaceUpdate:
                    foreach (var wifiUpdate in data.Deserialize<WirelessInterfaceUpdateRequestData[]>())
                    {
                        if (S.WirelessElements.SelectMany(r => r.Interfaces).FirstOrDefault(w => w.Name == wifiUpdate.Name) is not { } wifi)
                            return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = $"Unknown wireless interface {wifiUpdate.Name}" };
                        wifi.Role = wifiUpdate.Role ?? wifi.Role;
                        wifi.Ssid = wifiUpdate.Ssid ?? wifi.Ssid;
                        wifi.SecurityMode = wifiUpdate.SecurityMode ?? wifi.SecurityMode;
                        wifi.SecurityKey = wifiUpdate.SecurityKey ?? wifi.SecurityKey;
                    }
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                case EUpdateType.WebServerUpdate:
                    var webServer = data.Deserialize<WebServerUpdateRequestData>();
                    // The HTTPS certificate, when one is given, is downloaded from its link.
                    try
                    {
                        using var http = new HttpClient();
                        if (webServer.HTTPSCertificateURL != null)
                            await http.GetByteArrayAsync(webServer.HTTPSCertificateURL);
                    }
                    catch (Exception ex)
                    {
                        return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = $"HTTPS certificate: {ex.Message}" };
                    }
                    S.WebServerMode = webServer.WebServerMode ?? S.WebServerMode;
                    S.HttpPort = webServer.HTTPPort ?? S.HttpPort;
                    S.HttpsPort = webServer.HTTPSPort ?? S.HttpsPort;
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                case EUpdateType.ResetToFactoryUpdate:
                    _device.ResetToFactory();
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                case EUpdateType.StatusSettingUpdate:
                    S.StatusInterval_S = data.Deserialize<StatusSettingUpdateRequestData>().OutputInterval_S;
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Success };
                default:
                    return new UpdateResponse { Id = update.Id, State = ECommanState.Failed, ErrorMessage = $"{update.Type} is not supported by the device stand-in" };
            }
        }
    }
}
