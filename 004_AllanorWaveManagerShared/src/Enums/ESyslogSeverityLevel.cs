/*
 * Lists syslog severities from Debug at 7 down to Emergency at 0, so a lower number means a more
 * severe message. Keeping Warning and worse means keeping values up to 4. Emergency is the default
 * of an unset value.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESyslogSeverityLevel
{
    [Description("Niv.7 - Debug")]
    Debug = 7,

    [Description("Niv.6 - Info")]
    Info = 6,

    [Description("Niv.5 - Notice")]
    Notice = 5,

    [Description("Niv.4 - Warning")]
    Warning = 4,

    [Description("Niv.3 - Error")]
    Error = 3,

    [Description("Niv.2 - Critical")]
    Critical = 2,

    [Description("Niv.1 - Alert")]
    Alert = 1,

    [Description("Niv.0 - Emergency")]
    Emergency = 0,
}
