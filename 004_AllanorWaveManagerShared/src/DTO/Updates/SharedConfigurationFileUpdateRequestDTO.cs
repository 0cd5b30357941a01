using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a configuration file updates to apply with the same value for the set of products.
/// </summary>
public class SharedConfigurationFileUpdateRequestDTO: BaseSharedUpdateRequestDTO
{
    /// <summary>
    /// Data to be update on the configuration file
    /// </summary>
    public ConfigurationFileUpdateRequestDTO Data { get; set; }
    
    /// <inheritdoc/>
    public override IUpdateRequestData GetSharedData()
    {
        // Returns null when the client omitted Data.
        return Data;
    }
}
