namespace Allanor.WaveManager.Shared.DTO.Catalogs;

/// <summary>
/// Used to display Wireless Elements in web portal.
/// </summary>
public class CatalogDTO
{
    public int Id { get; set; }
    public string Model { get; set; }
    /// <summary>
    /// Code is a number separate from Id.
    /// </summary>
    public int Code { get; set; }
    /// <summary>
    /// Interface counts for the model. Each reads as 0 when not set.
    /// </summary>
    public int LanInterfaceNumber { get; set; }
    public int WlanInterfaceNumber { get; set; }
    public int CellularInterfaceNumber { get; set; }
    public string Range { get; set; }
    public string Photo { get; set; }
    public bool IsGnssSupported { get; set; }
}
