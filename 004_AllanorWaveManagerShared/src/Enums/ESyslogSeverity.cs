/*
 * Gives syslog severities their standard numbers, where a lower value is more severe: Emergency 0
 * up to Debug 7.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums
{
  public enum ESyslogSeverity
  {
    /// <summary>
    /// Declared in reverse of numeric order.
    /// </summary>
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
}
