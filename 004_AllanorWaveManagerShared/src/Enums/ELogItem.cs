/*
 * Lists the events that can appear in a log, each with a label. Items come in blocks of a hundred,
 * and each block's hundreds digit equals the ELogType value on the same theme. For example,
 * ConfigurationUpdated 101 sits in block 1 (Configuration), LicenseExpired 504 in block 5
 * (License) and StorageSpaceUpdated 701 in block 7 (Storage). A new item keeps this pattern only
 * if it takes a free number inside its own block.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ELogItem
{
    [Description("Configuration updated")]
    ConfigurationUpdated = 101,

    [Description("IP conflict")]
    IPConflict = 102,

    [Description("End of IP conflict")]
    IPConflictEnd = 103,

    [Description("Configuration validated")]
    ConfigurationValidated = 104,

    [Description("Telemetry setting")]
    TelemetrySetting = 105,

    [Description("Connected")]
    Connected = 201,

    [Description("Not connected")]
    NotConnected = 202,

    [Description("Reboot detected")]
    RebootDetected = 203,

    [Description("Update done")]
    UpdateDone = 301,

    [Description("Notification")]
    Notification = 401,

    [Description("License enabled")]
    LicenseEnabled = 501,

    [Description("License disabled")]
    LicenseDisabled = 502,

    [Description("License renewed")]
    LicenseRenewed = 503,

    [Description("License expired")]
    LicenseExpired = 504,

    [Description("Roaming data collection activated")]
    RoamingCollectionActivated = 601,

    [Description("Roaming data collection deactivated")]
    RoamingCollectionDeactivated = 602,

    [Description("Syslog collection activated")]
    SyslogCollectionActivated = 603,

    [Description("Syslog collection deactivated")]
    SyslogCollectionDeactivated = 604,

    [Description("Storage space updated")]
    StorageSpaceUpdated = 701,
}
