// Device stand-in: settings of the access points it plays (devices.json next to the binary, or the path given as first argument).
using System.Text.Json;
using System.Text.Json.Serialization;
using Allanor.WaveManager.Shared.Enums;

namespace DeviceStandIn
{
    public class StandInSettings
    {
        public string UdapListenAddress { get; set; } = "0.0.0.0";
        public int UdapPort { get; set; } = 17784;
        public List<DeviceSettings> Devices { get; set; } = new();

        public static StandInSettings Load(string path)
        {
            var settings = JsonSerializer.Deserialize<StandInSettings>(File.ReadAllText(path), new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
            foreach (var device in settings.Devices)
                device.ProductId ??= device.MACAddress.Replace(":", "").ToLower();
            return settings;
        }
    }

    public class DeviceSettings
    {
        /// <summary>Defaults to the MAC address without colons, in lower case, as local discovery names products.</summary>
        public string ProductId { get; set; }
        public string MACAddress { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public string FirmwareId { get; set; }
        public string FirmwareVersion { get; set; }
        public string FirmwareExtension { get; set; }
        public int Code { get; set; }
        public string SerialNumber { get; set; }
        public string IPAddress { get; set; } = "127.0.0.1";
        public string IPMask { get; set; } = "255.0.0.0";
        public string IPGateway { get; set; } = "127.0.0.1";
        public bool Dhcp { get; set; }
        public string Hostname { get; set; }
        public List<string> NtpServerNames { get; set; }
        public int NtpServerPort { get; set; } = 123;
        public int SnmpPort { get; set; } = 161;
        public string ReadCommunity { get; set; } = "public";
        public string WriteCommunity { get; set; } = "public";
        public string V3User { get; set; }
        /// <summary>SHA-512 passphrase of the v3 user; none means noAuthNoPriv.</summary>
        public string V3AuthPassphrase { get; set; }
        /// <summary>AES-128 passphrase of the v3 user; none means no privacy.</summary>
        public string V3PrivPassphrase { get; set; }
        /// <summary>UDAP admin password for IP address changes; none means anonymous changes are allowed.</summary>
        public string UdapPassword { get; set; }
        public int StatusInterval_S { get; set; } = 10;
        public bool CompressStatus { get; set; }
        /// <summary>Set when the device starts already associated; otherwise SNMP association sets them.</summary>
        public string ClientId { get; set; }
        public string BrokerHost { get; set; }
        public int BrokerPort { get; set; } = 443;
        public List<JsonElement> WiFiScanItems { get; set; } = new();
        public List<WirelessElementSettings> WirelessElements { get; set; } = new();
        public CellularSettings Cellular { get; set; }
        public GnssSettings Gnss { get; set; }
        /// <summary>Syslog lines sent each status interval while syslog collection is on: "Facility|Severity|Text".</summary>
        public List<string> SyslogMessages { get; set; } = new();
        /// <summary>High volume data collection (roaming, syslog) as last told by the device's updates.</summary>
        public EState RoamingCollectionState { get; set; }
        public int RoamingMaximumTopAccessPoints { get; set; } = 10;
        public EState SyslogCollectionState { get; set; }
        public ESyslogSeverityLevel SyslogMinimumSeverityLevel { get; set; } = ESyslogSeverityLevel.Debug;
        /// <summary>The network "lan" that eth0 and the SSIDs are on (its address, mask, gateway and Dhcp above).</summary>
        public string NetworkLabel { get; set; } = "LAN";
        public EState NetworkState { get; set; } = EState.Enabled;
        public EWebServerMode WebServerMode { get; set; } = EWebServerMode.OnlyHttp;
        public int HttpPort { get; set; } = 80;
        public int HttpsPort { get; set; } = 443;
        /// <summary>Hash of the configuration template last applied (configuration/state).</summary>
        public string ConfigurationTemplateHash { get; set; }

        /// <summary>sysDescr / UDAP device type name: Model_FirmwareId_FirmwareVersion_Extension.</summary>
        public string DeviceTypeName => $"{Model}_{FirmwareId}_{FirmwareVersion}_{FirmwareExtension}";

        public byte[] MacBytes => MACAddress.Split(':', '-').Select(b => Convert.ToByte(b, 16)).ToArray();
        /// <summary>Hardware id a firmware image must fit (its hardware id mask applied to this gives its hardware id), e.g. 35 (0x23).</summary>
        public int HardwareId { get; set; }
    }

    /// <summary>A radio: its settings, the channels it supports and the wireless interfaces (SSIDs) on it.</summary>
    public class WirelessElementSettings
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string MACAddress { get; set; }
        public EState State { get; set; } = EState.Enabled;
        public EBand Band { get; set; }
        public EWiFiMode WiFiMode { get; set; }
        public EChannelWidth ChannelWidth { get; set; }
        public int Channel { get; set; }
        public int MaximalTransmitPower_dBm { get; set; } = 20;
        public List<int> SupportedChannels { get; set; } = new();
        public List<WirelessInterfaceSettings> Interfaces { get; set; } = new();
    }

    /// <summary>
    /// An SSID on a radio. An access point or mesh lists its associated clients and mesh links; a client gives the
    /// signal of its access point and the access points its roaming scan sees ("BSSID|Type|Channel|Signal|Quality|Noise|SNR|Throughput").
    /// </summary>
    public class WirelessInterfaceSettings
    {
        public string Name { get; set; }
        public EWirelessRole Role { get; set; }
        public string Ssid { get; set; }
        public string BSsid { get; set; }
        public EWirelessSecurityMode SecurityMode { get; set; }
        public string SecurityKey { get; set; }
        public int Signal_dBm { get; set; } = -60;
        public int Noise_dBm { get; set; } = -95;
        public List<AssociatedClientSettings> Clients { get; set; } = new();
        public List<MeshLinkSettings> MeshLinks { get; set; } = new();
        public List<string> RoamingAccessPoints { get; set; } = new();
    }

    public class AssociatedClientSettings
    {
        public string MACAddress { get; set; }
        public int Signal_dBm { get; set; }
        public int Noise_dBm { get; set; } = -95;
    }

    public class MeshLinkSettings
    {
        public string MeshId { get; set; }
        public string DestinationMACAddress { get; set; }
        public string NextHopMACAddress { get; set; }
        public int Metric { get; set; }
    }

    public class CellularSettings
    {
        public string Name { get; set; } = "wwan0";
        public string Operator { get; set; }
        public string IMEI { get; set; }
        public string CellularModel { get; set; }
        public long Signal_dBm { get; set; }
        public long RSRP_dBm { get; set; }
        public long RSRQ_dB { get; set; }
        public long SINR_dB { get; set; }
    }

    public class GnssSettings
    {
        public string Name { get; set; } = "gnss0";
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
    }
}
