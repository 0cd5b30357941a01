namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;

/// <summary>
/// This class reprensents a product.
/// </summary>
public class ProductDTO
{
    /// <summary>
    /// Get/set the unique id.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Get/set the serial number.
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Get/set the code.
    /// </summary>
    public int Code { get; set; }

    /// <summary>
    /// Get/set the model.
    /// </summary>
    public string Model { get; set; }

    /// <summary>
    /// Get/set the association date and time (ISO 8601 UTC).
    /// </summary>
    public DateTime AssociationDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the access points wireless interfaces number.
    /// </summary>
    public int AccessPointWirelessInterfacesNumber { get; set; }

    /// <summary>
    /// Get/set the mesh wireless interfaces number.
    /// </summary>
    public int MeshWirelessInterfacesNumber { get; set; }

    /// <summary>
    /// Get/set the client wireless interfaces number.
    /// </summary>
    public int ClientWirelessInterfacesNumber { get; set; }

    /// <summary>
    /// Get/set the current <see cref="ProductLicenseDTO"/>.
    /// </summary>
    public ProductLicenseDTO CurrentLicense { get; set; } = new ProductLicenseDTO()
    {
        Level = ELicenseLevel.Inactive,
        ReservedNumber = 0,
        IsAutomaticRenewalEnabled = false
    };

    /// <summary>
    /// Get/set the product hostname.
    /// </summary>
    public string Hostname { get; set; }

    /// <summary>
    /// Get/set the product version.
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Get/set the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Get/set the firmware id.
    /// </summary>
    public string FirmwareId { get; set; }

    /// <summary>
    /// Get/set the firmware version.
    /// </summary>
    public string FirmwareVersion { get; set; }

    /// <summary>
    /// Get/set the firmware extension.
    /// </summary>
    public string FirmwareExtension { get; set; }

    /// <summary>
    /// Get/set the horloge synchronization method.
    /// </summary>
    public EHorlogeSynchronizationMethod HorlogeSynchronizationMethod { get; set; }

    /// <summary>
    /// Get/set the NTP servers configuration.
    /// </summary>
    public List<string> NTPServerNames { get; set; }

    /// <summary>
    /// Get/set the NTP server port.
    /// </summary>
    public int NTPServerPort { get; set; }

    /// <summary>
    /// Get/set the sampling interval in seconds.
    /// </summary>
    public int SamplingInterval_S { get; set; }

    /// <summary>
    /// Get/set the output interval in seconds.
    /// </summary>
    public int OutputInterval_S { get; set; }

    /// <summary>
    /// Get/set the wireless recording collection state.
    /// </summary>
    public EState WirelessCollectionState { get; set; }

    /// <summary>
    /// Get/set the cellular recording collection state.
    /// </summary>
    public EState CellularCollectionState { get; set; }

    /// <summary>
    /// Get/set the gnss recording collection state.
    /// </summary>
    public EState GnssCollectionState { get; set; }

    /// <summary>
    /// Get/set the gnss server's IP address.
    /// </summary>
    public string GnssServerIPAddress { get; set; }

    /// <summary>
    /// Get/set the gnss server's port.
    /// </summary>
    public int GnssServerPort { get; set; }

    /// <summary>
    /// Get/set the roaming recording collection state.
    /// </summary>
    public EState RoamingCollectionState { get; set; }

    /// <summary>
    /// Get/set the roaming recording collection end date and time (UTC)
    /// </summary>
    public DateTime? RoamingCollectionEndDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the syslog recording collection state.
    /// </summary>
    public EState SyslogCollectionState { get; set; }

    /// <summary>
    /// Get/set the syslog recording collection end date and time (UTC)
    /// </summary>
    public DateTime? SyslogCollectionEndDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the current status of the product.
    /// </summary>
    public ProductStatusDTO CurrentStatus { get; set; }

    /// <summary>
    /// Get/set the deployment state.
    /// </summary>
    public EDeploymentState? DeploymentState { get; set; }

    /// <summary>
    /// Get/set the group id.
    /// </summary>
    public int? GroupId { get; set; }

    /// <summary>
    /// Get/set the group name.
    /// </summary>
    public string GroupName { get; set; }

    /// <summary>
    /// Get/set the file transfer IP address.
    /// </summary>
    public string FileTransferIPAddress { get; set; }

    /// <summary>
    /// Get/set the file transfer port.
    /// </summary>
    public int FileTransferPort { get; set; }

    /// <summary>
    /// Deduce the product's data according to the given <see cref="ILicensedFeatureManager"/>.
    /// </summary>
    /// <param name="licensedFeatureManager"></param>
    public void DeductProductDataUsingProductLicense(ILicensedFeatureManager licensedFeatureManager)
    {
        // If the current licence doesn't have the right to handle product's configuration data, reset the corresponding properties.
        if (!licensedFeatureManager.IsFeatureAuthorized(CurrentLicense.Level, ELicensedFeature.HANDLE_PRODUCT_CONFIGURATION_DATA))
        {
            // Without the configuration-data feature, every configuration field is blanked so that
            // it never reaches the client. Collections become empty rather than null.
            Hostname = string.Empty;
            Version = string.Empty;
            Description = string.Empty;
            FirmwareId = string.Empty;
            FirmwareVersion = string.Empty;
            FirmwareExtension = string.Empty;
            HorlogeSynchronizationMethod = EHorlogeSynchronizationMethod.None;
            NTPServerNames = [];
            NTPServerPort = 0;
            SamplingInterval_S = 0;
            OutputInterval_S = 0;
            WirelessCollectionState = EState.Disabled;
            RoamingCollectionState = EState.Disabled;
            CellularCollectionState = EState.Disabled;
            GnssCollectionState = EState.Disabled;
            GnssServerIPAddress = string.Empty;
            GnssServerPort = 0;
            SyslogCollectionState = EState.Disabled;
            AccessPointWirelessInterfacesNumber = 0;
            MeshWirelessInterfacesNumber = 0;
            ClientWirelessInterfacesNumber = 0;
            // Null here means the deployment state is not known, as opposed to any defined
            // EDeploymentState value.
            DeploymentState = null;
        }

        // The status is filtered on every call, whether or not the configuration was reset.
        // CurrentStatus must not be null here.
        CurrentStatus.DeductProductStatusDataUsingProductLicense(licensedFeatureManager, CurrentLicense.Level);
    }
}
