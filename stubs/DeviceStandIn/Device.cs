// Device stand-in: one access point, its settings and its link to the MQTT broker once associated.
using System.Text.Json;

namespace DeviceStandIn
{
    public class Device
    {
        private MqttLink _link;
        /// <summary>The settings the device started with (devices.json), for a reset to factory settings.</summary>
        private readonly string _factorySettings;

        public Device(DeviceSettings settings)
        {
            Settings = settings;
            _factorySettings = JsonSerializer.Serialize(settings);
        }

        public DeviceSettings Settings { get; }

        /// <summary>Back to the settings the device started with; it keeps its association and its firmware version.</summary>
        public void ResetToFactory()
        {
            var factory = JsonSerializer.Deserialize<DeviceSettings>(_factorySettings);
            foreach (var property in typeof(DeviceSettings).GetProperties().Where(p => p.CanWrite && p.Name is not (nameof(DeviceSettings.ClientId) or nameof(DeviceSettings.BrokerHost)
                or nameof(DeviceSettings.BrokerPort) or nameof(DeviceSettings.FirmwareVersion))))
                property.SetValue(Settings, property.GetValue(factory));
        }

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
