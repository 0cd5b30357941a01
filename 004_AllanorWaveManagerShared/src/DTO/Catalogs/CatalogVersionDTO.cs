namespace Allanor.WaveManager.Shared.DTO.Catalogs;

/// <summary>
/// Holds catalog version value.
/// </summary>
public class CatalogVersionDTO
{
    /// <summary>
    /// A string with no format enforced here.
    /// </summary>
    public string Version { get; set; }
}
