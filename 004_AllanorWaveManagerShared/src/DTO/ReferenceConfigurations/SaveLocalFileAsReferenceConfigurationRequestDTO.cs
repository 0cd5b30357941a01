/*
 * Carries the description, product code and product id for saving a local file as a reference
 * configuration.
 */
namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;

public class SaveLocalFileAsReferenceConfigurationRequestDTO
{
    public string Description { get; set; }
    public string ProductCode { get; set; }
    public string ProductId { get; set; }
}
