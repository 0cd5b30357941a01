namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Request data DTO for configuration file update.
/// </summary>
public class ConfigurationFileUpdateRequestDTO: IUpdateRequestData
{
    /// <summary>
    /// Configuration file unique identifier used to apply on product.
    /// </summary>
    public int ReferenceConfigurationId { get; set; }
}
