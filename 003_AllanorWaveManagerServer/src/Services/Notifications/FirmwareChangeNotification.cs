/*
 * Notification for the FirmwareChange alarm type, tagged through the attribute. It adds a fixed
 * "Firmware Change" line to the base description.
 */
using System.Text;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Notifications
{
    [EAlarmType(Type = EAlarmType.FirmwareChange)]
    public class FirmwareChangeNotification : BaseNotification
    {
        public override string GetSpecificDescription()
        {
            StringBuilder sbDescription = new StringBuilder();
            sbDescription.AppendLine("Firmware Change");
            return $"{sbDescription}";
        }

        /// <summary>
        /// Same title layout as the other notifications: the serial when it has non-whitespace
        /// text, otherwise the product id, then the "(Firmware Change)" suffix.
        /// </summary>
        public override string GetTitle()
        {
            return $"{Product.FirmwareName} - {Product.IPAddress}" +
                   $"{(!string.IsNullOrWhiteSpace(Product.SerialNumber) ? "(SN." + Product.SerialNumber + ")" : "(ID." + Product.Id + ")")} " +
                   $"({"Firmware Change"})";
        }
    }
}
