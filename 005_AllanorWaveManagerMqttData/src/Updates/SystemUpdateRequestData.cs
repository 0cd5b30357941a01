/*
 * System update payload: hostname, description, NTP server names and an optional port, each
 * nullable.
 */
namespace Allanor.WaveManager.MqttData.Updates
{
    public class SystemUpdateRequestData
    {
        #region Properties

        public string? Hostname { get; set; }
        public string? Description { get; set; }
        public List<string>? NTPServerNames { get; set; }
        public int? NTPServerPort { get; set; }
        #endregion
    }
}
