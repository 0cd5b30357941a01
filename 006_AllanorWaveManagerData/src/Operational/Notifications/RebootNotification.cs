/*
 * Builds the reboot message, naming the product by serial number and by hostname, falling back to
 * Id when the hostname is null or empty.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    [EAlarmType(Type = EAlarmType.Reboot)]
    public class RebootNotification : BaseNotification
    {
        public override string GetDescription()
        {
            StringBuilder notificationMessageBuilder = new StringBuilder();
            notificationMessageBuilder.AppendLine($"The product {Product?.SerialNumber} - {(!string.IsNullOrEmpty(Product?.Hostname) ? Product?.Hostname : Product?.Id)} has rebooted");

            return $"{notificationMessageBuilder}";
        }
    }
}
