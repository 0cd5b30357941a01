using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// Alarm rule scoped by ProductId or GroupId. Both are nullable, so a rule can also carry
    /// neither.
    /// </summary>
    public class AlarmSettingDTO
    {
        #region Properties

        /// <summary>
        /// Setting unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Product (WAVE) unique identifier if the setting is attached to a specific product
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Inventory group unique identifier if the setting is attached to a specific inventory group
        /// </summary>
        public int? GroupId { get; set; }
        /// <summary>
        /// Alarm type (Status, Battery levet, etc.)
        /// </summary>
        public EAlarmType Type { get; set; }
        /// <summary>
        /// Is the alarm enabled for the impacted device (product or group) ?
        /// </summary>
        public bool IsEnabled { get; set; }
        /// <summary>
        /// For the 'Product.Status' alarm type, specifies the duration (minutes) in inactivity mode before triggering the alarm (if no product status
        /// is reported by it during this duration timeout). 
        /// Not applicable for other alarm types.
        /// </summary>
        public int? TriggeredIn_M { get; set; }
        /// <summary>
        /// Alarm threshold value (percentage, temperature in celsius, current consumption in ampere, etc.)
        /// </summary>
        public int? ThresholdValue { get; set; }
        #endregion
    }
}
