/*
 * Form model for a firmware update: validation first yields the data errors, then a
 * missing-selection error, then a past-date error, so all problems show at once.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class FirmwareUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;

        public FirmwareUpdateDataVM Data { get; set; } = new();
        public DateTime? PredictedDateTime { get; set; }

        public FirmwareUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            foreach (var validationResult in Data.Validate(_localize))
            {
                yield return validationResult;
            }

            // This message has no member name, so it attaches to the form as a whole rather than
            // to one field.
            if (!Data.HasAnySelectedUpdateField())
            {
                yield return new ValidationResult(_localize["You must specify a firmware"]);
            }
            // A null date skips the check; a date equal to the local current time already fails.
            if (PredictedDateTime != null && PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"], [nameof(PredictedDateTime)]);
            }
        }
    }
}
