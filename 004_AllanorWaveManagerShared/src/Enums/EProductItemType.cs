/*
 * Classifies the items of a product, from Unknown at 0 through NetworkInterfacePhysicalInterface
 * at 8. The numbers differ from EElementType for like-named kinds: NetworkInterface is 6 here and
 * 5 there. A direct numeric cast between the two enums therefore lands on a different member.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EProductItemType
{
    [Description("Unknown")]
    Unknown = 0,

    [Description("Ethernet")]
    EthernetElement = 1,

    [Description("Wireless Interface")]
    WirelessInterface = 2,

    [Description("Cellular Element")]
    CellularElement = 3,

    [Description("Wireless Element")]
    WirelessElement = 4,

    [Description("GNSS Element")]
    GnssElement = 5,

    [Description("Network Interface")]
    NetworkInterface = 6,
    [Description("Element")]
    Element = 7,
    [Description("Network Interface Physical Interface")]
    NetworkInterfacePhysicalInterface = 8,
}
