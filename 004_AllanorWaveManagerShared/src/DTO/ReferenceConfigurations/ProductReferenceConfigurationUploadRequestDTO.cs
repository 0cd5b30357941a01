using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations
{
    /// <summary>
    /// Request for the upload of a reference configuration to a product
    /// </summary>
    public class ProductReferenceConfigurationUploadRequestDTO
    {
        #region Properties

        /// <summary>
        /// WAVE product unique identifier
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Reference configuration type to use according to configurations stored in the database
        /// </summary>
        public EReferenceConfigurationType ReferenceConfigurationType { get; set; }

        #endregion
    }
}
