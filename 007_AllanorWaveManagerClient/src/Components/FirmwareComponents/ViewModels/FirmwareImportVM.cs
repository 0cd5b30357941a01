/*
 * Form model for importing a firmware file. It is validated through IValidatableObject with
 * messages from the localizer passed to its constructor.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.FirmwareComponents.ViewModels
{
    public class FirmwareImportVM : IValidatableObject
    {
        private IStringLocalizer _localize {  get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public IBrowserFile File { get; set; }
        /// <summary>
        /// Empty string when no file is chosen, which makes the file check below fail.
        /// </summary>
        public string FileName
        {
            get
            {
                return File?.Name ?? string.Empty;
            }
        }

        public FirmwareImportVM(IStringLocalizer localize) {
            _localize = localize;
        }
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (string.IsNullOrWhiteSpace(Name))
                yield return new ValidationResult(_localize["You must specify a valid name"], new[] { "Name" });

            if (string.IsNullOrWhiteSpace(Description))
                yield return new ValidationResult(_localize["You must specify a valid description"], new[] { "Description" });

            // No member name is given, so this error is not attached to a field and shows only in
            // form-level summaries.
            if (string.IsNullOrWhiteSpace(FileName))
                yield return new ValidationResult(_localize["You must specify a valid firmware file"]);
        }
    }

}
