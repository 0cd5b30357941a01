/*
 * Builds the configuration-change message, naming the product by serial and by hostname, or by Id
 * when the hostname is empty. Unlike the threshold alarms, it reads nothing from AlarmSetting.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    [EAlarmType(Type = EAlarmType.ConfigurationChange)]
    public class ConfigurationChangeNotification : BaseNotification
    {
        public override string GetDescription()
        {
            StringBuilder notificationMessageBuilder = new StringBuilder();
            notificationMessageBuilder.AppendLine($"The configuration of the product {Product?.SerialNumber} - " +
                $"{(!string.IsNullOrEmpty(Product?.Hostname) ? Product?.Hostname : Product?.Id)} has changed");

            return $"{notificationMessageBuilder}";
        } 
    }
}
