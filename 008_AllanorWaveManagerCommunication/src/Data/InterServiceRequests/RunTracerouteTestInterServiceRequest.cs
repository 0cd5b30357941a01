/*
 * Asks one product to run a traceroute toward a host.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class RunTracerouteTestInterServiceRequest
{
    public string? ProductId { get; set; }
    public string? Host { get; set; }
}
