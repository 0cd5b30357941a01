namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

/// <summary>
/// This class describes an IPv6 address with its prefix length.
/// </summary>
public class IPv6AddressDTO
{
    /// <summary>
    /// Get/set the IP V6 address.
    /// </summary>
    public string IPv6Address { get; set; }

    /// <summary>
    /// Get/set the IP V6 prefix length.
    /// </summary>
    public int IPv6PrefixLength { get; set; }
}
