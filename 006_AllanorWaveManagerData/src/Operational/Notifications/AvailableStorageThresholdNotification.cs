/*
 * Builds the message for the available-storage alarm. It names the product by serial number and by
 * hostname, or by Id when the hostname is null or empty, and quotes the alarm's threshold as a
 * percentage.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    [EAlarmType(Type = EAlarmType.AvailableStorageThreshold)]
    public class AvailableStorageThresholdNotification : BaseNotification
    {
        public override string GetDescription()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine($"The available storage space for the product {Product?.SerialNumber} - " +
                $"{(!string.IsNullOrEmpty(Product?.Hostname) ? Product?.Hostname : Product?.Id)} has fallen below the " +
                $"threshold of {AlarmSetting.ThresholdValue} %. Please manage stored product data to prevent storage " +
                $"limitations and maintain efficiency.");

            return $"{messageBuilder}";
        }
    }
}
