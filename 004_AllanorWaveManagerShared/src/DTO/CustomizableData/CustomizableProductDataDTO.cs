/*
 * Gathers the editable parts of one product: system settings plus lists of wireless elements,
 * wireless interfaces and network interfaces.
 */
namespace Allanor.WaveManager.Shared.DTO.CustomizableData;

public class CustomizableProductDataDTO

{
    public CustomizableSystemDataDTO CustomizableSystemData { get; set; }
    public List<CustomizableWirelessElementDataDTO> CustomizableWirelessElements { get; set; }
    public List<CustomizableWirelessInterfaceDataDTO> CustomizableWirelessInterfaces { get; set; }
    public List<CustomizableNetworkInterfaceDataDTO> CustomizableNetworkInterfaces { get; set; }
}
