/*
 * Holds the Id and customizable product data of a template update and validates it by passing the
 * injected localizer to CustomizableData.Validate.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;


namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels
{
    public class CustomizableTemplateDataUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize { get; set; }

        public int Id { get; set; }
        public CustomizableProductDataVM? CustomizableData { get; set; }

        public CustomizableTemplateDataUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // When CustomizableData is null the sequence is empty, so the object passes validation
            // with no messages.
            foreach (var result in CustomizableData?.Validate(_localize) ?? Enumerable.Empty<ValidationResult>())
            {
                yield return result;
            }
        }

    }
}
