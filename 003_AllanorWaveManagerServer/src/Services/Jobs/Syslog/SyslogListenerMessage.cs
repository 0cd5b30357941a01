/*
 * One received syslog datagram: the sender's IP address and its decoded text.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Syslog
{
    public class SyslogListenerMessage
    {
        public string? ProductIPAddress { get; set; }

        public string? ReceivedData { get; set; }
    }
}
