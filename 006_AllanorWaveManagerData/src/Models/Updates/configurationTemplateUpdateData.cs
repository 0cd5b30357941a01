/*
 * Payload for a template update: reference configuration id, customization values and the target
 * template hash.
 */
namespace Allanor.WaveManager.Data.Models.Updates;

public class ConfigurationTemplateUpdateData
{
	#region Properties

	public int ReferenceConfigurationId { get; set; }
	public CustomizationUpdateData CustomizationData { get; set; }
	public string TargetConfigurationTemplateHash { get; set; }

	#endregion
}
