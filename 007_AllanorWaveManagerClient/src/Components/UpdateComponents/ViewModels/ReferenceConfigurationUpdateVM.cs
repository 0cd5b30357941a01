/*
 * Form model for a reference configuration update: validation yields the data errors, then a
 * form-level error when the chosen template still needs a customization item picked, then the
 * past-date error.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class ReferenceConfigurationUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;

        public ReferenceConfigurationUpdateDataVM Data { get; set; } = new();
        public DateTime? PredictedDateTime { get; set; }

        public ReferenceConfigurationUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            foreach (var validationResult in Data.Validate(_localize))
            {
                yield return validationResult;
            }

            // True only for a template whose customization data asks for a field to be picked;
            // files never raise it.
            if (Data.MustAnyUpdateFieldBeSelected())
            {
                yield return new ValidationResult(_localize["You must specify at least one customization item"]);
            }
            // A null date is not checked.
            if (PredictedDateTime != null && PredictedDateTime <= DateTime.Now)
            {
                yield return new ValidationResult(_localize["You must specify a valid update date and time"], [nameof(PredictedDateTime)]);
            }
        }
    }
}
