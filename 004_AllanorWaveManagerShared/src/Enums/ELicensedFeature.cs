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
    AccessPoint = 51,
    AdvancedMonitoring = 52,
    ClearProductStoredData = 53,
    Client = 54,
    FilterProductDetails = 55,
    FirmwareIdentification = 56,
    G162BatteryDeviceMonitoring = 57,
    ManageProductPosition = 58,
    PhysicalInterfaces = 59,
    ProcessRoamingTest = 60,
    ProductDetailsActionEnabled = 61,
    ProductExportActionEnabled = 62,
    SYSTEM_ADVANCED_DETAILS = 63,
    UseClientsAPs = 64,
    ValidateProductConfiguration = 65,
    WiFi5 = 66,
    Wifi_Terminal = 67,
}
