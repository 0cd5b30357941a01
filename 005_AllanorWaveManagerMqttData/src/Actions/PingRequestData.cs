namespace Allanor.WaveManager.MqttData.Actions
{
    /// <summary>
    /// Target host name or address.
    /// </summary>
    public class PingRequestData : IActionRequestData
    {
        public string? Host { get; set; }
    }
}
