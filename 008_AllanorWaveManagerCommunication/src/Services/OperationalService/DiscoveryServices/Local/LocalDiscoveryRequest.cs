/*
 * Carries the settings for one local discovery: a MAC address that starts empty, a timeout, and
 * the port, interface address and interface name to listen on.
 */
namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
{
    public class LocalDiscoveryRequest
    {
        public string MACAddress { get; set; } = "";
        public int Timeout_S {  get; set; }
        public int ListeningPort { get; set; }
        public String ListeningInterfaceIPAddress { get; set; }
        public string ListeningInterfaceName { get; set; }
    }
}
