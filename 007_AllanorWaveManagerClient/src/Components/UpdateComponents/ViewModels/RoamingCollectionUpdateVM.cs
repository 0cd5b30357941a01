/*
 * Form model for a roaming collection update: validation yields the option errors from Data, then
 * a form-level error when no field is picked, then the past-date error.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class RoamingCollectionUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;

        public RoamingCollectionUpdateDataVM Data { get; set; } = new();
        public DateTime? PredictedDateTime { get; set; }

        public RoamingCollectionUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            foreach (var validationResult in Data.Validate(_localize))
            {
                yield return validationResult;
            }

            // Runs even when Data already reported errors, so both kinds can show together.
            if (!Data.HasAnySelectedUpdateField())
            {
                yield return new ValidationResult(_localize["You must specify at least one update item"]);
            }
            // A null date skips this; a time at or before the local current time fails.
            if (PredictedDateTime != null && PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"], [nameof(PredictedDateTime)]);
            }
        }
    }
}
