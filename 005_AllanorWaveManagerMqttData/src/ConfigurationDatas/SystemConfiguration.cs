/*
 * Holds system identity, firmware details and NTP settings. NTPServerNames is null unless set, and
 * NTPServerPort defaults to 0.
 */
namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class SystemConfiguration
    {
        public string?          Hostname                { get; set; }
        public string?          Version                 { get; set; }
        public string?          Description             { get; set; }
        public string?          FirmwareId              { get; set; }
        public string?          FirmwareVersion         { get; set; }
        public string?          FirmwareExtension       { get; set; }

        public List<string>?    NTPServerNames          { get; set; } = null;
        public int              NTPServerPort           { get; set; }
    }
}
