/*
 * Notification for the NewProduct alarm type, tagged through the attribute. It adds a fixed "New
 * Product" line to the base description.
 */
using System.Text;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Notifications
{
    [EAlarmType(Type = EAlarmType.NewProduct)]
    public class NewProductNotification : BaseNotification
    {
        public override string GetSpecificDescription()
        {
            StringBuilder sbDescription = new StringBuilder();
            sbDescription.AppendLine("New Product");

            return $"{sbDescription}";
        }

        public override string GetTitle()
        {
            // The title uses the serial when it has non-whitespace text, otherwise the product id,
            // followed by "(New Product)".
            return $"{Product.FirmwareName} - {Product.IPAddress}" +
                   $"{(!string.IsNullOrWhiteSpace(Product.SerialNumber) ? "(SN." + Product.SerialNumber + ")" : "(ID." + Product.Id + ")")} " +
                   $"({"New Product"})";
        }
    }
}
