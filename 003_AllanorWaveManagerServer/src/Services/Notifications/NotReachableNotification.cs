/*
 * Notification for the NotReachable alarm type, tagged through the attribute. Its description
 * quotes the alarm setting's delay in minutes when one is set.
 */
using System.Text;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Notifications
{
    [EAlarmType(Type = EAlarmType.NotReachable)]
    public class NotReachableNotification : BaseNotification
    {

        public override string GetSpecificDescription()
        {
            StringBuilder sbDescription = new StringBuilder();
            // Only a positive TriggeredIn_M is quoted; 5 gives "Product is not reachable for more
            // than 5 minutes". A value of 0 or less falls back to "Product unreachable".
            if (AlarmSetting.TriggeredIn_M > 0)
            {
                sbDescription.AppendLine($"Product is not reachable for more than {AlarmSetting.TriggeredIn_M} minutes");
            }
            else
            {
                sbDescription.AppendLine("Product unreachable");
            }
            return $"{sbDescription}";
        }

        public override string GetTitle()
        {
            // The title suffix is "(Unreachable)". The serial or id part is chosen as in the other
            // notifications.
            return $"{Product.FirmwareName} - {Product.IPAddress}" +
                   $"{(!string.IsNullOrWhiteSpace(Product.SerialNumber) ? "(SN." + Product.SerialNumber + ")" : "(ID." + Product.Id + ")")} " +
                   $"({"Unreachable"})";
        }
    }
}
