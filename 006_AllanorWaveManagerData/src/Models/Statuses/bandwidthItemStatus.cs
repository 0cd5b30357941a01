/*
 * Carries the per-second traffic counters of one bandwidth item, with speeds as long and packet
 * counts as int, and tells whether two samples hold the same counters.
 */
using Allanor.WaveManager.Shared.Tools;

namespace Allanor.WaveManager.Data.Models.Statuses;
public class BandwidthItemStatus : BaseStatusModel<BandwidthItemStatus>
{
	#region Properties

	public long RXSpeed_Bs { get; set; }
	public long TXSpeed_Bs { get; set; }
	public int RXProcessed_Ps { get; set; }
	public int TXProcessed_Ps { get; set; }
	public int RXDropped_Ps { get; set; }
	public int TXDropped_Ps { get; set; }
	public int RXError_Ps { get; set; }
	public int TXError_Ps { get; set; }

	#endregion

	#region 

	/// <summary>
	/// Compares all eight counters exactly, in receive/transmit pairs; ProductionDateTime_Utc from
	/// the base class is ignored, so two samples taken at different times with identical counters
	/// count as equal.
	/// </summary>
	public override bool IsStatusEquals(BandwidthItemStatus bandwidthItemStatus) =>

		RXSpeed_Bs == bandwidthItemStatus.RXSpeed_Bs
		&& TXSpeed_Bs == bandwidthItemStatus.TXSpeed_Bs
		&& RXProcessed_Ps == bandwidthItemStatus.RXProcessed_Ps
		&& TXProcessed_Ps == bandwidthItemStatus.TXProcessed_Ps
		&& RXDropped_Ps == bandwidthItemStatus.RXDropped_Ps
		&& TXDropped_Ps == bandwidthItemStatus.TXDropped_Ps
			&& RXError_Ps == bandwidthItemStatus.RXError_Ps
			&& TXError_Ps == bandwidthItemStatus.TXError_Ps;

	#endregion
}
