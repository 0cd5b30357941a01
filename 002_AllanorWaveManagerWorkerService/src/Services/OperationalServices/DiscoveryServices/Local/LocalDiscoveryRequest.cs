/*
 * Holds the settings for one local discovery run: a timeout in seconds, the port and interface to
 * listen on, and a MAC address that starts empty.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices.Local
{
    /// <summary>
    /// Manage local discovery request (Discovery nodes)
    /// </summary>
    public class LocalDiscoveryRequest
    {
        public int Timeout_S { get; set; }
        public int ListeningPort { get; set; }
        public string ListeningInterfaceIPAddress { get; set; }
        public string ListeningInterfaceName { get; set; }
        public string MACAddress { get; set; } = "";

    }
}
