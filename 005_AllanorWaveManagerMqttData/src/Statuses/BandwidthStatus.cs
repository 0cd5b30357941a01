/*
 * Traffic status of one interface: its name and EProductItemType, receive and transmit speeds as
 * longs, and processed, dropped and error packet counts for each direction as ints.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class BandwidthStatus : BaseStatus
    {
        public string? InterfaceName { get; set; }
        public EProductItemType InterfaceType { get; set; }
        public long RXSpeed_Bs { get; set; }
        public long TXSpeed_Bs { get; set; }
        public int RXProcessedPackets { get; set; }
        public int TXProcessedPackets { get; set; }
        public int RXDroppedPackets { get; set; }
        public int TXDroppedPackets { get; set; }
        public int RXErrorPackets { get; set; }
        public int TXErrorPackets { get; set; }
    }
}
