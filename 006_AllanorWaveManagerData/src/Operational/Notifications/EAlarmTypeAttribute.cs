/*
 * Tags each notification class with the alarm type it reports.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    public class EAlarmTypeAttribute : Attribute
    {
        public EAlarmType Type { get; set; }
    }
}
