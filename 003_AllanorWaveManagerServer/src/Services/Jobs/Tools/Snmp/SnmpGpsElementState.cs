/*
 * Snapshot of one GPS element: its index, type and names on the product, when the reading was
 * produced and received, and the position and motion values reported.
 */
using SnmpSharpNet;
using System.Runtime.CompilerServices;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpGpsElementState
{
    public int Index { get; set; }
    public EElementType Type { get; set; }
    public string? Name { get; set; }
    public string? Label { get; set; }
    /// <summary>
    /// Production time may be absent; reception time is a value type and holds DateTime.MinValue if
    /// never set.
    /// </summary>
    public DateTime? ProductionDateTime_Utc { get; set; }
    public DateTime ReceptionDateTime_Utc { get; set; }
    public int Status { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
    public double Speed { get; set; }
    public double CourseDirection { get; set; }
    public double Dimension { get; set; }
}
