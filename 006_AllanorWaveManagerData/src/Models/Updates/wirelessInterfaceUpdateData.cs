/*
 * Requested settings for one wireless interface: role, SSID, security mode and security key, each
 * of which can be null.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.Updates;
public class WirelessInterfaceUpdateData
{
	#region Properties

	public EWirelessRole? Role { get; set; }
	public string Ssid { get; set; }
	public EWirelessSecurityMode? SecurityMode { get; set; }
	public string SecurityKey { get; set; }

	#endregion
}
