namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

/// <summary>
/// This class describes an IPv4 address with its mask.
/// </summary>
public class IPv4AddressDTO
{
    /// <summary>
    /// Get/set the IP V4 address.
    /// </summary>
    public string IPv4Address { get; set; }

    /// <summary>
    /// Get/set the IP V4 mask.
    /// </summary>
    public string IPv4Mask { get; set; }
}
