/*
 * System clock status: clock state, synchronization method, system time in UTC and uptime, each
 * nullable when not reported.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class SystemStatus : BaseStatus
    {
        public EHorlogeState? HorlogeState { get; set; }
        public EHorlogeSynchronizationMethod? HorlogeSynchronizationMethod { get; set; }
        public DateTime? SystemDateTime_Utc { get; set; }
        public long? SystemUpTime_S { get; set; }
    }
}
