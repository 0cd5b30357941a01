/*
 * Base for alarm notifications. A subclass supplies the title and the alarm-specific lines. This
 * class holds the product, alarm setting, optional function id and timestamps, builds the full
 * description, and compares notifications by product, alarm setting and function.
 */
using System;
using System.Text;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Notifications
{
    public abstract class BaseNotification : IEquatable<BaseNotification>
    {
        public abstract string GetTitle();

        public abstract string GetSpecificDescription();

        public Product           Product { get; set; }
        public AlarmSetting      AlarmSetting { get; set; }
        public int? FunctionId { get; set; }
        public DateTime          CreationDateTime_Utc { get; set; }
        public DateTime          TriggerDateTime_Utc { get; set; }

        /// <summary>
        /// Layout: product id, firmware name and IP address lines, then the serial number only when
        /// it is neither "" nor "...". A blank line follows, then the subclass text, another blank
        /// line, and the date and time. Date and time come from the local clock at call time, not
        /// from CreationDateTime_Utc or TriggerDateTime_Utc.
        /// </summary>
        public string GetDescription()
        {
            StringBuilder sbDescription = new StringBuilder();
            sbDescription.Append("Product id" + ": ");
            sbDescription.AppendLine(Product.Id);
            sbDescription.Append("Product name" + ": ");
            sbDescription.AppendLine(Product.FirmwareName);
            sbDescription.Append("Ip address" + ": ");
            sbDescription.AppendLine(Product.IPAddress);
            if (Product.SerialNumber != "" && Product.SerialNumber != "...")
            {
                sbDescription.Append("SerialNumber" + ": ");
                sbDescription.AppendLine(Product.SerialNumber);
            }
            sbDescription.AppendLine(string.Empty);
            sbDescription.Append(GetSpecificDescription());
            sbDescription.AppendLine(string.Empty);
            sbDescription.Append("Date" + " : ");
            sbDescription.AppendLine(DateTime.Now.ToShortDateString());
            sbDescription.Append("Time" + " : ");
            sbDescription.AppendLine(DateTime.Now.ToShortTimeString());

            return $"{sbDescription}";
        }

        public BaseNotification()
        {
            // Each notification is stamped with its creation time in UTC. TriggerDateTime_Utc is
            // not set here.
            CreationDateTime_Utc = DateTime.UtcNow;
        }


        public override bool Equals(object obj)
        {
            return Equals((BaseNotification)obj);
        }

        /// <summary>
        /// Identity is product id, alarm setting id and function id. Concrete type, titles and
        /// timestamps are not compared, so notifications of different subclasses with the same ids
        /// are equal.
        /// </summary>
        public bool Equals(BaseNotification other)
        {
            return (Product.Id == other.Product.Id && AlarmSetting.Id == other.AlarmSetting.Id  &&  FunctionId == other.FunctionId);
        }

        public override int GetHashCode()
        {
            // XOR of the same three parts that Equals compares keeps equal notifications on equal
            // hashes. A null FunctionId contributes 0, like FunctionId 0; the two then share a
            // hash but are not equal.
            return (Product.Id.GetHashCode() ^ AlarmSetting.Id.GetHashCode() ^ FunctionId.GetValueOrDefault());
        }
    }
}
