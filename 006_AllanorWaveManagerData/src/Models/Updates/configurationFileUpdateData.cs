/*
 * Payload pairing a reference configuration id with the object key of a configuration file.
 */
namespace Allanor.WaveManager.Data.Models.Updates;
public class ConfigurationFileUpdateData
{
	#region Properties

	public int ReferenceConfigurationId { get; set; }
	public string ObjectKey { get; set; }

	#endregion
}
