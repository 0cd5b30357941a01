/*
 * Identity, firmware and configuration-hash data read from a product, with a flag saying whether
 * the product answered; SetProductData overwrites one instance from another.
 */
using SnmpSharpNet;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpProductDataFetchingResponse
{
    public string? ProductId { get; set; }
    public string? UniqueId { get; set; }
    public string? Description { get; set; }
    public string? SerialNumber { get; set; }
    public string? FirmwareId { get; set; }
    public string? FirmwareName { get; set; }
    public string? FirmwareVersion { get; set; }
    public string? FirmwareExtension { get; set; }
    public string? ConfigurationHash { get; set; }
    public string? ProductIPAddress { get; set; }
    public bool IsResponseReceived { get; set;}

    /// <summary>
    /// Copies all eleven properties of this class from the argument onto this instance; a null
    /// argument throws NullReferenceException. Called on a SnmpRemoteProductDataFetchingResponse,
    /// it changes only these base fields, so ProductCode, MACAddress and the other remote fields
    /// keep their old values.
    /// </summary>
    public void SetProductData( SnmpProductDataFetchingResponse snmpProductDataFetchingReponse)
    {
            ProductId = snmpProductDataFetchingReponse.ProductId;
            UniqueId = snmpProductDataFetchingReponse.UniqueId;
            Description = snmpProductDataFetchingReponse.Description;
            SerialNumber = snmpProductDataFetchingReponse.SerialNumber;
            FirmwareId = snmpProductDataFetchingReponse.FirmwareId;
            FirmwareName = snmpProductDataFetchingReponse.FirmwareName;
            FirmwareVersion = snmpProductDataFetchingReponse.FirmwareVersion;
            FirmwareExtension = snmpProductDataFetchingReponse.FirmwareExtension;
            ConfigurationHash = snmpProductDataFetchingReponse.ConfigurationHash;
            ProductIPAddress = snmpProductDataFetchingReponse.ProductIPAddress;
            // The reply flag is copied too, so a source with IsResponseReceived false marks this
            // instance as unanswered.
            IsResponseReceived = snmpProductDataFetchingReponse.IsResponseReceived;
    }

}
