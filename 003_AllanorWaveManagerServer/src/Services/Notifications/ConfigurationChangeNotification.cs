/*
 * Notification for the ConfigurationChange alarm type. The attribute lets that type be read from
 * the class. The description line and the title suffix are fixed text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Notifications
{
    [EAlarmType(Type = EAlarmType.ConfigurationChange)]
    public class ConfigurationChangeNotification : BaseNotification
    {
        public override string GetSpecificDescription()
        {
            StringBuilder sbDescription = new StringBuilder();
            sbDescription.AppendLine("Configuration Change");

            return $"{sbDescription}";
        }

        /// <summary>
        /// The title reads FirmwareName - IPAddress(SN.serial) (Configuration Change). It uses
        /// ID.productId instead of the serial when the serial is null, empty or whitespace, and it
        /// has no space before the first parenthesis.
        /// </summary>
        public override string GetTitle()
        {
            return $"{Product.FirmwareName} - {Product.IPAddress}" +
                   $"{(!string.IsNullOrWhiteSpace(Product.SerialNumber) ? "(SN." + Product.SerialNumber + ")" : "(ID." + Product.Id + ")")} " +
                   $"({"Configuration Change"})";
        }
    }
}
