using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// One bandwidth sample. Reception time is server-side and production time is device-side, so
    /// the two can differ. Speeds are long in bytes per second; packet rates are int per second.
    /// </summary>
    public class BandwidthRecordDTO
    {
        #region Properties

        /// <summary>
        /// Statistic unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Date and time of reception of the product statistic on the WAVE Manager server
        /// </summary>
        public DateTime ReceptionDateTime_Utc { get; set; }
        /// <summary>
        /// Date and time of production of the product statistic by the WAVE device
        /// </summary>
        public DateTime ProductionDateTime_Utc { get; set; }
        /// <summary>
        /// Interface receive bandwidth (bytes/second)
        /// </summary>
        public long RXSpeed_Bs { get; set; }
        /// <summary>
        /// Interface transmit bandwidth (bytes/second)
        /// </summary>
        public long TXSpeed_Bs { get; set; }
        /// <summary>
        /// Interface received packets processed per second
        /// </summary>
        public int RXProcessed_Ps { get; set; }
        /// <summary>
        /// Interface transmit packets processed per second
        /// </summary>
        public int TXProcessed_Ps { get; set; }
        /// <summary>
        /// Interface received packets dropped per second
        /// </summary>
        public int RXDropped_Ps { get; set; }
        /// <summary>
        /// Interface transmit packets dropped per second
        /// </summary>
        public int TXDropped_Ps { get; set; }
        /// <summary>
        /// Interface received packets errors per second
        /// </summary>
        public int RXError_Ps { get; set; }
        /// <summary>
        /// Interface transmit packets errors per second
        /// </summary>
        public int TXError_Ps { get; set; }
        /// <summary>
        /// Product (WAVE) unique identifier
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Wireless interface unique identifier if the bandwidth is a wireless interface bandwidth
        /// </summary>
        public int ProductItemId { get; set; }
        /// <summary>
        /// Product item type
        /// </summary>
        public EProductItemType ProductItemType { get; set; }

        #endregion
    }
}
