/*
 * Form model for a status setting update: only the optional date is validated, since Data holds
 * nothing to check.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class StatusSettingUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;

        public StatusSettingUpdateDataVM Data { get; set; } = new();
        public DateTime? PredictedDateTime { get; set; }

        public StatusSettingUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // A null date passes; a set date must lie after the local current time, so one equal
            // to now fails.
            if (PredictedDateTime != null && PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"], [nameof(PredictedDateTime)]);
            }
        }
    }
}
