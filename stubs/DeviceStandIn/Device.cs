// Device stand-in: one access point, its settings and its link to the MQTT broker once associated.
namespace DeviceStandIn
{
    public class Device
    {
        private MqttLink _link;

        public Device(DeviceSettings settings)
        {
            Settings = settings;
        }

        public DeviceSettings Settings { get; }

        public Task StopAsync() => _link?.StopAsync() ?? Task.CompletedTask;

        /// <summary>Connects (again) to the broker of the WaveManager client the device has been associated with.</summary>
        public void Associate(string clientId, string brokerHost, int brokerPort)
        {
            Settings.ClientId = clientId;
            Settings.BrokerHost = brokerHost;
            Settings.BrokerPort = brokerPort;
            var previous = _link;
            _link = new MqttLink(this);
            _ = Task.Run(async () =>
            {
                if (previous != null)
                    await previous.StopAsync();
                await _link.RunAsync();
            });
        }
    }
}
