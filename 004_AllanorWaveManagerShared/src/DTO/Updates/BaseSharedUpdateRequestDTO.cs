using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Base class defining updates applied with the same value for set of products.
/// </summary>
public abstract class BaseSharedUpdateRequestDTO: MultipleUpdateRequestDTO
{
    /// <summary>
    /// Get the single item data to be used for the update.
    /// </summary>
    /// <returns>The single item data to apply.</returns>
    public abstract IUpdateRequestData GetSharedData();
}
