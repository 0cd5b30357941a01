/*
 * Form model for editing a firmware's name and description, validated with localized messages. Id
 * is carried along but never checked.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.FirmwareComponents.ViewModels
{
    public class FirmwareInfoUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public FirmwareInfoUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }
        /// <summary>
        /// Yields one result per blank field, so both errors can appear together. Whitespace-only
        /// text counts as blank.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (string.IsNullOrWhiteSpace(Name))
                yield return new ValidationResult(_localize["You must specify a valid name"], new[] { "Name" });

            if (string.IsNullOrWhiteSpace(Description))
                yield return new ValidationResult(_localize["You must specify a valid description"], new[] { "Description" });
        }
    }

}
