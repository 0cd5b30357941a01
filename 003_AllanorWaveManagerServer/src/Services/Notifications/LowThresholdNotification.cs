/*
 * Notification for the LowThreshold alarm type, tagged through the attribute. Its description
 * names the threshold in dBm when one is set.
 */
using System.Text;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Notifications
{
    [EAlarmType(Type = EAlarmType.LowThreshold)]
    public class LowThresholdNotification : BaseNotification
    {
        public override string GetSpecificDescription()
        {
            StringBuilder sbDescription = new StringBuilder();
            // A value of 0 is treated as no threshold and yields the generic "Low Threshold" line.
            // For example, -30 gives "Product has reached the low threshold of -30 dBm".
            if (AlarmSetting.ThresholdValue_dBm != 0)
            {
                sbDescription.AppendLine($"Product has reached the low threshold of {AlarmSetting.ThresholdValue_dBm} dBm");
            }
            else
            {
                sbDescription.AppendLine("Low Threshold");
            }
            return $"{sbDescription}";
        }

        public override string GetTitle()
        {
            // The title ends with "(Low Threshold)". The serial or id part is chosen as in the
            // other notifications.
            return $"{Product.FirmwareName} - {Product.IPAddress}" +
                   $"{(!string.IsNullOrWhiteSpace(Product.SerialNumber) ? "(SN." + Product.SerialNumber + ")" : "(ID." + Product.Id + ")")} " +
                   $"({"Low Threshold"})";
        }
    }
}
