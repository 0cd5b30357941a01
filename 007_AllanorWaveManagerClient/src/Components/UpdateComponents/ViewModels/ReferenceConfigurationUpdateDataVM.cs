/*
 * Holds the reference configuration chosen for an update and its type, which decides the request
 * built and the checks run. A configuration file needs only ReferenceConfigurationId; a
 * configuration template also carries CustomizableData, to which field selection and validation
 * are delegated. MustAnyUpdateFieldBeSelected and Validate are read by the form model, and the two
 * Get methods build the matching request DTO.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class ReferenceConfigurationUpdateDataVM
    {
        public EReferenceConfigurationType ReferenceConfigurationType { get; set; } = EReferenceConfigurationType.ConfigurationFile;
        public int? ReferenceConfigurationId { get; set; }
        public string FirmwareVersion { get; set; }
        public List<int> CompatibleCodes { get; set; }
        public List<string> CompatibleModels { get; set; }
        public CustomizableProductDataVM CustomizableData { get; set; }


        /// <summary>
        /// Returns true only for a template whose CustomizableData is set and reports
        /// MustAnyFieldBeSelected; the == true comparison turns a null CustomizableData into false.
        /// Files and unknown types return false.
        /// </summary>
        public bool MustAnyUpdateFieldBeSelected()
        {
            switch (ReferenceConfigurationType)
            {
                case EReferenceConfigurationType.ConfigurationFile:
                    return false;
                case EReferenceConfigurationType.ConfigurationTemplate:
                    return CustomizableData?.MustAnyFieldBeSelected() == true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Needs a non-null ReferenceConfigurationId, which Validate enforces; null makes Value
        /// throw.
        /// </summary>
        public ConfigurationFileUpdateRequestDTO GetConfigurationFileUpdateRequestDTO()
        {
            ConfigurationFileUpdateRequestDTO configurationFileUpdate = new()
            {
                ReferenceConfigurationId = ReferenceConfigurationId!.Value,
            };
            return configurationFileUpdate;
        }

        /// <summary>
        /// Returns null when CustomizableData is null; the serial number and update index are
        /// passed straight to CustomizableData.
        /// </summary>
        public CustomizationUpdateRequestDTO GetConfigurationTemplateUpdateRequestDTO(string serialNumber, int updateIndex)
        {
            CustomizationUpdateRequestDTO customizationUpdate = CustomizableData?.GetCustomizationUpdateRequestDTO(serialNumber, updateIndex);
            return customizationUpdate;
        }

        public IEnumerable<ValidationResult> Validate(IStringLocalizer _localize)
        {
            // Checked for every type, so a template without an id still fails even if its
            // customization is valid.
            if (ReferenceConfigurationId == null)
            {
                yield return new ValidationResult(_localize["You must specify a reference configuration"], [nameof(ReferenceConfigurationId)]);
            }
            switch (ReferenceConfigurationType)
            {
                case EReferenceConfigurationType.ConfigurationFile:
                    break;

                case EReferenceConfigurationType.ConfigurationTemplate:
                    if (CustomizableData != null)
                    {
                        foreach (var validationResult in CustomizableData.Validate(_localize))
                        {
                            yield return validationResult;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
