/*
 * Payload with two intervals in seconds, one for sampling status and one for output.
 */
namespace Allanor.WaveManager.Data.Models.Updates;
public class StatusSettingUpdateData
{
	#region Properties

	public int SamplingInterval_S { get; set; }
	public int OutputInterval_S { get; set; }

	#endregion
}
