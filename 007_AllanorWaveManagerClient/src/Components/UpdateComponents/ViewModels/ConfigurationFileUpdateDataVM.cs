/*
 * Holds the form state for a configuration file update: the chosen reference configuration and an
 * optional scheduled time. Both are checked through IValidatableObject before the data part is
 * turned into a request DTO.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;

using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class ConfigurationFileUpdateDataVM
    {
        public int? ReferenceConfigurationId { get; set; }

        /// <summary>
        /// Uses the null-forgiving Value, so it throws when no reference is set; call it only after
        /// Validate has returned no results.
        /// </summary>
        public ConfigurationFileUpdateRequestDTO GetUpdateRequestDTO()
            => new ConfigurationFileUpdateRequestDTO
            {
                ReferenceConfigurationId = ReferenceConfigurationId!.Value
            };
    }

    public class ConfigurationFileUpdateVM : IValidatableObject
    {
        private IStringLocalizer _localize;

        public DateTime? PredictedDateTime { get; set; }

        public ConfigurationFileUpdateDataVM Data { get; set; } = new();

        public ConfigurationFileUpdateVM(IStringLocalizer localize)
        {
            _localize = localize;
        }

        /// <summary>
        /// Both checks run on their own, so one call can yield two results. A null
        /// PredictedDateTime passes; a set one must be strictly later than the local clock, so a
        /// time equal to now fails.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // not null.
            if(!Data.ReferenceConfigurationId.HasValue)
                yield return new ValidationResult(_localize["You must specify a reference configuration file"], new[] { nameof(Data.ReferenceConfigurationId) });

            // optional in the past.
            if(PredictedDateTime is not null && PredictedDateTime <= DateTime.Now)
                yield return new ValidationResult(_localize["You must specify a valid update date and time"], new[] { nameof(PredictedDateTime) });
        }
    }
}
