/*
 * Parameters for an LED tracking update on one product: its identity, addressing and interface,
 * range and firmware extension, whether it answered over UDAP and SNMP, and timeout, listening
 * port and duration values.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.LedTracking
{
    public class LedTrackingUpdateRequest
    {
        public string ProductId { get; set; }

        public bool IsUdapReachable { get; set; }

        public bool IsSnmpReachable { get; set; }

        public string ProductIPAddress { get; set; }

        public string ProductRange { get; set; }

        public string ProductFirmwareExtension { get; set; }

        public string ProductInterfaceIPAddress { get; set; }

        public string ProductInterfaceName { get; set; }

        public string ProductMACAddress { get; set; }

        public int Timeout { get; set; }

        public int ListeningPort { get; set; }

        public int Duration { get; set; }
    }
}
