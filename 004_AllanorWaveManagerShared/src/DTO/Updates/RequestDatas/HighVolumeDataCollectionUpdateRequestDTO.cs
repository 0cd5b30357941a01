using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Class defining high volume data collection setting values to apply.
/// </summary>
public class HighVolumeDataCollectionUpdateRequestDTO: IUpdateRequestData
{
    /// <summary>
    /// Data type concerned.
    /// </summary>
    public EHighVolumeDataType DataType { get; set; }
    /// <summary>
    /// Collection state to apply.
    /// In case sates is On, data are collected until duration ends.
    /// </summary>
    public EState State { get; set; }
    /// <summary>
    /// Duration in hour for collection state ON.
    /// The default is 24 hours.
    /// </summary>
    public int? Duration_H { get; set; }
    /// <summary>
    /// The expected object type depends on high data type value.
    /// </summary>
    public object? Options { get; set; }
}

/// <summary>
/// Class defining roaming data collection options
/// </summary>
public class RoamingCollectionOptionsDTO
{
    /// <summary>
    /// Number of maximal top access points to keep.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("MaximumTopAccessPoints")]
    public int? MaximumTopAccessPoints { get; set; }
}

/// <summary>
/// Class defining syslog data collection options
/// </summary>
public class SyslogCollectionOptionsDTO
{
    /// <summary>
    /// Minimum severity level to collect.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("MinimumSeverityLevel")]
    public ESyslogSeverityLevel? MinimumSeverityLevel { get; set; }
}
