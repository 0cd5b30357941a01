/*
 * Describes a product discovery query: a discovery mode plus optional start and end IP addresses.
 */
using System.Text.Json.Serialization;

using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class GetDiscoveredProductsInterServiceRequest
{
    /// <summary>
    /// System.Text.Json writes and reads this enum as its member name rather than its number.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EDiscoveryMode DiscoveryMode { get; set; }
    public string? StartIPAddress { get; set; }
    public string? EndIPAddress { get; set; }
}
