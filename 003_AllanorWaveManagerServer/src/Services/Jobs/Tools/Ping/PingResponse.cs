/*
 * Result of pinging one product, carrying the IPStatus as both a name and a numeric code.
 */
using System.Net.NetworkInformation;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Ping
{
    public class PingResponse
    {
        public string ProductId { get; set; }

        public string ProductIPAddress { get; set; }

        public long RoundtripTime { get; set;  }

        public string Status { get; set; }

        public int StatusCode { get; set; }

        /// <summary>
        /// Used when no PingReply is available; ProductIPAddress stays null and RoundtripTime stays
        /// 0.
        /// </summary>
        public PingResponse(string productId, string status, int statusCode)
        {
            ProductId = productId;
            Status = status;
            StatusCode = statusCode;
        }

        public PingResponse(string productId, PingReply reply)
        {
            ProductId = productId;
            ProductIPAddress = reply.Address.ToString();
            // Stores the IPStatus both as a number and as its name, so Success gives StatusCode 0
            // and Status "Success".
            StatusCode = (int)reply.Status;
            Status = reply.Status.ToString();
            RoundtripTime = reply.RoundtripTime;
        }
    }
}
