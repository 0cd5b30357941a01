/*
 * Asks for a bandwidth test from a client product to a server product at a given address, with a
 * protocol, a rate, a duration and a display interval.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class RunBandwidthTestInterServiceRequest
{
    public string? ClientProductId { get; set; }

    public string? ServerProductId { get; set; }
    public string? ServerIPAddress { get; set; }

    public EBandwidthTestProtocol Protocol { get; set; }

    public int Rate_MBS { get; set; }
    public int Duration_S { get; set; }
    public int Display_S { get; set; }
}
