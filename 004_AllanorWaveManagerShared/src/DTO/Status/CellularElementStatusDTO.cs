/*
 * Carries one cellular element's state at a UTC production time: active SIM, identity strings,
 * signal readings and data count. The readings are nullable, so a value that was never read stays
 * null rather than zero.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Status;

public class CellularElementStatusDTO
{
    public required int CellularElementId { get; set; }
    public required DateTime ProductionDateTime_Utc { get; set; }
    public required ECurrentSim CurrentSim { get; set; }
    /// <summary>
    /// Unlike the other strings, Operator has no default, so it stays null unless it is set.
    /// </summary>
    public string Operator { get; set; }
    public string IMEI { get; set; } = string.Empty;
    public string CellularModel { get; set; } = string.Empty;
    public string MacAddress { get; set; } = string.Empty;
    public int? Signal_dBm { get; set; }
    public int? RSRP_dBm { get; set; }
    public int? RSRQ_dB { get; set; }
    public int? SINR_dB { get; set; }
    public ulong? DataCount { get; set; }
    public ERegisterState RegisterState { get; set; }
    public ESimSwitchMode SimSwitchMode { get; set; }
}
