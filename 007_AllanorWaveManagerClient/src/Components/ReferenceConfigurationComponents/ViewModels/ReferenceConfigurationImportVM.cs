/*
 * Holds the form input for importing a reference configuration, covering the name, description,
 * type, optional product code and a file chosen in the browser. It reports each problem as a
 * localized ValidationResult tied to the member at fault.
 */
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;


namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels
{
    public class ReferenceConfigurationImportVM : IValidatableObject
    {
        private IStringLocalizer _localize { get; set; }

        public string Name { get; set; }
        public string? Description { get; set; }

        public EReferenceConfigurationType Type { get; set; }
        public int? ProductCode { get; set; }
        public IBrowserFile? File { get; set; }

        /// <summary>
        /// Empty when no file has been chosen, which is what the file rule in Validate checks.
        /// </summary>
        public string FileName { get { return File?.Name ?? string.Empty; } }

        public ReferenceConfigurationImportVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (string.IsNullOrWhiteSpace(Name))
                yield return new(_localize["You must specify a valid name"], new[] { nameof(Name) });

            if (string.IsNullOrWhiteSpace(Description))
                yield return new(_localize["You must specify a valid description"], new[] { nameof(Description) });

            // Every enum value other than these two types fails.
            if (Type != EReferenceConfigurationType.ConfigurationTemplate && Type != EReferenceConfigurationType.ConfigurationFile)
                yield return new(_localize["You must specify a valid type"], new[] { nameof(Type) });

            // ProductCode is required only for ConfigurationTemplate; a ConfigurationFile import
            // may leave it null.
            if(Type == EReferenceConfigurationType.ConfigurationTemplate)
            {
                if (!ProductCode.HasValue)
                    yield return new(_localize["You must specify a valid model"], new[] { nameof(ProductCode) });

            }

            // This message names no member, so it attaches to the object as a whole rather than to
            // a field.
            if (string.IsNullOrWhiteSpace(FileName))
                yield return new(_localize["You must specify a valid file"]);

        }

    }
}
