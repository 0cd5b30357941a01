/*
 * Holds the editable Id, Name and Description of a reference configuration for the update form and
 * validates them, yielding one localized message for each field that is blank or whitespace-only.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;


namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels
{
    public class ReferenceConfigurationInfoUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize { get; set; }

        public int Id { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }

        public ReferenceConfigurationInfoUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        /// <summary>
        /// Id is not checked, and the two rules are independent: if both fields are blank, two
        /// messages come back. Description must be filled although it is declared nullable.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (string.IsNullOrWhiteSpace(Name))
                yield return new(_localize["You must specify a valid name"], new[] { nameof(Name) });

            if (string.IsNullOrWhiteSpace(Description))
                yield return new(_localize["You must specify a valid description"], new[] { nameof(Description) });
        }

    }
}
