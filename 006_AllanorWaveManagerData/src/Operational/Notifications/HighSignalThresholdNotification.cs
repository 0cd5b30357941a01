/*
 * Builds the high-signal alarm message from the product's serial and name and the setting's dBm
 * threshold.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    [EAlarmType(Type = EAlarmType.HighSignalThreshold)]
    public class HighSignalThresholdNotification : BaseNotification
    {
        public override string GetDescription()
        {
            StringBuilder messageBuilder = new StringBuilder();
            // With threshold -40 and TriggeredIn_M 5 the text ends "-40 dBm for more than 5
            // minutes". At 0 or less the duration clause is dropped.
            messageBuilder.AppendLine($"The product {Product?.SerialNumber} - {(!string.IsNullOrEmpty(Product?.Hostname) ? Product?.Hostname : Product?.Id)} has reached the high signal " +
                $"threshold of {AlarmSetting.ThresholdValue} dBm {(AlarmSetting.TriggeredIn_M > 0 ? $"for more than {AlarmSetting.TriggeredIn_M} minutes" : string.Empty)}");

            return $"{messageBuilder}";
        }
    }
}
