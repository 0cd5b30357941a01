namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

/// <summary>
/// A client seen on a wireless interface, keyed by its MAC address. CurrentStatus holds its latest
/// connection data.
/// </summary>
public class AssociatedClientDTO
{
    /// <summary>
    /// Get/set the mac address
    /// </summary>
    public string MacAddress { get; set; }

    /// <summary>
    /// Get/set the vendor
    /// </summary>
    public string Vendor { get; set; }

    /// <summary>
    /// Get/set the first connection date and time  (UTC) 
    /// </summary>
    public DateTime FirstConnectionDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the current state
    /// </summary>
    public AssociatedClientStatusDTO CurrentStatus { get; set; }
}
