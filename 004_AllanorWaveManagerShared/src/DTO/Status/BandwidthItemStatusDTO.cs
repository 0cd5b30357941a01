/*
 * Holds one item's RX and TX speed, processed, dropped and error figures at a UTC production time;
 * ItemId and that time are required in every object initializer.
 */
namespace Allanor.WaveManager.Shared.DTO.Status;

public class BandwidthItemStatusDTO
{
    public required int ItemId { get; set; }
    public required DateTime ProductionDateTime_Utc { get; set; }
    public long RXSpeed_Bs { get; set; }
    public long TXSpeed_Bs { get; set; }
    public int RXProcessed_Ps { get; set; }
    public int TXProcessed_Ps { get; set; }
    public int RXDropped_Ps { get; set; }
    public int TXDropped_Ps { get; set; }
    public int RXError_Ps { get; set; }
    public int TXError_Ps { get; set; }
}
