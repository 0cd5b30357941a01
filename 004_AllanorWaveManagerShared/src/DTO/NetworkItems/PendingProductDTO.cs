namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

/// <summary>
/// Class that defines a pending product.
/// </summary>
public class PendingProductDTO
{
    /// <summary>
    /// Get/set the serial number.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Get/set the creation date and time (UTC).
    /// </summary>
    public DateTime CreationDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the group id.
    /// </summary>
    public int? GroupId { get; set; }

    /// <summary>
    /// Get/set the group name.
    /// </summary>
    public string GroupName { get; set; }
}
