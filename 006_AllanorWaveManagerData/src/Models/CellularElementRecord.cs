/*
 * Maps one stored snapshot of a cellular element's readings to its own table, tied back to the
 * element through CellularElementId.
 */
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models;

[Table("CellularElementRecord")]
public class CellularElementRecord : BaseProductBigDataModel
{
    public ECurrentSim CurrentSim { get; set; }


    /// <summary>
    /// IMEI, CellularModel and MacAddress start as empty strings, while Operator has no initializer
    /// and so is null until set.
    /// </summary>
    public string IMEI { get; set; } = string.Empty;


    /// <summary>
    /// The four radio readings are nullable, so a missing measurement stays null instead of
    /// becoming 0.
    /// </summary>
    public int? Signal_dBm { get; set; }


    public int? RSRP_dBm { get; set; }


    public int? RSRQ_dB { get; set; }


    public int? SINR_dB { get; set; }


    public string CellularModel { get; set; } = string.Empty;


    public string MacAddress { get; set; } = string.Empty;


    /// <summary>
    /// DataCount is also nullable, and being unsigned it cannot hold a negative count.
    /// </summary>
    public ulong? DataCount { get; set; }


    public ERegisterState RegisterState { get; set; }


    public ESimSwitchMode SimSwitchMode { get; set; }


    public string Operator { get; set; }


    /// <summary>
    /// CellularElement.Id
    /// </summary>
    public int CellularElementId { get; set; }
}
