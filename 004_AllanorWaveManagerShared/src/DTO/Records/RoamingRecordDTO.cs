namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Roaming snapshot for one wireless interface. TopAccessPoints has no initializer and is null
    /// unless assigned. The two counts are reported separately from that list.
    /// </summary>
    public class RoamingRecordDTO
    {
        #region Properties

        /// <summary>
        /// Record unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Record date and time of production on WAVE device
        /// </summary>
        public DateTime ProductionDateTime_Utc { get; set; }
        /// <summary>
        /// Record date and time of reception on WAVE Manager server
        /// </summary>
        public DateTime ReceptionDateTime_Utc { get; set; }
        /// <summary>
        /// Top access points read and transmitted by the WAVE device
        /// </summary>
        public List<RoamingAccessPointDTO> TopAccessPoints { get; set; }
        /// <summary>
        /// Whole compatible access points (by set in wireless configuration) number around the device detected by the wireless roaming option
        /// </summary>
        public int CompatibleAccessPointsNumber { get; set; }
        /// <summary>
        /// Whole incompatible access points (not in wireless configuration) around the device number detected by the wireless roaming option
        /// </summary>
        public int IncompatibleAccessPointsNumber { get; set; }
        /// <summary>
        /// Product (WAVE) unique identifier
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Wireless interface unique identifier
        /// </summary>
        public int WirelessInterfaceId { get; set; }

        #endregion
    }
}
