namespace Allanor.WaveManager.Shared.DTO.Notifications;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// This class defines an error notification
/// </summary>
public class NotificationDTO
{
    /// <summary>
    /// Get/set the unique id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get the product id
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Get the wireless interface id, it may be null in case of product notifications.
    /// </summary>
    public int? WirelessInterfaceId { get; set; }

    /// <summary>
    /// Get/set the alarm type.
    /// </summary>
    public EAlarmType AlarmType { get; set; }

    /// <summary>
    /// Get/set the description
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Indicate if the notification is closed.
    /// </summary>
    public bool IsClosed { get; set; }

    /// <summary>
    /// Get/set the creation date and time (UTC) (ISO 8601 format)
    /// </summary>
    public DateTime CreationDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the trigger date and time (UTC) (ISO 8601 format)
    /// </summary>
    public DateTime? TriggerDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the occurrences number.
    /// </summary>
    public int OccurrencesNumber { get; set; }
}
