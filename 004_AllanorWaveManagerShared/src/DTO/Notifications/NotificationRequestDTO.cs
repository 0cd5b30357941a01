namespace Allanor.WaveManager.Shared.DTO.Notifications;

/// <summary>
/// This class represents a filter description.
/// </summary>
public class FilterRequestDTO
{
    /// <summary>
    /// Get/set the name of the filtered property.
    /// </summary>
    public string PropertyName { get; set; }

    /// <summary>
    /// Get/set the value of the filter.
    /// </summary>
    public string Value { get; set; }
}

/// <summary>
/// Class that represents a notification request.
/// </summary>
public class NotificationRequestDTO
{
    /// <summary>
    /// Get/set the filtering tags.
    /// </summary>
    public FilterRequestDTO[] FilterTags { get; set; }

    /// <summary>
    /// Get/set the request url.
    /// </summary>
    public string RequestUrl { get; set; }
}
