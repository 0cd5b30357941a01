/*
 * Form model for a system update: Data holds the system settings with selection switched on, and
 * validation reports either a missing selection or the field errors from Data, followed by the
 * past-date error.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class SystemUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;

        public SystemDataVM Data { get; set; } = new()
        {
            IsSelectionActivated = true
        };
        public DateTime? PredictedDateTime { get; set; }

        public SystemUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Field validation of Data is skipped when nothing is picked, so only the
            // empty-selection message shows then.
            if (!Data.HasAnySelectedField())
            {
                yield return new ValidationResult(_localize["You must specify at least one update item"]);
            }
            else
            {
                foreach (var validationResult in Data.Validate(_localize))
                {
                    yield return validationResult;
                }
            }

            // A null date passes; a set date must be after the local current time.
            if (PredictedDateTime != null && PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"], [nameof(PredictedDateTime)]);
            }
        }
    }
}
