using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a product cutomization update to apply with the same value for the set of products.
/// </summary>
public class SharedSystemUpdateRequestDTO : BaseSharedUpdateRequestDTO
{
    /// <summary>
    /// Data to be update on product system
    /// </summary>
    public SystemUpdateRequestDTO Data { get; set; }
    
    /// <inheritdoc/>
    public override IUpdateRequestData GetSharedData()
    {
        // Returns null when Data is missing; one hostname and description are applied to every
        // listed product.
        return Data;
    }
}
