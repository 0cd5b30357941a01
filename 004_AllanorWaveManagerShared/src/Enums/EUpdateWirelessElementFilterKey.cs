/*
 * Lists the fields a wireless element update filter can test, numbered 1 to 9. The first five
 * match EUpdateNetworkInterfaceFilterKey by name and number; the rest are radio settings.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;
public enum EUpdateWirelessElementFilterKey
{
    [Description("Id")]
    Id = 1,

    [Description("State")]
    State = 2,

    [Description("ProductId")]
    ProductId = 3,

    [Description("Name")]
    Name = 4,

    [Description("Label")]
    Label = 5,

    [Description("Band")]

    Band = 6,

    [Description("WiFi Mode")]
    WiFiMode = 7,

    [Description("Channel Width")]
    ChannelWidth = 8,

    [Description("Primary Channel")]
    PrimaryChannel = 9
}
