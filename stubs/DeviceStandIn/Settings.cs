// Device stand-in: settings of the access points it plays (devices.json next to the binary, or the path given as first argument).
using System.Text.Json;

namespace DeviceStandIn
{
    public class StandInSettings
    {
        public string UdapListenAddress { get; set; } = "0.0.0.0";
        public int UdapPort { get; set; } = 17784;
        public List<DeviceSettings> Devices { get; set; } = new();

        public static StandInSettings Load(string path)
        {
            var settings = JsonSerializer.Deserialize<StandInSettings>(File.ReadAllText(path));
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

        /// <summary>sysDescr / UDAP device type name: Model_FirmwareId_FirmwareVersion_Extension.</summary>
        public string DeviceTypeName => $"{Model}_{FirmwareId}_{FirmwareVersion}_{FirmwareExtension}";

        public byte[] MacBytes => MACAddress.Split(':', '-').Select(b => Convert.ToByte(b, 16)).ToArray();
    }
}
