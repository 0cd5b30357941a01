/*
 * Carries one cellular element's state as plain settable properties. It has the interface fields
 * also found in SnmpElementState, plus modem, SIM and serving-cell values. It holds data only and
 * has no logic.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

//************************************************************************************
public class SnmpCellularElementState
{
    public int Index { get; set; }
    public EElementType Type { get; set; }
    public string Name { get; set; }
    public string Label { get; set; }
    /// <summary>
    /// Nullable numbers stay null until assigned, so an unset value can be told apart from zero.
    /// </summary>
    public int? Status { get; set; }
    public decimal? Rate { get; set; }
    public string MACAddress { get; set; }
    public int? Mtu { get; set; }
    public int? InterfaceIndex { get; set; }

    /// <summary>
    /// Apart from SimSelected, these values are strings, so nothing here parses or range-checks
    /// them.
    /// </summary>
    public string Imei { get; set; }
    public string Model { get; set; }
    public int? SimSelected { get; set; }
    public string SimState { get; set; }
    public string SimImsi { get; set; }
    public string AttachMode { get; set; }
    public string Operator { get; set; }
    public string Mcc { get; set; }
    public string Mnc { get; set; }
    public string BaseLac { get; set; }
    public string BaseCid { get; set; }
    public string RegistrationClass { get; set; }
    public string AccessTech { get; set; }
    public string BandName { get; set; }
    public string Arfcn { get; set; }
}
