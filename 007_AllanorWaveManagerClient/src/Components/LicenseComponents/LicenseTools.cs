/*
 * Maps license state (level, automatic renewal flag, UTC expiration timestamp) to display values:
 * CSS icon class names, color codes and short text. Every member is a static constant or a
 * stateless static method, so nothing is shared between calls and no call order is needed.
 */
using System;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.LicenseComponents
{
    public static class LicenseTools
    {
        public const string USED_TOKEN_COLOR                = "#FF0000";
        public const string RESERVED_TOKEN_COLOR            = "#FF8000";
        public const string AVAILABLE_TOKEN_COLOR           = "#008000";

        /// <summary>
        /// Level colors returned by GetLicenseLevelColor, paired one-to-one with the level icons
        /// below.
        /// </summary>
        public const string ADVANCED_LICENSE_LEVEL_COLOR    = "#008000";
        public const string BASIC_LICENSE_LEVEL_COLOR       = "#0000FF";
        public const string INACTIVE_LICENSE_LEVEL_COLOR    = "#FF0000";

        public const string ADVANCED_LICENSE_LEVEL_ICON     = "fa fa-lg fa-star";
        public const string BASIC_LICENSE_LEVEL_ICON        = "fa fa-lg fa-star-half-alt";
        public const string INACTIVE_LICENSE_LEVEL_ICON     = "fa fa-lg fa-ban";

        public const string ENABLED_AUTOMATIC_RENEWAL_ICON  = "fa fa-lg fa-toggle-on";
        public const string DISABLED_AUTOMATIC_RENEWAL_ICON = "fa fa-lg fa-toggle-off";

        public const string VALID_LICENSE_ICON              = "fa fa-lg fa-calendar-check";
        public const string EXPIRED_LICENSE_ICON            = "fa fa-lg fa-calendar-times";

        public static string GetLicenseLevelIcon(ELicenseLevel licenseLevel)
        {
            switch (licenseLevel)
            {
                case ELicenseLevel.Advanced:
                    return ADVANCED_LICENSE_LEVEL_ICON;
                case ELicenseLevel.Basic:
                    return BASIC_LICENSE_LEVEL_ICON;
                // Inactive shares the default branch, so any other value, including an integer
                // cast to ELicenseLevel that names no member, gets the inactive icon and the
                // method never returns null.
                case ELicenseLevel.Inactive:
                default:
                     return INACTIVE_LICENSE_LEVEL_ICON;
            }
        }

        public static string GetLicenseLevelColor(ELicenseLevel licenseLevel)
        {
            switch (licenseLevel)
            {
                case ELicenseLevel.Advanced:
                    return ADVANCED_LICENSE_LEVEL_COLOR;
                case ELicenseLevel.Basic:
                    return BASIC_LICENSE_LEVEL_COLOR;
                // Same fallback as GetLicenseLevelIcon: anything not Advanced or Basic gets the
                // inactive color.
                case ELicenseLevel.Inactive:
                default:
                     return INACTIVE_LICENSE_LEVEL_COLOR;
            }
        }

        public static string GetAutomaticLicenseRenwalStateDescription(bool isAutomaticRenwalEnabled)
        {
            return isAutomaticRenwalEnabled ? "Enabled" : "Disabled";
        }

        public static string GetAutomaticLicenseRenwalStateIcon(bool isAutomaticRenwalEnabled)
        {
            return isAutomaticRenwalEnabled ? ENABLED_AUTOMATIC_RENEWAL_ICON : DISABLED_AUTOMATIC_RENEWAL_ICON;
        }

        public static string GetLicenseExpirationDateTimeDescription(DateTime expirationDatetime_Utc)
        {
            // DateTime.UnixEpoch is the sentinel for "no expiration set" and must match exactly;
            // other values are converted with ToLocalTime, which treats an Unspecified Kind as
            // UTC, and are formatted as a 24-hour timestamp.
            return expirationDatetime_Utc == DateTime.UnixEpoch ? "Not defined" : expirationDatetime_Utc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

        public static string GetLicenseExpirationDateTimeIcon(DateTime expirationDatetime_Utc)
        {
            // Compares raw ticks regardless of Kind, so the argument must already be UTC; the
            // epoch sentinel is earlier than now and therefore shows the expired icon.
            return expirationDatetime_Utc < DateTime.UtcNow ? EXPIRED_LICENSE_ICON : VALID_LICENSE_ICON;
        }
    }
}
