/*
 * Plain data classes for UDAP exchanges: requests and responses for reading a device's IP
 * settings, changing them, and discovering devices on a local interface. They hold no logic;
 * callers fill the requests and read the responses.
 */
using System.Collections.Generic;
using System.Net;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Udap
{
    // Udap communication message models

    public class UdapIPAddressFetchingRequest
    {
        public string? MACAddress { get; set; }
        /// <summary>
        /// Selects the local interface to send through, either by address or by name.
        /// </summary>
        public string? InterfaceIPAddress { get; set; }
        public string? InterfaceName { get; set; }
        public int Timeout { get; set; }
        public int ListeningPort { get; set; }
    }

    public class UdapIPAddressFetchingResponse
    {
        public string? MACAddress { get; set; }
        public string? IPAddress { get; set; }
        public string? IPGateway { get; set; }
        public string? IPMask { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public string? IPAddressV6 { get; set; }
        public string? Prefixe { get; set; }
        public int Mode { get; set; }
        /// <summary>
        /// Stays false, the default, unless a caller sets it.
        /// </summary>
        public bool IsResponseReceived { get; set; }
    }

    public class UdapIPAddressUpdateRequest
    {
        public string? MACAddress { get; set; }
        public string? InterfaceIPAddress { get; set; }
        public string? InterfaceName { get; set; }
        /// <summary>
        /// Typed as IPAddress here, while the response classes carry addresses as strings.
        /// </summary>
        public IPAddress? NewIPAddress { get; set; }
        public IPAddress? IPMask { get; set; }
        public IPAddress? IPGateway { get; set; }
        public bool IsDhcpEnabled { get; set; }

        public string? UserName { get; set; }
        /// <summary>
        /// Defaults to an empty string, whereas the other reference-typed properties default to
        /// null.
        /// </summary>
        public string? Password { get; set; } = string.Empty;
        public byte[]? HashCode { get; set; }

        public int Timeout { get; set; }
        public bool IsProductInEmergencyUpgrade { get; set; }
        public int ListeningPort { get; set; }
    }

    public class UdapIPAddressUpdateResponse
    {
        /// <summary>
        /// Starts at -1, so a response that was never filled keeps that value.
        /// </summary>
        public int ErrorCode { get; set; } = -1;
        /// <summary>
        /// The internal setter lets only code in this assembly assign it; outside callers can only
        /// read it.
        /// </summary>
        public byte[]? HashCode { get; internal set; }
        public bool IsResponseReceived { get; set; }
    }

    public class UdapLocalDiscoveryItem
    {
        public string? Id { get; set; }
        public string? MACAddress { get; set; }
        public string? Description { get; set; }
        public string? FirmwareId { get; set; }
        public string? FirmwareName { get; set; }
        public string? FirmwareVersion { get; set; }
        public string? FirmwareExtension { get; set; }
        /// <summary>
        /// As with HashCode, only this assembly can assign these two.
        /// </summary>
        public string? DeviceTypeName { get; internal set; }
        public int ProductCode { get; internal set; }
        public string? IPAddress { get; set; }
        public string? IPGateway { get; set; }
        public string? IPMask { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public string? IPAddressV6 { get; set; }
        public string? Prefixe { get; set; }
        public int Mode { get; set; }
        public string? InterfaceIPAddress { get; set; }
        public string? InterfaceName { get; set; }
    }

    public class UdapLocalDiscoveryRequest
    {
        public string? InterfaceIPAddress { get; set; }
        public string? InterfaceName { get; set; }
        public int Timeout { get; set; }
        public int ListeningPort { get; set; }
    }

    public class UdapLocalDiscoveryResponse
    {
        /// <summary>
        /// Starts as an empty list, so callers can add items or iterate without a null check.
        /// </summary>
        public List<UdapLocalDiscoveryItem> UdapLocalDiscoveryItems { get; set; } = new List<UdapLocalDiscoveryItem>();
        public bool IsResponseReceived { get; set; }
    }
}
