/*
 * Lists syslog facilities as numbers 0 to 23 with no gaps, the full range of syslog facility
 * codes, each paired with a readable label. Labels and names differ in places: Log_Audit and
 * Log_Alert are labelled Audit and Alert, and the Local_Use members at 17 to 23 read Local Use1 to
 * Local Use7. Kernel at 0 is the default of an unset value.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESyslogFacility
{
    [Description("Kernel")]
    Kernel = 0,

    [Description("User")]
    User = 1,

    [Description("Email")]
    Email = 2,

    [Description("System")]
    System = 3,

    [Description("Security")]
    Security = 4,

    [Description("Internal")]
    Internal = 5,

    [Description("Printer")]
    Printer = 6,

    [Description("Network")]
    Network = 7,

    [Description("UUCP")]
    UUCP = 8,

    [Description("Clock")]
    Clock = 9,

    [Description("Authorization")]
    Authorization = 10,

    [Description("FTP")]
    FTP = 11,

    [Description("NTP")]
    NTP = 12,

    [Description("Audit")]
    Log_Audit = 13,

    [Description("Alert")]
    Log_Alert = 14,

    [Description("Clock Daemon")]
    Clock_Daemon = 15,

    [Description("Configuration")]
    Configuration = 16,

    [Description("Local Use1")]
    Local_Use1 = 17,

    [Description("Local Use2")]
    Local_Use2 = 18,

    [Description("Local Use3")]
    Local_Use3 = 19,

    [Description("Local Use4")]
    Local_Use4 = 20,

    [Description("Local Use5")]
    Local_Use5 = 21,

    [Description("Local Use6")]
    Local_Use6 = 22,

    [Description("Local Use7")]
    Local_Use7 = 23,
}
