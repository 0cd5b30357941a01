using Allanor.WaveManager.Shared.DTO.CustomizableData;

namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations
{
    /// <summary>
    /// Reference configuration (Template) customizable data update request
    /// </summary>
    public class ReferenceConfigurationTemplateCustomizableDataUpdateRequestDTO
    {
        #region Properties

        /// <summary>
        /// Unique identifier of the reference configuration (Template) to update
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Reference configuration (Template) customizable data
        /// </summary>
        public CustomizableProductDataDTO CustomizableData { get; set; }

        #endregion
    }
}
