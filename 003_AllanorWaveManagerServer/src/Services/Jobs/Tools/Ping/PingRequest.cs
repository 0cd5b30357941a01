/*
 * Ping target: a product, its IP address and the local interface IP address.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Ping
{
    public class PingRequest
    {
        public string ProductId { get; set; }

        public string ProductIPAddress { get; set; }

        public string ProductInterfaceIPAddress { get; set; }
    }
}
