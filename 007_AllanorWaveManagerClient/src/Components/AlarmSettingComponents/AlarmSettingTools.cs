/*
 * Extension methods on EAlarmType that give each alarm type its bounds and default values for the
 * trigger delay and the typed threshold. A form can read a type's minimum, maximum and default
 * from here. Types that take no threshold get the extremes Int32.MinValue and Int32.MaxValue as
 * bounds, which put no limit on the value, and a null default. Only the signal alarm types get a
 * default trigger delay; every other type gets null.
 */
using Allanor.WaveManager.Shared.Enums;
using System;



namespace Allanor.WaveManager.Client.Components.AlarmSettingComponents
{
    public static class AlarmSettingTools
    {
        /// <summary>
        /// The trigger-delay range 0 to 60 applies to every alarm type; the default of 1 is used
        /// only for the signal types.
        /// </summary>
        public const Int32 MIN_TRIGGER_DELAY_M = 0;
        public const Int32 MAX_TRIGGER_DELAY_M = 60;
        public const Int32 DEFAULT_TRIGGER_DELAY_M = 1;
        /// <summary>
        /// The signal threshold runs from -100 to 0, and its default sits at the upper bound.
        /// </summary>
        public const Int32 MIN_SIGNAL_THRESHOLD_VALUE_DBM = -100;
        public const Int32 MAX_SIGNAL_THRESHOLD_VALUE_DBM = 0;
        public const Int32 DEFAULT_SIGNAL_THRESHOLD_VALUE_DBM = 0;
        public const Int32 MIN_AVAILABLE_STORAGE_THRESHOLD_VALUE_PR = 0;
        public const Int32 MAX_AVAILABLE_STORAGE_THRESHOLD_VALUE_PR = 100;
        public const Int32 DEFAULT_AVAILABLE_STORAGE_THRESHOLD_VALUE_PR = 20;
        /// <summary>
        /// The two license constants have a minimum and a default but no maximum, so their upper
        /// bound falls back to Int32.MaxValue.
        /// </summary>
        public const Int32 MIN_LICENSE_DURATION_VALUE_D = 1;
        public const Int32 DEFAULT_LICENSE_DURATION_VALUE_D = 7;
        public const Int32 MIN_PRODUCT_LICENSE_EXPIRATION_VALUE_D = 1;
        public const Int32 DEFAULT_PRODUCT_LICENSE_EXPIRATION_VALUE_D = 7;
        /// <summary>
        /// alarmType is not read here or in GetMaxTriggerDelay_M, so every type gets the same
        /// limit.
        /// </summary>
        public static Int32 GetMinTriggerDelay_M(this EAlarmType alarmType)
        {
            return MIN_TRIGGER_DELAY_M;
        }
        public static Int32 GetMaxTriggerDelay_M(this EAlarmType alarmType)
        {
            return MAX_TRIGGER_DELAY_M;
        }
        /// <summary>
        /// Returns 1 for SignalDisconnected and the two signal-threshold types; all other types
        /// return null.
        /// </summary>
        public static Int32? GetDefaultTriggerDelay_M(this EAlarmType alarmType)
        {
            switch (alarmType)
            {
                case EAlarmType.SignalDisconnected:
                case EAlarmType.CriticalSignalThresHold:
                case EAlarmType.MajorSignalThresHold:
                    return DEFAULT_TRIGGER_DELAY_M;
                case EAlarmType.None:
                case EAlarmType.LicenseExpired:
                case EAlarmType.LicenseIsAboutToExpire:
                case EAlarmType.LowAvailableStorage:
                case EAlarmType.ProductLicenseIsAboutToExpire:
                default:
                    return null;
            }
        }
        /// <summary>
        /// Types without their own minimum return Int32.MinValue, so any int passes the lower
        /// bound; for example LowAvailableStorage gives 0 and CriticalSignalThresHold gives -100.
        /// </summary>
        public static Int32 GetMinTypedThresholdValue(this EAlarmType alarmType)
        {
            switch (alarmType)
            {
                case EAlarmType.CriticalSignalThresHold:
                case EAlarmType.MajorSignalThresHold:
                    return MIN_SIGNAL_THRESHOLD_VALUE_DBM;
                case EAlarmType.ProductLicenseIsAboutToExpire:
                    return MIN_PRODUCT_LICENSE_EXPIRATION_VALUE_D;
                case EAlarmType.LicenseIsAboutToExpire:
                    return MIN_LICENSE_DURATION_VALUE_D;
                case EAlarmType.LowAvailableStorage:
                    return MIN_AVAILABLE_STORAGE_THRESHOLD_VALUE_PR;
                case EAlarmType.SignalDisconnected:
                case EAlarmType.None:
                case EAlarmType.LicenseExpired:
                default:
                    return Int32.MinValue;
            }
        }
        /// <summary>
        /// Only the signal-threshold types (0) and LowAvailableStorage (100) have a real maximum;
        /// the two about-to-expire license types are bounded only from below, at 1.
        /// </summary>
        public static Int32 GetMaxTypedThresholdValue(this EAlarmType alarmType)
        {
            switch (alarmType)
            {
                case EAlarmType.CriticalSignalThresHold:
                case EAlarmType.MajorSignalThresHold:
                    return MAX_SIGNAL_THRESHOLD_VALUE_DBM;
                case EAlarmType.LowAvailableStorage:
                    return MAX_AVAILABLE_STORAGE_THRESHOLD_VALUE_PR;
                case EAlarmType.SignalDisconnected:
                case EAlarmType.None:
                case EAlarmType.LicenseExpired:
                case EAlarmType.LicenseIsAboutToExpire:
                case EAlarmType.ProductLicenseIsAboutToExpire:
                default:
                    return Int32.MaxValue;
            }
        }
        /// <summary>
        /// Each default lies inside that type's bounds; for example LowAvailableStorage gives 20
        /// within 0 to 100, and LicenseIsAboutToExpire gives 7 within 1 to Int32.MaxValue.
        /// </summary>
        public static Int32? GetDefaultTypedThresholdValue(this EAlarmType alarmType)
        {
            switch (alarmType)
            {
                case EAlarmType.CriticalSignalThresHold:
                case EAlarmType.MajorSignalThresHold:
                    return DEFAULT_SIGNAL_THRESHOLD_VALUE_DBM;
                case EAlarmType.ProductLicenseIsAboutToExpire:
                    return DEFAULT_PRODUCT_LICENSE_EXPIRATION_VALUE_D;
                case EAlarmType.LicenseIsAboutToExpire:
                    return DEFAULT_LICENSE_DURATION_VALUE_D;
                case EAlarmType.LowAvailableStorage:
                    return DEFAULT_AVAILABLE_STORAGE_THRESHOLD_VALUE_PR;
                // These types have no threshold value: their default is null and their bounds span
                // the full Int32 range.
                case EAlarmType.SignalDisconnected:
                case EAlarmType.None:
                case EAlarmType.LicenseExpired:
                default:
                    return null;
            }
        }
    }
}
