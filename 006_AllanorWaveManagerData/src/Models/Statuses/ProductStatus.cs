using Allanor.WaveManager.Shared.Enums;
using System;
using System.Text.Json.Serialization;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Data.Models.Statuses
{
    /// <summary>
    /// WM10 State Model which contain all informations present on Mqtt to use on client side.
    /// </summary>
    public class ProductStatus
    {
        /// <summary>
        /// Device IP address
        /// </summary>
        public string DefaultIPAddress { get; set; } = string.Empty;

        private DateTime? _lastDetectionDateTime_Utc;

        /// <summary>
        /// Product's last detection date.
        /// </summary>
        public DateTime? LastDetectionDateTime_Utc
        {
            // Unspecified-kind values are re-tagged as UTC on every read, so callers can compare
            // against UtcNow without conversion; the stored field keeps whatever kind was
            // assigned.
            get => _lastDetectionDateTime_Utc?.GetKindSpecifiedDateTime(DateTimeKind.Utc);
            set => _lastDetectionDateTime_Utc = value;
        }

        /// <summary>
        /// Is the Product supported ?
        /// </summary>
        public bool IsSupported { get; set; }

        /// <summary>
        /// Does the Product is reachable on the network ?
        /// </summary>
        public bool IsReachable { get; set; }

        /// <summary>
        /// When an IP conflict is detected, this flag is set to True.
        /// </summary>
        public bool HasIPConflict { get; set; }

        /// <summary>
        /// Configuration validated and took into account by the product
        /// </summary>
        public bool IsConfigurationValidated { get; set; }

        /// <summary>
        /// Status of the synchronization of the Wm10's clock
        /// </summary>
        public EHorlogeState HorlogeState { get; set; }

        /// <summary>
        /// How is the clock of the Wm10 synchronized
        /// </summary>
        public EHorlogeSynchronizationMethod HorlogeSynchronizationMethod { get; set; }

        /// <summary>
        /// Wm10 system Date/Time
        /// </summary>
        public DateTime SystemDateTime_Utc { get; set; }

        /// <summary>
        /// Wm10 uptime in seconds
        /// </summary>
        public long SystemUpTime_S { get; set; }

        /// <summary>
        /// Communuication state of the product, and restart if needed.
        /// </summary>
        [JsonIgnore]
        public EProductState State { get; set; }

        /// <summary>
        /// Configuration elements of the product to validate or define.
        /// </summary>
        [JsonIgnore]
        public EProductConfigurationState ConfigurationStates { get; set; }

        /// <summary>
        /// State of the product to warn the user.
        /// </summary>
        [JsonIgnore]
        public EProductWarningState WarningStates { get; set; }

        /// <summary>
        /// Properties related to the Global Satellite Navigation System
        /// </summary>
        public GnssStatus? GnssStatus { get; set; }

        public bool IsGnssStatusAutoDefined { get; set; }

        /// <summary>
        /// <inheritdoc cref="ProductStorageStatus.AvailableDataSize_B"/>
        /// </summary>
        [JsonIgnore]
        public bool HasAvailableStorageSpace => ProductStorageStatus.AvailableDataSize_B > 0;

        /// <summary>
        /// Is the product waiting for connection ?
        /// </summary>
        public bool IsWaitingForConnection { get; set; } = true;

        /// <summary>
        /// Is the product configuration valid
        /// </summary>
        public bool IsStatusSettingValid { get; set; } = true;

        /// <summary>
        /// How recently the product was detected.
        /// </summary>
        public DateTime LastUpdateDateTime_Utc { get; set; }

        public bool IsDeletionInProgress { get; set; }

        public ProductStorageStatus ProductStorageStatus { get; set; } = new ProductStorageStatus();

        /// <summary>
        /// Derives State, WarningStates and ConfigurationStates from the flags above. Call it after
        /// the flags change, because these three are ignored by JSON and are not persisted with the
        /// rest.
        /// </summary>
        public void DeductStates()
        {
            // Waiting takes precedence over Unreachable. A product still waiting for connection
            // reports Waiting even when IsReachable is false.
            State = EProductState.Online;
            if (IsWaitingForConnection) State = EProductState.Waiting;
            else if (!IsReachable) State = EProductState.Unreachable;

            // While waiting, warnings and configuration state keep their previous values rather
            // than being reset.
            if(State != EProductState.Waiting)
            {
                // Warnings are rebuilt from scratch each time, so a flag that clears removes its
                // warning.
                WarningStates = default;
                if (!IsSupported) WarningStates |= EProductWarningState.UnknownProduct;
                if (HasIPConflict) WarningStates |= EProductWarningState.HasIPConflict;
                if (!IsStatusSettingValid) WarningStates |= EProductWarningState.HasInvalidStatusSetting;
                // A Corrected clock state counts as a not-synchronized warning; other clock states
                // add nothing.
                if(HorlogeState == EHorlogeState.Corrected) WarningStates |= EProductWarningState.NotSynchronized;

                // Any warning at all marks the configuration as ignored, even when
                // IsConfigurationValidated is true. HasNewConfiguration is reported only when there
                // are no warnings.
                ConfigurationStates = EProductConfigurationState.Valid;
                if (WarningStates != default) ConfigurationStates = EProductConfigurationState.HasWarningState;
                else if(!IsConfigurationValidated) ConfigurationStates = EProductConfigurationState.HasNewConfiguration;
            }
        }
    }
}
