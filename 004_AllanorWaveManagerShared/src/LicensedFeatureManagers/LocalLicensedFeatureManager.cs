/*
 * Returns, for each licensed feature, the minimum license level this manager assigns, overriding
 * the base manager's GetMinimumFeatureLicenseLevel. Only HANDLE_PRODUCT_STATE maps to Inactive.
 * Every other named case and the default branch return Advanced, so here every feature except
 * product state resolves to the same level. Cases are grouped by area, each group with its own
 * return, so one area's level can change by editing a single line.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.LicensedFeatureManagers
{
    public class LocalLicensedFeatureManager : BaseLicensedFeatureManager
    {
        public override ELicenseLevel GetMinimumFeatureLicenseLevel(ELicensedFeature feature)
        {
            switch(feature)
            {
                // The only feature mapped to a level other than Advanced.
                case ELicensedFeature.HANDLE_PRODUCT_STATE:
                    return ELicenseLevel.Inactive;
                // Configuration state and data share a level with every group below; only the
                // product state case above differs.
                case ELicensedFeature.HANDLE_PRODUCT_CONFIGURATION_STATE:
                case ELicensedFeature.HANDLE_PRODUCT_CONFIGURATION_DATA:
                    return ELicenseLevel.Advanced;
                case ELicensedFeature.HANDLE_PRODUCT_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_WIRELESS_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_GNSS_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_CELLULAR_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_ROAMING_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_ASSOCIATION_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_MESHLINK_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_BANDWIDTH_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_SYSTEM_STATUSES:
                case ELicensedFeature.HANDLE_PRODUCT_NETWORK_STATUSES:
                    return ELicenseLevel.Advanced;
                // Record features mirror the status features above but sit in a separate block, so
                // records can get a level apart from statuses.
                case ELicensedFeature.HANDLE_PRODUCT_RECORDS:
                case ELicensedFeature.HANDLE_PRODUCT_WIRELESS_RECORDS:
                case ELicensedFeature.HANDLE_PRODUCT_GNSS_RECORDS:
                case ELicensedFeature.HANDLE_PRODUCT_CELLULAR_RECORDS:
                case ELicensedFeature.HANDLE_PRODUCT_ROAMING_RECORDS:
                case ELicensedFeature.HANDLE_PRODUCT_BANDWIDTH_RECORDS:
                    return ELicenseLevel.Advanced;
                // Log kinds resolve together; giving one its own level means moving its case to a
                // separate return.
                case ELicensedFeature.HANDLE_PRODUCT_LOGS:
                case ELicensedFeature.HANDLE_PRODUCT_WMLOGS:
                case ELicensedFeature.HANDLE_PRODUCT_SYSLOGS:
                    return ELicenseLevel.Advanced;
                case ELicensedFeature.HANDLE_PRODUCT_STORAGE:
                    return ELicenseLevel.Advanced;
                case ELicensedFeature.HANDLE_PRODUCT_BIG_DATA_ARCHIVES:
                    return ELicenseLevel.Advanced;
                // Every update kind, from firmware to reset to factory, shares one level;
                // splitting one out needs its own case block with its own return.
                case ELicensedFeature.HANDLE_PRODUCT_UPDATES:
                case ELicensedFeature.HANDLE_FIRMWARE_UPDATE:
                case ELicensedFeature.HANDLE_WIRELESS_ELEMENT_UPDATE:
                case ELicensedFeature.HANDLE_WIRELESS_INTERFACE_UPDATE:
                case ELicensedFeature.HANDLE_NETWORK_INTERFACE_UPDATE:
                case ELicensedFeature.HANDLE_WEB_SERVER_UPDATE:
                case ELicensedFeature.HANDLE_REFERENCE_CONFIGURATION_UPDATE:
                case ELicensedFeature.HANDLE_STATUS_SETTING_UPDATE:
                case ELicensedFeature.HANDLE_SYSTEM_UPDATE:
                case ELicensedFeature.HANDLE_HIGH_VOLUME_DATA_COLLECTION_SETTINGS_UPDATE:
                case ELicensedFeature.HANDLE_RESET_TO_FACTORY_UPDATE:
                    return ELicenseLevel.Advanced;
                // Device actions, from configuration download and scans to network tests and
                // reboot, share one return.
                case ELicensedFeature.HANDLE_DOWNLOAD_CONFIGURATION_FILE_ACTION:
                case ELicensedFeature.HANDLE_GET_CURRENT_WIFI_SCAN_DATA_ACTION:
                case ELicensedFeature.HANDLE_UPDATE_LED_TRACKING_STATUS_ACTION:
                case ELicensedFeature.HANDLE_RUN_PING_TEST_DATA_ACTION:
                case ELicensedFeature.HANDLE_RUN_TRACEROUTE_TEST_DATA_ACTION:
                case ELicensedFeature.HANDLE_RUN_BANDWIDTH_TEST_DATA_ACTION:
                case ELicensedFeature.HANDLE_RUN_DNS_TEST_DATA_ACTION:
                case ELicensedFeature.HANDLE_REBOOT_PRODUCT_ACTION:
                    return ELicenseLevel.Advanced;
                case ELicensedFeature.HANDLE_PRODUCT_NOTIFICATIONS:
                    return ELicenseLevel.Advanced;
                case ELicensedFeature.HANDLE_PRODUCT_GROUPS:
                    return ELicenseLevel.Advanced;
                // The general alarm setting and each alarm kind resolve together, so changing this
                // return changes all six.
                case ELicensedFeature.HANDLE_PRODUCT_ALARM_SETTINGS:
                case ELicensedFeature.HANDLE_PRODUCT_REACHABILITY_ALARM_SETTING:
                case ELicensedFeature.HANDLE_PRODUCT_CONFIGURATION_CHANGE_ALARM_SETTING:
                case ELicensedFeature.HANDLE_PRODUCT_RSSI_THRESHOLD_ALARM_SETTING:
                case ELicensedFeature.HANDLE_PRODUCT_STORAGE_THRESHOLD_ALARM_SETTING:
                case ELicensedFeature.HANDLE_PRODUCT_REBOOT_ALARM_SETTING:
                    return ELicenseLevel.Advanced;

                // Any feature without a case here, including one added to ELicensedFeature later,
                // falls to this branch and gets Advanced. A case above matters only when a
                // feature's level must differ from this.
                default:
                    return ELicenseLevel.Advanced;
            }
        }
    }
}
