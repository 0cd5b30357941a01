/*
 * Builds the low-signal alarm message, the mirror of the high-signal one: serial, hostname or Id,
 * the dBm threshold, and a minutes clause only when TriggeredIn_M is positive.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    [EAlarmType(Type = EAlarmType.LowSignalThreshold)]
    public class LowSignalThresholdNotification : BaseNotification
    {
        public override string GetDescription()
        {
            StringBuilder messageBuilder = new StringBuilder();
            // For TriggeredIn_M 0 the string ends after "dBm " with a trailing space, followed by
            // the line break from AppendLine.
            messageBuilder.AppendLine($"The product {Product?.SerialNumber} - {(!string.IsNullOrEmpty(Product?.Hostname) ? Product?.Hostname : Product?.Id)} has reached the low signal threshold of {AlarmSetting.ThresholdValue} dBm " +
                $"{(AlarmSetting.TriggeredIn_M > 0 ? $"for more than {AlarmSetting.TriggeredIn_M} minutes" : string.Empty)}");

            return $"{messageBuilder}";
        }
    }
}
