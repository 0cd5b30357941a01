/*
 * Builds the low-license-duration message from the setting's day threshold alone. Product is never
 * read, so the text is the same for every product.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    [EAlarmType(Type = EAlarmType.LowLicenseDuration)]
    public class LowLicenseDurationNotification : BaseNotification
    {
        public override string GetDescription()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine($"The remaining license term has fallen below the threshold of {AlarmSetting.ThresholdValue} day(s). " +
            $"Immediate action is required to extend the license to prevent service interruptions");

            return $"{messageBuilder}";
        }
    }
}
