/*
 * Asks a source product to ping a target IP address.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class RunPingTestInterServiceRequest
{
    public string? SourceProductId { get; set; }
    public string? TargetIPAddress { get; set; }
}
