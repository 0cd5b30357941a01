/*
 * Holds the firmware choice for a firmware update, checks it and turns it into the request DTO
 * sent for the update.
 */
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class FirmwareUpdateDataVM
    {
        public bool IsFirmwareFieldSelected { get; set; }

        // Firmware
        public int? FirmwareId { get; set; }

        public bool HasAnySelectedUpdateField()
        {
            return IsFirmwareFieldSelected;
        }

        /// <summary>
        /// Call only after Validate has passed with the field selected: a null FirmwareId makes
        /// Value throw InvalidOperationException.
        /// </summary>
        public FirmwareUpdateRequestDTO GetUpdateRequestDTO()
        {
            return new FirmwareUpdateRequestDTO
            {
                FirmwareId = FirmwareId!.Value
            };
        }

        public IEnumerable<ValidationResult> Validate(IStringLocalizer _localize)
        {
            // An unselected field is never checked, so FirmwareId may stay null then.
            if (IsFirmwareFieldSelected)
            {
                if (FirmwareId == null)
                {
                    yield return new ValidationResult(_localize["You must select a firmware"], [nameof(FirmwareId)]);
                }
            }
        }
    }
}
