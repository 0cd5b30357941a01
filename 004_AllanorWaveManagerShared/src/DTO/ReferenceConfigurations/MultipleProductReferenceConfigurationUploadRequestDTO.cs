using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations
{
    /// <summary>
    /// Request for the upload of a reference configuration to a batch of products
    /// </summary>
    public class MultipleProductReferenceConfigurationUploadRequestDTO : MultipleItemRequestDTO
    {
        #region Properties

        /// <summary>
        /// Reference configuration type applied to every product in the batch.
        /// </summary>
        public EReferenceConfigurationType ReferenceConfigurationType { get; set; }

        #endregion
    }
}
