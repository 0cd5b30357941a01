/*
 * Selects the MQTT protocol version, with 3.1 stored as 1 and 5 stored as 2.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EMqttVersion
{
    [Description("Version 3.1")]
    Version3_1 = 1,

    [Description("Version 5")]
    Version5 = 2,
}
