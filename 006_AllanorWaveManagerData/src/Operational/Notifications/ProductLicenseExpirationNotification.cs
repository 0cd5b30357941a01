/*
 * Builds the per-product license-expiry message, naming the product by serial and by hostname or
 * Id and quoting the setting's threshold in days. It differs from the low-license-duration text by
 * naming the product.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    [EAlarmType(Type = EAlarmType.ProductLicenseExpiration)]
    public class ProductLicenseExpirationNotification : BaseNotification
    {
        public override string GetDescription()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine($"The remaining license term for the product {Product?.SerialNumber} - " +
                $"{(!string.IsNullOrEmpty(Product?.Hostname) ? Product?.Hostname : Product?.Id)} has fallen below the threshold of {AlarmSetting.ThresholdValue} day(s). " +
                $"Please renew the product license promptly to ensure uninterrupted service");

            return $"{messageBuilder}";
        }
    }
}
