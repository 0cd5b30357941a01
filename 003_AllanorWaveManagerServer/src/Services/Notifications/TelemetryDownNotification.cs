/*
 * Notification for the TelemetryDown alarm type, tagged through the attribute. Its description
 * quotes the alarm setting's delay in minutes when one is set.
 */
using System.Text;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Notifications
{
    [EAlarmType(Type = EAlarmType.TelemetryDown)]
    public class TelemetryDownNotification : BaseNotification
    {
        public override string GetSpecificDescription()
        {
            StringBuilder sbDescription = new StringBuilder();
            // Only a positive TriggeredIn_M is quoted; 10 gives "Product telemetry is down for
            // more than 10 minutes". A value of 0 or less falls back to "Product telemetry down".
            if (AlarmSetting.TriggeredIn_M > 0)
            {
                sbDescription.AppendLine($"Product telemetry is down for more than {AlarmSetting.TriggeredIn_M} minutes");
            }
            else
            {
                sbDescription.AppendLine("Product telemetry down");
            }
            return $"{sbDescription}";
        }

        public override string GetTitle()
        {
            // The title suffix is "(Telemetry down)". The serial is used when it has
            // non-whitespace text, otherwise the product id.
            return $"{Product.FirmwareName} - {Product.IPAddress}" +
                   $"{(!string.IsNullOrWhiteSpace(Product.SerialNumber) ? "(SN." + Product.SerialNumber + ")" : "(ID." + Product.Id + ")")} " +
                   $"({"Telemetry down"})" ;
        }
    }
}
