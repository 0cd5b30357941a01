using Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a product.
    /// </summary>
    [Table(nameof(Product))]
    public class Product : IOperationalModel
    {
        #region Properties

        /// <summary>
        /// Product unique id.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [MaxLength(50)]
        public string Id { get; set; }

        /// <summary>
        /// Product serial number.
        /// </summary>
        [MaxLength(50)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Model of the product.
        /// NOTE : Model is the marketing designation, which is different from the technical code.
        /// </summary>
        [MaxLength(50)]
        public string Model { get; set; }

        /// <summary>
        /// Date and time of the association of the product with the existing group assignment.
        /// </summary>
        public DateTime AssociationDateTime_Utc { get; set; }

        /// <summary>
        /// On each status update from a product, this hash will be compared with the hash of the product's
        /// ConfigurationTemplate inside Wave Manager to determine if all configuration components are valid.
        /// Validate components are stored inside the WaitedConfigurationComponents.
        /// </summary>
        [NotMapped]
        [MaxLength(64)]
        public string ConfigurationTemplateHash { get; set; }

        /// <summary>
        /// <see cref="EProductConfigurationComponents"/>
        /// Waited product configuration components.
        /// Used only by the product (should not be managed by WaveManager).
        /// </summary>
        public EProductConfigurationComponents WaitedConfigurationComponents { get; set; }

        /// <summary>
        /// <see cref="EHorlogeSynchronizationMethod"/>
        /// Used method to synchronize the system clock.
        /// </summary>
        public EHorlogeSynchronizationMethod HorlogeSynchronizationMethod { get; set; }

        /// <summary>
        /// NTP server port used to update the product clock if HorlogeSynchronizationMethod is set to NTP.
        /// </summary>
        public int NTPServerPort { get; set; }

        /// <summary>
        /// <see cref="EState"/>
        /// Roaming data collection status, if Enable product stores roaming records in the products.
        /// </summary>
        public EState RoamingCollectionState { get; set; }

        /// <summary>
        /// <see cref="RoamingCollectionOptions"/>
        /// Roaming data collection options.
        /// </summary>
        public RoamingCollectionOptions RoamingCollectionOptions { get; set; }

        /// <summary>
        /// Roaming data collection end date and time (UTC).
        /// </summary>
        public DateTime? RoamingCollectionEndDateTime_Utc { get; set; }

        /// <summary>
        /// <see cref="EState"/>
        /// Syslog collection status, if Enable product stores syslogs in WaveManager.
        /// </summary>
        public EState SyslogCollectionState { get; set; }

        /// <summary>
        /// <see cref="SyslogCollectionOptions"/>
        /// Syslog collection options.
        /// </summary>
        public SyslogCollectionOptions SyslogCollectionOptions { get; set; }

        /// <summary>
        /// Syslog collection end date and time (UTC).
        /// </summary>
        public DateTime? SyslogCollectionEndDateTime_Utc { get; set; }

        /// <summary>
        /// Number of wireless interfaces configured as Access Point on the product.
        /// </summary>
        public int AccessPointWirelessInterfacesNumber {  get; set; }

        /// <summary>
        /// Number of wireless interfaces configured as Mesh on the product.
        /// </summary>
        public int MeshWirelessInterfacesNumber {  get; set; }

        /// <summary>
        /// Number of wireless interfaces configured as Client on the product.
        /// </summary>
        public int ClientWirelessInterfacesNumber {  get; set; }

        /// <summary>
        /// Determines if a product is in the process of being deleted.
        /// </summary>
        public bool IsDeletionInProgress {  get; set; }

        /// <summary>
        /// Meta-data. Order in product history of the last received status message.
        /// </summary>
        [NotMapped]
        public int LastStatusMessageOrder { get; set; }

        /// <summary>
        /// Product license.
        /// </summary>
        public ProductLicense ProductLicense { get; set; }

        /// <summary>
        /// Activated group assignment of the product.
        /// </summary>
        public GroupAssignment GroupAssignment { get; set; }

        /// <inheritdoc/>
        [NotMapped] 
        public bool IsPrimaryKeyAutoGenerated => false;

        /// <summary>
        /// <see cref="ProductStatus"/>
        /// Product status.
        /// </summary>
        public ProductStatus CurrentStatus { get; set; } = new ProductStatus();

        /// <summary>
        /// Product code.
        /// </summary>
        public int Code { get; set; } = -1;

        /// <summary>
        /// Hash calculated from subset configurations of the product.
        /// </summary>
        [MaxLength(50)]
        public string ConfigurationHash { get; set; } = string.Empty;

        /// <summary>
        /// Hash calculated from the system configuration of the product.
        /// </summary>
        [MaxLength(50)]
        public string SystemConfigurationHash { get; set; } = string.Empty;

        /// <summary>
        /// Hash calculated from the physical interface configurations of the product.
        /// </summary>
        [MaxLength(50)]
        public string PhysicalInterfaceConfigurationsHash { get; set; } = string.Empty;

        /// <summary>
        /// Hash calculated from the capability configuration of the product.
        /// </summary>
        [MaxLength(50)]
        public string CapabilityConfigurationHash { get; set; } = string.Empty;

        /// <summary>
        /// Hash calculated from the wireless configurations of the product.
        /// </summary>
        [MaxLength(50)]
        public string WirelessConfigurationsHash { get; set; } = string.Empty;

        /// <summary>
        /// Hash calculated from the network configurations of the product.
        /// </summary>
        [MaxLength(50)]
        public string NetworkConfigurationsHash { get; set; } = string.Empty;

        /// <summary>
        /// Hash calculated from the status service configuration of the product.
        /// </summary>
        [MaxLength(50)]
        public string StatusServiceConfigurationHash { get; set; } = string.Empty;

        /// <summary>
        /// Protocol version of the product.
        /// </summary>
        [MaxLength(50)]
        public string ProtocolVersion { get; set; } = string.Empty;

        /// <summary>
        /// Host name of the product.
        /// </summary>
        [MaxLength(50)]
        public string Hostname { get; set; } = string.Empty;

        /// <summary>
        /// Software version of the product.
        /// </summary>
        [MaxLength(50)]
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// Description of the product.
        /// </summary>
        [MaxLength(256)]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Firmware identification of the product.
        /// </summary>
        [MaxLength(50)]
        public string FirmwareId { get; set; } = string.Empty;

        /// <summary>
        /// Firmware version of the product.
        /// </summary>
        [MaxLength(50)]
        public string FirmwareVersion { get; set; } = string.Empty;

        /// <summary>
        /// Firmware extension of the product.
        /// </summary>
        [MaxLength(50)]
        public string FirmwareExtension { get; set; } = string.Empty;

        /// <summary>
        /// Ordered list of NTP server names or IP addresses.
        /// </summary>
        public List<string> NTPServerNames { get; set; } = new List<string>();

        /// <summary>
        /// Qualification samples sampling interval of the product (in seconds).
        /// </summary>
        public int SamplingInterval_S { get; set; } = 10;

        /// <summary>
        /// Aggregation qualification interval of the product (in seconds).
        /// </summary>
        public int OutputInterval_S { get; set; } = 10;

        /// <summary>
        /// <see cref="EState"/>
        /// Wireless status collection status, if Enable product stores wireless element status in WaveManager.
        /// </summary>
        public EState WirelessCollectionState { get; set; } = EState.Disabled;

        /// <summary>
        /// <see cref="EState"/>
        /// Cellular status collection status, if Enable product stores cellular element status in WaveManager.
        /// </summary>
        public EState CellularCollectionState { get; set; } = EState.Disabled;

        /// <summary>
        /// <see cref="EState"/>
        /// GNSS status collection status, if Enable product stores GNSS element status in WaveManager.
        /// </summary>
        public EState GnssCollectionState { get; set; } = EState.Disabled;

        /// <summary>
        /// GNSS server IP address (websocket), if enable product send GNSS messages at the specified IP.
        /// </summary>
        public string GnssServerIPAddress { get; set; } = string.Empty;

        /// <summary>
        /// GNSS server port (websocket), if enable product send GNSS Messages at the specified port.
        /// </summary>
        public int GnssServerPort { get; set; } = 2947;

        /// <summary>
        /// Reachability check scheduled date and time (UTC) of the product.
        /// </summary>
        [NotMapped]
        public DateTime NextReachabilityCheckDateTime_Utc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Host name or IP address of the file transfer SFTP server for download firmware updates.
        /// </summary>
        public string FileTransferIPAddress { get; set; } = string.Empty;

        /// <summary>
        /// Port of the file transfer SFTP server for download firmware updates.
        /// </summary>
        public int FileTransferPort { get; set; } = 6000;

        #endregion
    }
}
