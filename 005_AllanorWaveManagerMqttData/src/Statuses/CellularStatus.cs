/*
 * Cellular modem status for one physical interface: active SIM and switch mode, registration
 * state, operator, device identifiers and radio readings. The four radio readings are nullable
 * longs, so a missing value stays null rather than zero.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class CellularStatus : BaseStatus
    {
        #region Properties
        public string? PhysicalInterfaceName { get; set; }
        public ECurrentSim CurrentSim { get; set; }
        public long? Signal_dBm { get; set; }
        public long? RSRP_dBm { get; set; }
        public long? RSRQ_dB { get; set; }
        public long? SINR_dB { get; set; }
        public ulong DataCount { get; set; }
        public ERegisterState RegisterState { get; set; }
        public ESimSwitchMode SimSwitchMode { get; set; }
        public string? Operator { get; set; }
        public string? IMEI { get; set; }
        public string? CellularModel {  get; set; }
        public string? MACAddress { get; set; }
        #endregion
    }
}
