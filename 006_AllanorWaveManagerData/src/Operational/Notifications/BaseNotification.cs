/*
 * Serves as the base for alarm notifications: each subclass writes its own GetDescription, while
 * the base builds the title, a dated detailed description and an equality rule from the same
 * Product and AlarmSetting. AlarmSetting is read without null checks, so it must be assigned
 * before any of these run.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Shared.Extensions;
using System.Text;

namespace Allanor.WaveManager.Data.Operational.Notifications
{
    public abstract class BaseNotification : IEquatable<BaseNotification>
    {
        public Product Product { get; set; } = null!;

        public AlarmSetting AlarmSetting { get; set; } = null!;

        public int? WirelessInterfaceId { get; set; }

        public DateTime CreationDateTime_Utc { get; set; }

        public DateTime TriggerDateTime_Utc { get; set; }

        public BaseNotification()
        {
            CreationDateTime_Utc = DateTime.UtcNow;
        }

        public string GetTitle()
        {
            // For a type text T, serial S1 and an empty hostname with Id 7, the result is "T- S1 -
            // 7". With no Product it is just T.
            string title = AlarmSetting.Type.GetDescription();
            if (Product != null)
                title += "- " + Product.SerialNumber + " - " + (!string.IsNullOrEmpty(Product.Hostname) ? Product.Hostname : Product.Id);

            return title;
        }

        public abstract string GetDescription();

        public string GetDetailledDescription()
        {
            StringBuilder detailledDescriptionBuilder = new StringBuilder();
            detailledDescriptionBuilder.Append($"Description : {GetDescription()}");
            detailledDescriptionBuilder.AppendLine();
            // Date and time come from the local clock when this method runs, not from the UTC
            // creation or trigger fields.
            detailledDescriptionBuilder.Append($"Date : {DateTime.Now.ToShortDateString()}");
            detailledDescriptionBuilder.AppendLine();
            detailledDescriptionBuilder.Append($"Time : {DateTime.Now.ToShortTimeString()}");

            return $"{detailledDescriptionBuilder}";
        }

        public bool Equals(BaseNotification? other)
        {
            // Identity is the product Id, alarm setting Id and wireless interface, so two
            // notifications of the same alarm on the same product and interface count as equal
            // whatever their times.
            return Product?.Id == other?.Product?.Id && 
                AlarmSetting.Id == other?.AlarmSetting.Id && 
                WirelessInterfaceId == other?.WirelessInterfaceId;
        }
    }
}
