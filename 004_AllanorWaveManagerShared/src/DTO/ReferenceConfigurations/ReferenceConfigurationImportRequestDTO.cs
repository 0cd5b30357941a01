using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations
{
    /// <summary>
    /// Request for importing a file containing a <see langword="ReferenceConfigurationDTO"/>. The file must be attached to the request.
    /// </summary>
    public class ReferenceConfigurationImportRequestDTO
    {
        #region Properties

        /// <summary>
        /// Imported reference configuration name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Imported reference configuration description
        /// </summary>
        public string? Description { get; set; }
        /// <summary>
        /// Imported reference configuration type
        /// </summary>
        public EReferenceConfigurationType Type { get; set; }

        #endregion
    }
}
