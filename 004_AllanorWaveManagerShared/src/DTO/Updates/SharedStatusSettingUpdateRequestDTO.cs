using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a status setting update to apply with the same value for the set of products.
/// </summary>
public class SharedStatusSettingUpdateRequestDTO : BaseSharedUpdateRequestDTO
{
    /// <summary>
    /// Data to be update on the status setting
    /// </summary>
    public StatusSettingUpdateRequestDTO Data { get; set; }

    /// <inheritdoc/>
    public override IUpdateRequestData GetSharedData()
    {
        // Returns the data, which has no fields; only the request type matters. Returns null if it
        // was omitted.
        return Data;
    }
}
