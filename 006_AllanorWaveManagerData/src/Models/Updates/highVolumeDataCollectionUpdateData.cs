/*
 * Sets the state of a high-volume data collection of one type, with an optional duration in hours
 * and options whose shape depends on DataType.
 */
using System.Text.Json;
using Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.Updates;
public class HighVolumeDataCollectionUpdateData
{
	#region Properties

	public EHighVolumeDataType DataType { get; set; }
	public EState State { get; set; }
	public int? Duration_H { get; set; }
	public object Options { get; set; }

	#endregion

	#region Methodes

	/// <summary>
	/// Turns the loosely typed Options into the class matching DataType by a JSON round trip; any
	/// other type yields null, and null Options stay null, so DataType must be set before calling.
	/// </summary>
	public void DeductOptions()
	{
		if (Options != null)
		{
			string jsonOption = JsonSerializer.Serialize(Options);

			Options = DataType switch
			{
				EHighVolumeDataType.RoamingData => JsonSerializer.Deserialize<RoamingCollectionOptions>(jsonOption),
				EHighVolumeDataType.Syslogs => JsonSerializer.Deserialize<SyslogCollectionOptions>(jsonOption),
				_ => null
			};
		}
	}

	#endregion
}
