namespace Allanor.WaveManager.Shared.DTO.MapView;

/// <summary>
/// Class that defines a MapView.
/// </summary>
public class MapViewDTO
{
    /// <summary>
    /// Get/set the unique identifier.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set the name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the longitude.
    /// </summary>
    public double Longitude { get; set; }

    /// <summary>
    /// Get/set the latitude.
    /// </summary>
    public double Latitude { get; set; }

    /// <summary>
    /// Get/set the zoom.
    /// </summary>
    public float Zoom { get; set; }

    /// <summary>
    /// Get/set the creation date and time (UTC). In iso 8601 format.
    /// </summary>
    public DateTime CreationDateTime_Utc { get; set; }
}
