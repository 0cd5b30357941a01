/*
 * Describes one cellular element sample: SIM in use, registration, operator, radio levels and
 * identity strings, with strings defaulting to empty and registration to Unknown.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;

namespace Allanor.WaveManager.Data.Models.Statuses;
public class CellularElementStatus : BaseStatusModel<CellularElementStatus>
{
	#region Properties

	public ECurrentSim CurrentSim { get; set; }
	public ERegisterState RegisterState { get; set; } = ERegisterState.Unknown;
	public string Operator { get; set; } = string.Empty;
	public ESimSwitchMode SimSwitchMode { get; set; }
	public int? Signal_dBm { get; set; }
	public int? RSRP_dBm { get; set; }
	public int? RSRQ_dB { get; set; }
	public int? SINR_dB { get; set; }
	public ulong? DataCount { get; set; }
	public string IMEI { get; set; } = string.Empty;
	public string CellularModel { get; set; } = string.Empty;
	public string MacAddress { get; set; } = string.Empty;

	#endregion

	#region Overrides

	/// <summary>
	/// Equal when SIM, signal, data count, registration, switch mode, operator and identity strings
	/// all match; RSRP_dBm, RSRQ_dB and SINR_dB are not compared, so a change in those alone keeps
	/// the same status. Two nulls compare equal, and strings compare ordinally.
	/// </summary>
	public override bool IsStatusEquals(CellularElementStatus cellularElementStatus)
	{
		return CurrentSim == cellularElementStatus.CurrentSim
			&& Signal_dBm == cellularElementStatus.Signal_dBm
			&& DataCount == cellularElementStatus.DataCount
			&& RegisterState == cellularElementStatus.RegisterState
			&& SimSwitchMode == cellularElementStatus.SimSwitchMode
			&& Operator == cellularElementStatus.Operator
			&& IMEI == cellularElementStatus.IMEI
			&& CellularModel == cellularElementStatus.CellularModel
			&& MacAddress == cellularElementStatus.MacAddress;
	}
	#endregion
}
