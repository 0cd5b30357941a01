/*
 * Syslog collection settings on top of the shared high-volume fields, adding a minimum severity
 * level with its own selection flag, validation and request mapping.
 */
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class SyslogCollectionUpdateDataVM : BaseHighVolumeDataCollectionUpdateDataVM
    {
        // Option(s)
        private const ESyslogSeverityLevel DEFAULT_MINIMUM_SEVERITY_LEVEL = ESyslogSeverityLevel.Error;
        public ESyslogSeverityLevel MinimumSeverityLevel { get; set; } = DEFAULT_MINIMUM_SEVERITY_LEVEL;
        public bool IsMinimumSeverityLevelFieldSelected { get; set; }

        public bool HasAnySelectedUpdateField()
        {
            // Only the flags count; default values alone never make a field picked.
            return IsStateFieldSelected || IsDurationFieldSelected || IsMinimumSeverityLevelFieldSelected;
        }

        /// <summary>
        /// Duration goes out when picked or when the collection is enabled, otherwise null; Options
        /// carry the severity only when that field is picked. For example, State Enabled with no
        /// flags ticked still sends the default Hour_1 as Duration_H.
        /// </summary>
        public HighVolumeDataCollectionUpdateRequestDTO GetUpdateRequestDTO()
        {
            HighVolumeDataCollectionUpdateRequestDTO highVolumeDataCollectionUpdate = new()
            {
                DataType = DataType,
                State = State,
                Duration_H = (IsDurationFieldSelected || IsCollectionEnabled) ? (int)Duration_H : null,
                Options = IsMinimumSeverityLevelFieldSelected ? new SyslogCollectionOptionsDTO { MinimumSeverityLevel = MinimumSeverityLevel } : null
            };
            return highVolumeDataCollectionUpdate;
        }

        public IEnumerable<ValidationResult> Validate(IStringLocalizer _localize)
        {
            // Enum.IsDefined rejects a number cast into the enum that matches no named level; a
            // disabled collection skips the check.
            if (State == EState.Enabled && !Enum.IsDefined(typeof(ESyslogSeverityLevel), MinimumSeverityLevel))
            {
                yield return new ValidationResult(_localize["You must select a valid minimum severity level"], [nameof(MinimumSeverityLevel)]);
            }
        }
    }
}
