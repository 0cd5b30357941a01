/*
 * Lists the action kinds a request can name. Each member carries a display Description and an
 * ActionData policy.
 */
using Allanor.WaveManager.MqttData.Attributes;
using System.ComponentModel;

namespace Allanor.WaveManager.MqttData.Enums
{
    /// <summary>
    /// Six members are tagged Required: WiFiScan, Ping, Traceroute, BandwidthTest, DnsTest and
    /// ConfigurationTemplateDownload. Each of these has a same-named RequestData class. The other
    /// twelve members are Optional, and no member uses Ignore. Numbering starts at 1, so
    /// default(EActionType), which is 0, is not a named member. That makes an unset
    /// ActionRequest.Type detectable.
    /// </summary>
    public enum EActionType
    {
        /// <summary>
        /// Every value is set explicitly, so reordering members keeps their numbers. Renumbering a
        /// member changes every number that is compared or stored for it.
        /// </summary>
        [Description("Configuration File Download")]    [ActionData(EActionDataPolicy.Optional)]   ConfigurationFileDownloadAction  = 1,
        [Description("Led Tracking")]                   [ActionData(EActionDataPolicy.Optional)]   LedTrackingAction  = 2,
        [Description("WiFi Scan")]                      [ActionData(EActionDataPolicy.Required)]   WiFiScanAction = 3,
        [Description("Ping")]                           [ActionData(EActionDataPolicy.Required)]   PingAction = 4,
        [Description("Traceroute")]                     [ActionData(EActionDataPolicy.Required)]   TracerouteAction = 5,
        [Description("Bandwidth Test")]                 [ActionData(EActionDataPolicy.Required)]   BandwidthTestAction = 6,
        [Description("Dns Test")]                       [ActionData(EActionDataPolicy.Required)]   DnsTestAction = 7,
        [Description("Reboot")]                         [ActionData(EActionDataPolicy.Optional)]   Reboot = 8,
        [Description("Cloud Service Restart")]          [ActionData(EActionDataPolicy.Optional)]   CloudServiceRestartAction = 9,
        [Description("Configuration Template Download")][ActionData(EActionDataPolicy.Required)]   ConfigurationTemplateDownloadAction = 10,
        [Description("Lcd 1")]                          [ActionData(EActionDataPolicy.Optional)]   Lcd1 = 11,
        [Description("Lcd 2")]                          [ActionData(EActionDataPolicy.Optional)]   Lcd2 = 12,
        [Description("Logistem A")]                     [ActionData(EActionDataPolicy.Optional)]   LogistemA = 13,
        [Description("Logistem V")]                     [ActionData(EActionDataPolicy.Optional)]   LogistemV = 14,
        [Description("Relay Gate")]                     [ActionData(EActionDataPolicy.Optional)]   RelayGate = 15,
        [Description("Relay Way")]                      [ActionData(EActionDataPolicy.Optional)]   RelayWay = 16,
        [Description("Relay Speed")]                    [ActionData(EActionDataPolicy.Optional)]   RelaySpeed = 17,
        [Description("Relay Presence")]                 [ActionData(EActionDataPolicy.Optional)]   RelayPresence = 18,
    }

    /// <summary>
    /// The members have implicit values: Required is 0, Optional is 1 and Ignore is 2. Inserting a
    /// member shifts the ones after it.
    /// </summary>
    public enum EActionDataPolicy
    {
        Required,
        Optional,
        Ignore
    }
}
