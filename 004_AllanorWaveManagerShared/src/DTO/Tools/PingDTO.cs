/*
 * Records one ping result for a product: the replying address, the round-trip time, and the status
 * as both a name and a numeric code.
 */
using System.Net.NetworkInformation;

namespace Allanor.WaveManager.Shared.DTO.Tools
{
    public class PingDTO
    {
        public string ProductId { get; set; }
        public string ProductIPAddress { get; set; }
        public long RoundtripTime { get; set; }
        public string Status { get; set; }
        public int StatusCode { get; set; }


        public PingDTO() { }
        /// <summary>
        /// Fills the fields from a PingReply, whose Address must be non-null. StatusCode is the
        /// IPStatus value cast to int.
        /// </summary>
        public PingDTO(string productId, PingReply reply)
        {
            ProductId = productId;
            ProductIPAddress = reply.Address.ToString();
            StatusCode = (int)reply.Status;
            Status = reply.Status.ToString();
            RoundtripTime = reply.RoundtripTime;
        }
    }
}
