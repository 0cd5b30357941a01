using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a high volume data collection setting updates to apply with the same value for the set of products.
/// </summary>
public class SharedHighVolumeDataCollectionUpdateRequestDTO : BaseSharedUpdateRequestDTO
{
    /// <summary>
    /// Data to be update on the high volume data collection setting
    /// </summary>
    public HighVolumeDataCollectionUpdateRequestDTO Data { get; set; }
    
    /// <inheritdoc/>
    public override IUpdateRequestData GetSharedData()
    {
        // Returns null when Data is missing; the Options type depends on DataType and is not
        // checked here.
        return Data;
    }
}
