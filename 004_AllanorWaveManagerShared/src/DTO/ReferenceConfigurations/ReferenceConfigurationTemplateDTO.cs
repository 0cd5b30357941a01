using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations
{
    /// <summary>
    /// A reference configuration template used for configuring WAVE products via UDAP and SNMP
    /// </summary>
    public class ReferenceConfigurationTemplateDTO : ReferenceConfigurationDTO
    {
        #region Pproperties

        /// <summary>
        /// The custom data to be applied to the template
        /// </summary>
        public CustomizableProductDataDTO CustomizableData { get; set; }

        #endregion
    }
}
