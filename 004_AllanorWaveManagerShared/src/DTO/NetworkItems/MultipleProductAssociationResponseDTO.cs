namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

/// <summary>
/// Class that defines a product association response.
/// </summary>
public class MultipleProductAssociationResponseDTO
{
    /// <summary>
    /// Get/set the responses.
    /// </summary>
    public ProductAssociationResponseDTO[] Responses { get; set; }
}
