/*
 * Lists the product ids that a reference configuration download request covers.
 */
namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;

public class DownloadReferenceConfigurationRequestDTO
{
    public string[] ProductIds { get; set; }
}
