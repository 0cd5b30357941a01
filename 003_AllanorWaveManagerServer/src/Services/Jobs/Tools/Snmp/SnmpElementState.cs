/*
 * Describes one element's state as settable properties. It matches the interface part of
 * SnmpCellularElementState, but has channel and mode instead of cellular fields.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

//************************************************************************************
public class SnmpElementState
{
    public int Index { get; set; }
    public EElementType Type { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    public int? Status { get; set; }
    /// <summary>
    /// Nullable, so a channel or mode that was never assigned stays null instead of 0.
    /// </summary>
    public int? Channel { get; set; }
    public int? Mode { get; set; }
    public decimal? Rate { get; set; }
    public string MACAddress { get; set; }
    public int? Mtu { get; set; }
    public int? InterfaceIndex { get; set; }
}
