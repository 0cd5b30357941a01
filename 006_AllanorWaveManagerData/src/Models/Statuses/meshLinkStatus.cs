/*
 * Records the state of one mesh path from a product's wireless interface toward a destination MAC
 * through a next hop.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.Statuses;
public class MeshLinkStatus : BaseStatusModel<MeshLinkStatus>
{
	#region Properties

	public string ProductId { get; set; }
	public string WirelessInterfaceName { get; set; }
	public string MeshId { get; set; }
	public int Metric { get; set; }
	public int DiscoveryTimeout { get; set; }
	public int DiscoveryRetries { get; set; }
	public EMeshState State { get; set; }
	public string DestinationMacAddress { get; set; }
	public string NextHopMacAddress { get; set; }

	#endregion

	#region 

	/// <summary>
	/// Always returns false, so no two mesh link samples are ever treated as the same status,
	/// whatever their fields hold.
	/// </summary>
	public override bool IsStatusEquals(MeshLinkStatus currentMeshLinkStatus) => false;

	#endregion
}
