namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations
{
    /// <summary>
    /// Reference configuration information update request
    /// </summary>
    public class ReferenceConfigurationInfoUpdateRequestDTO
    {
        #region Properties

        /// <summary>
        /// Unique identifier of the reference configuration (Template) to update
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Reference configuration (Template) name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Reference configuration (Template) description
        /// </summary>
        public string? Description { get; set; }

        #endregion
    }
}
