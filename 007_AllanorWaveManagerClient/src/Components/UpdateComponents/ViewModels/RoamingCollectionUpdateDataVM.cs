/*
 * Roaming collection settings on top of the shared high-volume fields, adding a cap on top access
 * points with its own selection flag, validation and request mapping.
 */
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class RoamingCollectionUpdateDataVM : BaseHighVolumeDataCollectionUpdateDataVM
    {
        private const int DEFAULT_MAXIMUM_TOP_ACCESS_POINTS = 20;

        // Option(s)
        public int MaximumTopAccessPoints { get; set; } = DEFAULT_MAXIMUM_TOP_ACCESS_POINTS;
        public bool IsMaximumTopAccessPointsFieldSelected { get; set; }

        public bool HasAnySelectedUpdateField()
        {
            // The defaults of Duration_H and MaximumTopAccessPoints don't count; only the flags
            // decide.
            return IsStateFieldSelected || IsDurationFieldSelected || IsMaximumTopAccessPointsFieldSelected;
        }

        /// <summary>
        /// Duration is sent when picked or when the collection is enabled; for example, State
        /// Disabled with the duration flag clear gives a null Duration_H. Options stay null unless
        /// the cap is picked.
        /// </summary>
        public HighVolumeDataCollectionUpdateRequestDTO GetUpdateRequestDTO()
        {
            HighVolumeDataCollectionUpdateRequestDTO highVolumeDataCollectionUpdate = new()
            {
                DataType = DataType,
                State = State,
                Duration_H = (IsDurationFieldSelected || IsCollectionEnabled) ? (int)Duration_H : null,
                Options = IsMaximumTopAccessPointsFieldSelected ? new RoamingCollectionOptionsDTO { MaximumTopAccessPoints = MaximumTopAccessPoints } : null
            };
            return highVolumeDataCollectionUpdate;
        }

        public IEnumerable<ValidationResult> Validate(IStringLocalizer _localize)
        {
            // A disabled collection skips the check, so zero or less passes then.
            if (State == Shared.Enums.EState.Enabled && MaximumTopAccessPoints <= 0)
            {
                yield return new ValidationResult(_localize["You must select a valid maximum top access points number"], [nameof(MaximumTopAccessPoints)]);
            }
        }
    }
}
