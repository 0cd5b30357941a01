/*
 * Snapshot of one function's state on a product, used by function listings, single-state results
 * and current-association lists.
 */
using SnmpSharpNet;
using System.Runtime.CompilerServices;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpFunctionState
{
    /// <summary>
    /// Production time is nullable, while ReceptionDateTime_Utc is a value type and holds
    /// DateTime.MinValue if never assigned.
    /// </summary>
    public DateTime? ProductionDateTime_Utc { get; set; }
    public DateTime ReceptionDateTime_Utc { get; set; }
    public int Index { get; set; }
    public ETypeRole Role { get; set; } 
    public string? Ssid { get; set; } 
    public string? BSsid { get; set; } 
    public int? Channel { get; set; } 
    public string? Name { get; set; } 
    public EFunctionSecurity Security { get; set; }
    public EWifiBandType Band { get; set; } 
    public int AssociationsNumber { get; set; } 
    public int Signal_dBm { get; set; } 
    public int SignalPrct { get; set; } 
    /// <summary>
    /// Defaults to null explicitly, so an interface index that was never set is told apart from
    /// index 0.
    /// </summary>
    public int? InterfaceIndex { get; set; } = null;
    public bool IsIsolatingAP { get; set; }
    public bool IsConnected { get; set; }
    public string MACAddress { get; set; }

    /// <summary>
    /// Indicates Security field '1' : OPEN,'2': WEP, '3' : PSK, '4' : EAP
    /// </summary>
    public int SecurityMode { get; internal set; }
    
    /// <summary>
    /// Indicates Status field  '1' : DISABLED, '2' : ENABLED
    /// </summary>
    public int Enable { get; internal set; }
    
    /// <summary>
    /// Indicates Band field '0' : 802.11a, '1' : 802.11b/g, '2' : 802.11b/g/n
    /// </summary>
    public int EltPhy { get; internal set; }

}
