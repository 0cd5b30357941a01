using System;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Notifications
{
    /// <summary>
    /// Attribute to associate notification type enum to a notification class.
    /// Usefull to retrieve notification object type hidden behing a notification base class.
    /// </summary>
    public class EAlarmTypeAttribute : System.Attribute
    {
        /// <summary>
        /// The alarm type the tagged notification class stands for.
        /// </summary>
        public EAlarmType Type { get; set; }
    }
}
