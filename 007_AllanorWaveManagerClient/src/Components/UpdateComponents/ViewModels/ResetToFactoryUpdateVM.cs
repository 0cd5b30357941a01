/*
 * Form model for a reset-to-factory update; its only input is the optional date, which must lie
 * after the local current time when set.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class ResetToFactoryUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;

        public DateTime? PredictedDateTime { get; set; }

        public ResetToFactoryUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Yields nothing when PredictedDateTime is null, so an empty form is valid.
            if (PredictedDateTime != null && PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"], [nameof(PredictedDateTime)]);
            }
        }
    }
}
