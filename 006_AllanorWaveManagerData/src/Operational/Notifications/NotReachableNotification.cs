/*
 * Builds the not-reachable message for a product. It adds "for more than N minutes" only when the
 * setting's TriggeredIn_M is above 0, so N = 10 reads "for more than 10 minutes".
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    [EAlarmType(Type = EAlarmType.NotReachable)]
    public class NotReachableNotification : BaseNotification
    {
        public override string GetDescription()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine($"The product {Product?.SerialNumber} - {(!string.IsNullOrEmpty(Product?.Hostname) ? Product?.Hostname : Product?.Id)} is not reachable " +
                $"{(AlarmSetting.TriggeredIn_M > 0 ? $"for more than {AlarmSetting.TriggeredIn_M} minutes" : string.Empty)}");

            return $"{messageBuilder}";
        }
    }
}
