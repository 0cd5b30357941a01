/*
 * A form model for creating a map view. It wraps a MapViewDTO and adds the form's name check, with
 * the error text taken from the localizer passed to the constructor.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Shared.DTO.MapView;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.MapComponents.ViewModels
{
    public class MapViewCreationVM(IStringLocalizer localize) : IValidatableObject
    {
        private readonly IStringLocalizer _localize = localize;

        public MapViewDTO Data { get; set; } = new();


        /// <summary>
        /// Yields one error, tied to the "Name" member, when the name is null or empty. A name made
        /// only of spaces passes.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (string.IsNullOrEmpty(Data.Name))
            {
                yield return new ValidationResult((string)_localize["You must specify an valid map view name"], [nameof(Data.Name)]);
            }

            

        }


    }
}
