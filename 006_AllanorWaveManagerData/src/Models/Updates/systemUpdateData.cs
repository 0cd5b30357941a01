/*
 * System-level customization values: hostname, description, NTP server names and an optional NTP
 * port.
 */
namespace Allanor.WaveManager.Data.Models.Updates;
public class SystemUpdateData
{
	#region Properties

	public string Hostname { get; set; }
	public string Description { get; set; }
	public List<string> NTPServerNames { get; set; }
	public int? NTPServerPort { get; set; }

	#endregion
}
