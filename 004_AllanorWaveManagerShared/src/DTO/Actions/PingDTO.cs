/*
 * Flattens a ping reply for one product into plain serializable fields.
 */
using System.Net.NetworkInformation;

namespace Allanor.WaveManager.Shared.DTO.Actions;

public class PingDTO
{
    public string ProductId { get; set; }
    public string ProductIPAddress { get; set; }
    public long RoundtripTime { get; set; }
    public string Status { get; set; }
    public int StatusCode { get; set; }

    /// <summary>
    /// Lets the DTO be built empty, without a PingReply.
    /// </summary>
    public PingDTO()
    {
    }

    public PingDTO(string productId, PingReply reply)
    {
        ProductId = productId;
        ProductIPAddress = reply.Address.ToString();
        // Keeps the status twice, as the numeric IPStatus value and as its name, so Success gives
        // 0 and "Success".
        StatusCode = (int)reply.Status;
        Status = reply.Status.ToString();
        // PingReply reports this round trip in milliseconds.
        RoundtripTime = reply.RoundtripTime;
    }
}
