/*
 * Holds a single chart item kind, 0, labelled with its member name minus the Class suffix.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EGraphicChartItemType
{
    [Description("WirelessInterfaceDTO")]
    WirelessInterfaceDTOClass = 0,
}
