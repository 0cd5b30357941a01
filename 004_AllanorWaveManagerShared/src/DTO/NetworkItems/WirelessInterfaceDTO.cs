namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// This class defines a wireless interface.
/// </summary>
public class WirelessInterfaceDTO
{
    /// <summary>
    /// Get/set the wireless interface unique id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set the product id.
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Get/set the wireless element id.
    /// </summary>
    public int WirelessElementId { get; set; }

    /// <summary>
    /// Get/set the interface name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the associated wireless element's name.
    /// </summary>
    public string WirelessElementName { get; set; }

    /// <summary>
    /// Get/set the associated wireless element's label.
    /// </summary>
    public string WirelessElementLabel { get; set; }

    /// <summary>
    /// Get/set the role.
    /// </summary>
    public EWirelessRole Role { get; set; }

    /// <summary>
    /// Get a boolean which is true if the interface has the <see cref="EWirelessRole.IsolatingAccessPoint"/> role.
    /// </summary>
    public bool IsIsolatingAP => Role == EWirelessRole.IsolatingAccessPoint;

    /// <summary>
    /// Get/set the ssid
    /// </summary>
    public string Ssid { get; set; }

    /// <summary>
    /// Get/set the wireless security mode.
    /// </summary>
    public EWirelessSecurityMode SecurityMode { get; set; }

    /// <summary>
    /// Get/set the WEP or PSK security key in case of WEO or WPA or WPA2.
    /// </summary>
    public string SecurityKey { get; set; }

    /// <summary>
    /// Get/set the chart color.
    /// </summary>
    public string ChartColor { get; set; }

    /// <summary>
    /// Get/set the status.
    /// </summary>
    public WirelessInterfaceStatusDTO CurrentStatus { get; set; }

    /// <summary>
    /// Get/set the bandwidth status.
    /// </summary>
    public BandwidthItemStatusDTO CurrentBandwidthStatus { get; set; }
}
