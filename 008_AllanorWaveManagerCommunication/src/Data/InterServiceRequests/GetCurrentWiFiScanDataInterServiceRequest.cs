/*
 * Names a product and one of its wireless interfaces whose current Wi-Fi scan is requested.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class GetCurrentWiFiScanDataInterServiceRequest
{
    public string? ProductId { get; set; }
    public string? WirelessInterfaceName { get; set; }
}
