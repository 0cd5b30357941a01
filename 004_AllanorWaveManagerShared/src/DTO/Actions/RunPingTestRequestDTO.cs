namespace Allanor.WaveManager.Shared.DTO.Actions
{
    /// <summary>
    /// Used to query a ping test in order to measure RTT 
    /// </summary>
    public class RunPingTestRequestDTO
    {
        public string SourceProductId { get; set; }
        /// <summary>
        /// The target is given by IP address, not product id, so it need not be a managed product.
        /// </summary>
        public string TargetIPAddress { get; set; }
    }
}
