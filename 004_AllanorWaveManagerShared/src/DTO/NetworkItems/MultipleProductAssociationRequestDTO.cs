namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

/// <summary>
/// Class that defines an products association request.
/// </summary>
public class MultipleProductAssociationRequestDTO
{
    /// <summary>
    /// Get/set the requests.
    /// </summary>
    public ProductAssociationRequestDTO[] Requests { get; set; }
}
