namespace Allanor.WaveManager.Shared.DTO.CustomizableData
{
    /// <summary>
    /// Used to create or update fields of the System
    /// </summary>
    public class CustomizableSystemDataDTO
    {
        public string Hostname { get; set; }
        public string Description { get; set; }
        public List<string> NTPServerNames { get; set; }
        /// <summary>
        /// A plain int, so a missing port reads as 0. One port applies to every server in
        /// NTPServerNames.
        /// </summary>
        public int NTPServerPort { get; set; }
    }
}
