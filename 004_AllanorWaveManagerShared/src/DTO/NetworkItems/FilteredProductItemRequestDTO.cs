namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

/// <summary>
/// Class that represents a filtered products item request.
/// </summary>
public class FilteredProductItemRequestDTO
{
    /// <summary>
    /// Get/set the product id
    /// </summary>
    public string ProductId { get; set; }
}
