/*
 * Groups customization values: one system block plus network interface, wireless element and
 * wireless interface blocks, each in a dictionary with one entry per string key.
 */
namespace Allanor.WaveManager.Data.Models.Updates;

public class CustomizationUpdateData
{
	#region Properties

	public SystemUpdateData SystemCustomization { get; set; }
	public Dictionary<string, WirelessElementUpdateData> WirelessElementCustomizations { get; set; }
	public Dictionary<string, NetworkInterfaceUpdateData> NetworkInterfaceCustomizations { get; set; }
	public Dictionary<string, WirelessInterfaceUpdateData> WirelessInterfaceCustomizations { get; set; }
	#endregion
}
