/*
 * Requests the Wi-Fi scan results of one wireless interface on a product.
 */
namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public  class GetWiFiScanDataRequestDTO
    {
        public string ProductId { get; set; }
        public string WirelessInterfaceName { get; set; }
    }
}
