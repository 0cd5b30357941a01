using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Request data DTO for wireless interface update on product system.
/// </summary>
public class WirelessInterfaceUpdateRequestDTO: IUpdateRequestData
{
    /// <summary>
    /// Wireless role of the interface as Basic station or independant station (Ad'Hoc mode only)
    /// </summary>
    public EWirelessRole? Role { get; set; }
    /// <summary>
    /// Service Set Identifier (interface name) to be used on the interface.
    /// It can't be empty.
    /// The maximal char number is 32.
    /// Accepted chars are <a-z>, <A-Z>, <0-9>, - and _.
    /// </summary>
    public string? Ssid { get; set; }
    /// <summary>
    /// Security mode to be used with the interface.
    /// </summary>
    public EWirelessSecurityMode? SecurityMode { get; set; }
    /// <summary>
    /// Security key (password) to be used with the interface.
    /// It can't be empty.
    /// The maximal char number is 64 for WPA/WPA2 mode or 8..13 for WEP mode.
    /// Accepted chars are <a-z>, <A-Z>, <0-9>, - and _.
    /// </summary>
    public string? SecurityKey { get; set; }
}
