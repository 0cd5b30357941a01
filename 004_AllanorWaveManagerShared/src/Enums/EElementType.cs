/*
 * Classifies a product element by kind, from Unknown at 0 (which an unset field takes) through
 * Radio at 7. Each label spells out its member name, such as GNSS for Gnss.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EElementType
{
    [Description("Unknown")]
    Unknown = 0,

    [Description("Ethernet")]
    Ethernet = 1,

    [Description("Wireless")]
    Wireless = 2,

    [Description("Cellular")]
    Cellular = 3,

    [Description("GNSS")]
    Gnss = 4,
    [Description("Network Interface")]
    NetworkInterface = 5,
    [Description("Network Interface Physical Interface")]
    NetworkInterfacePhysicalInterface = 6,
    [Description("Radio")]
    Radio = 7,
}
