/*
 * Payload naming a firmware id, its object key and the firmware version expected as the target.
 */
namespace Allanor.WaveManager.Data.Models.Updates;
public class FirmwareUpdateData
{
	#region Properties

	public int FirmwareId { get; set; }
	public string ObjectKey { get; set; }

	public string TargetFirmwareVersion { get; set; }

	#endregion
}
