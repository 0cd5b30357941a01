namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Class that defines a product association response.
/// </summary>
public class ProductAssociationResponseDTO
{
    /// <summary>
    /// Get/set the serial number.
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Get/set the product id.
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Get/set the <see cref="EProductAssociationStatus"/>.
    /// </summary>
    public EProductAssociationStatus AssociationStatus { get; set; }

    /// <summary>
    /// Get/set the error message.
    /// </summary>
    public string ErrorMessage { get; set; }
}
