using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    /// <summary>
    /// Used to query a bandwidth test in order to measure performance
    /// </summary>
    public class RunBandwidthTestRequestDTO 
    {
        public string ClientProductId { get; set; }
        public string ServerProductId { get; set; }
        public string ServerIPAddress { get; set; }
        public EBandwidthTestProtocol Protocol { get; set; }
        /// <summary>
        /// Units follow the suffixes: the rate in MB/s, the duration and display interval in
        /// seconds. All default to 0 when not sent.
        /// </summary>
        public int Rate_MBS { get; set; }
        public int Duration_S { get; set; }
        public int Display_S { get; set; }
    }
}
