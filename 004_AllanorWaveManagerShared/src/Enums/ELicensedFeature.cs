using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Feature numbers run 0 to 50 without gaps and have no labels. The member names themselves are the
/// identifiers.
/// </summary>
public enum ELicensedFeature
{
    HANDLE_PRODUCT_STATE = 0,
    HANDLE_PRODUCT_CONFIGURATION_STATE = 1,
    HANDLE_PRODUCT_CONFIGURATION_DATA = 2,
    HANDLE_PRODUCT_STATUSES = 3,
    HANDLE_PRODUCT_WIRELESS_STATUSES = 4,
    HANDLE_PRODUCT_GNSS_STATUSES = 5,
    HANDLE_PRODUCT_CELLULAR_STATUSES = 6,
    HANDLE_PRODUCT_ROAMING_STATUSES = 7,
    HANDLE_PRODUCT_ASSOCIATION_STATUSES = 8,
    HANDLE_PRODUCT_MESHLINK_STATUSES = 9,
    HANDLE_PRODUCT_BANDWIDTH_STATUSES = 10,
    HANDLE_PRODUCT_SYSTEM_STATUSES = 11,
    HANDLE_PRODUCT_NETWORK_STATUSES = 12,
    HANDLE_PRODUCT_RECORDS = 13,
    HANDLE_PRODUCT_WIRELESS_RECORDS = 14,
    HANDLE_PRODUCT_GNSS_RECORDS = 15,
    HANDLE_PRODUCT_CELLULAR_RECORDS = 16,
    HANDLE_PRODUCT_ROAMING_RECORDS = 17,
    HANDLE_PRODUCT_BANDWIDTH_RECORDS = 18,
    HANDLE_PRODUCT_LOGS = 19,
    HANDLE_PRODUCT_WMLOGS = 20,
    HANDLE_PRODUCT_SYSLOGS = 21,
    HANDLE_PRODUCT_STORAGE = 22,
    HANDLE_PRODUCT_BIG_DATA_ARCHIVES = 23,
    HANDLE_PRODUCT_UPDATES = 24,
    HANDLE_FIRMWARE_UPDATE = 25,
    HANDLE_WIRELESS_ELEMENT_UPDATE = 26,
    HANDLE_WIRELESS_INTERFACE_UPDATE = 27,
    HANDLE_NETWORK_INTERFACE_UPDATE = 28,
    HANDLE_WEB_SERVER_UPDATE = 29,
    /// <summary>
    /// MinVersion marks the lowest version that has this feature. Members without it carry no
    /// stated minimum.
    /// </summary>
    [MinVersion("1.2")]
    HANDLE_REFERENCE_CONFIGURATION_UPDATE = 30,
    HANDLE_STATUS_SETTING_UPDATE = 31,
    HANDLE_SYSTEM_UPDATE = 32,
    /// <summary>
    /// Features from 1.1 and 1.2 are mixed through the list, so the numeric order does not follow
    /// version.
    /// </summary>
    [MinVersion("1.1")]
    HANDLE_HIGH_VOLUME_DATA_COLLECTION_SETTINGS_UPDATE = 33,
    [MinVersion("1.2")]
    HANDLE_RESET_TO_FACTORY_UPDATE = 34,
    HANDLE_DOWNLOAD_CONFIGURATION_FILE_ACTION = 35,
    HANDLE_GET_CURRENT_WIFI_SCAN_DATA_ACTION = 36,
    HANDLE_UPDATE_LED_TRACKING_STATUS_ACTION = 37,
    [MinVersion("1.1")]
    HANDLE_RUN_PING_TEST_DATA_ACTION = 38,
    [MinVersion("1.1")]
    HANDLE_RUN_TRACEROUTE_TEST_DATA_ACTION = 39,
    [MinVersion("1.1")]
    HANDLE_RUN_BANDWIDTH_TEST_DATA_ACTION = 40,
    [MinVersion("1.1")]
    HANDLE_RUN_DNS_TEST_DATA_ACTION = 41,
    [MinVersion("1.1")]
    HANDLE_REBOOT_PRODUCT_ACTION = 42,
    /// <summary>
    /// Notification and alarm features follow on after the actions, from 43.
    /// </summary>
    HANDLE_PRODUCT_NOTIFICATIONS = 43,
    HANDLE_PRODUCT_GROUPS = 44,
    HANDLE_PRODUCT_ALARM_SETTINGS = 45,
    HANDLE_PRODUCT_REACHABILITY_ALARM_SETTING = 46,
    HANDLE_PRODUCT_CONFIGURATION_CHANGE_ALARM_SETTING = 47,
    HANDLE_PRODUCT_RSSI_THRESHOLD_ALARM_SETTING = 48,
    HANDLE_PRODUCT_STORAGE_THRESHOLD_ALARM_SETTING = 49,
    HANDLE_PRODUCT_REBOOT_ALARM_SETTING = 50,
    ActionSequenceUpdate = 51,
    ActivationUpdate = 52,
    ApplicativeSettingsUpdate = 53,
    AssociationOS = 54,
    BandWidth = 55,
    BandwidthOS = 56,
    BigDataArchive = 57,
    BroModeDevice = 58,
    CELLULAR_TELEMETRY = 59,
    Cellular = 60,
    ConfigurationApply = 61,
    ConflictOnDefaultIPAddressDetection = 62,
    Detailed = 63,
    FleetMonitoring = 64,
    GNSS = 65,
    GNSS_TELEMETRY = 66,
    GateRelayUpdate = 67,
    Gnss = 68,
    HighVolumeDataCollection = 69,
    InventoryView = 70,
    Journals = 71,
    Lcd1 = 72,
    Lcd2 = 73,
    LogistemA = 74,
    LogistemV = 75,
    Logs = 76,
    MeshOS = 77,
    Network = 78,
    PedestrianActionSequenceUpdate = 79,
    PedestrianSettingsUpdate = 80,
    PresenceRelayUpdate = 81,
    Product = 82,
    PulseRelayUpdate = 83,
    Reachability = 84,
    RelayGate = 85,
    RelayPresence = 86,
    RelaySpeed = 87,
    RelayWay = 88,
    Roaming = 89,
    RoamingOS = 90,
    SpeedRelayUpdate = 91,
    StatusSettingsManagement = 92,
    Syslog = 93,
    SyslogsCollection = 94,
    System = 95,
    SystemLog = 96,
    UseBandwidth = 97,
    UseEvents = 98,
    UseProductAlarms = 99,
    UseRemoteConfiguration = 100,
    UseSyslog = 101,
    VocalEventsManagement = 102,
    WIFI_ROAMING_TELEMETRY = 103,
    WaveManagerLog = 104,
    WayRelayUpdate = 105,
    Wireless = 106,
    WirelessAndBandwidthMonitoring = 107,
    audit_trail = 108,
    failure_coverage = 109,
    production_line_monitoring = 110,
    wireless_quality = 111,
}
