/*
 * Groups a product's editable system, element and interface models as built by
 * CustomizableModelFactory.CreateCustomizableProductData. Each list is nullable: null means the
 * source collection was missing, while an empty list means the collection existed but held no
 * matching entries.
 */
namespace Allanor.WaveManager.Data.Models.CustomizableData
{
    public class CustomizableProductData
    {
        public CustomizableSystemData? CustomizableSystemData { get; set; } = default!;
        public List<CustomizableElementData>? CustomizableElements { get; set; } = default!;
        public List<CustomizableWirelessElementData>? CustomizableWirelessElements { get; set; } = default!;
        public List<CustomizableCellularElementData>? CustomizableCellularElements { get; set; } = default!;
        public List<CustomizableGnssElementData>? CustomizableGnssElements { get; set; } = default!;

        public List<CustomizableNetworkInterfaceData>? CustomizableNetworkInterfaces { get; set; } = default!;
        public List<CustomizableWirelessInterfaceData>? CustomizableWirelessInterfaces { get; set; } = default!;


    }
}
