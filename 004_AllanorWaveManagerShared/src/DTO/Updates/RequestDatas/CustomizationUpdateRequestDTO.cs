namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Data DTO containing customization update for product.
/// </summary>
public class CustomizationUpdateRequestDTO : IUpdateRequestData
{
    /// <summary>
    /// System customization data.
    /// </summary>
    public SystemUpdateRequestDTO? SystemCustomization { get; set; }
    /// <summary>
    /// Wireless element customizations data.
    /// </summary>
    public Dictionary<string, WirelessElementUpdateRequestDTO>? WirelessElementCustomizations { get; set; }
    /// <summary>
    /// Wireless interface customizations data.
    /// </summary>
    public Dictionary<string, WirelessInterfaceUpdateRequestDTO>? WirelessInterfaceCustomizations { get; set; }
    /// <summary>
    /// Network interface customizations data.
    /// </summary>
    public Dictionary<string, NetworkInterfaceUpdateRequestDTO>? NetworkInterfaceCustomizations { get; set; }
}
