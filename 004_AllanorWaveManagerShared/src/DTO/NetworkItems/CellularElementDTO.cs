namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.DTO.Status;

/// <summary>
/// This class defines a network element. Network elements are running interfaces on a product.
/// </summary>
public class CellularElementDTO : ElementDTO
{
    /// <summary>
    /// Get/set the current status.
    /// </summary>
    public CellularElementStatusDTO CurrentStatus { get; set; }
}
