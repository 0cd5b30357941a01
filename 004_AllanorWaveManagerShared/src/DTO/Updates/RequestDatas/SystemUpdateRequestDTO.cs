namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Request data DTO for product system update on product.
/// </summary>
public class SystemUpdateRequestDTO : IUpdateRequestData
{
    /// <summary>
    /// Hhostname of product to apply, can be empty.
    /// </summary>
    public string? Hostname { get; set; }
    /// <summary>
    /// Description of product to apply, can be empty.
    /// </summary>
    public string? Description { get; set; }
    /// <summary>
    /// List of ntp server names.
    /// </summary>
    public List<string>? NTPServerNames { get; set; }
    /// <summary>
    /// Port of ntp servers.
    /// </summary>
    public int? NTPServerPort { get; set; }
}
