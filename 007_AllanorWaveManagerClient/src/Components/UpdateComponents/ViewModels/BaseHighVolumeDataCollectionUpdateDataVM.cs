/*
 * Shared state for the high-volume data collection update forms: data type, target state and
 * duration, each editable field paired with a flag saying whether the user picked it.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public abstract class BaseHighVolumeDataCollectionUpdateDataVM
    {
        private const EHighVolumeDataCollectionDuration_H DEFAULT_DURATION_H = EHighVolumeDataCollectionDuration_H.Hour_1;

        public EHighVolumeDataType DataType { get; set; }
        public EState State { get; set; } = EState.Enabled;
        /// <summary>
        /// Recomputed from State on each read.
        /// </summary>
        public bool IsCollectionEnabled => State == EState.Enabled;
        public bool IsStateFieldSelected { get; set; }

        // Option(s)
        public EHighVolumeDataCollectionDuration_H Duration_H { get; set; } = DEFAULT_DURATION_H;
        public bool IsDurationFieldSelected { get; set; }
    }
}
