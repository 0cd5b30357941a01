using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations
{
    /// <summary>
    /// A reference configuration of any <see cref="EReferenceConfigurationType"/>
    /// </summary>
    public class ReferenceConfigurationDTO
    {
        #region Properties

        /// <summary>
        /// Reference configuration unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Type of reference configuration (<see cref="ReferenceConfigurationTemplateDTO"/> or <see cref="ReferenceConfigurationProductDTO"/>)
        /// </summary>
        public EReferenceConfigurationType Type { get; set; }
        /// <summary>
        /// Reference configuration creation date (User)
        /// </summary>
        public DateTime? CreationDateTime_Utc { get; set; }
        /// <summary>
        /// Reference configuration name
        /// </summary>
        public string? Name { get; set; }
        /// <summary>
        /// Reference configuration description
        /// </summary>
        public string? Description { get; set; }
        /// <summary>
        /// Compatible firmware version of the reference configuration. 
        /// If <see cref="ReferenceConfigurationProductDTO.FirmwareVersion"/>, the field is read-only
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Compatible device product code of the reference configuration.
        /// If <see cref="ReferenceConfigurationProductDTO.FirmwareVersion"/>, the field is read-only
        /// </summary>
        public int ProductCode { get; set; }
        /// <summary>
        /// Compatible device model of the reference configuration.
        /// If <see cref="ReferenceConfigurationProductDTO"/>, the field will be filled automatically
        /// </summary>
        public string? ProductModel { get; set; }
        /// <summary>
        /// The compatible product codes for the reference configuration template
        /// </summary>
        public List<int>? CompatibleProductCodes { get; set; }
        /// <summary>
        /// The compatible product models for the reference configuration template
        /// </summary>
        public List<string>? CompatibleProductModels { get; set; }
        /// <summary>
        /// Product (WAVE) identifier from which the reference configuration was extracted (UDAP.0x08 -> ID or SNMP mac address)
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Firmware version of the product from which the reference configuration was extracted
        /// </summary>
        public string? FirmwareVersion { get; set; }

        #endregion
    }
}
