/*
 * Lists the fields a wireless interface update filter can test, numbered 1 to 9. Unlike the other
 * filter keys, ProductId is 2 and Name is 3, and there is no State, so key numbers are not shared
 * across the three enums.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;
public enum EUpdateWirelessInterfaceFilterKey
{
    [Description("Id")]
    Id = 1,

    [Description("ProductId")]
    ProductId = 2,

    [Description("Name")]
    Name = 3,

    [Description("Wireless Element Name")]
    WirelessElementName = 4,

    [Description("Role")]
    Role = 5,

    [Description("Ssid")]
    Ssid = 6,

    [Description("SecurityMode")]
    SecurityMode = 7,

    [Description("Wireless Element Label")]
    WirelessElementLabel = 8,
    [Description("Element Label")]
    ElementLabel = 9,
}
