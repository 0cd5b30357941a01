namespace Allanor.WaveManager.Shared.DTO.Files;

/// <summary>
/// Response DTO for user-initiated file downloads that require remote fetching
/// </summary>
public class DownloadFileResponseDTO
{
    /// <summary>
    /// Database ID of the file (ZebraAppFile, ReferenceConfiguration, or OperationalSoftwareFile)
    /// </summary>
    public int Id { get; set; }
    
    /// <summary>
    /// Whether the file was already available locally
    /// If true, the file was already downloaded and is ready for direct browser download
    /// </summary>
    public bool IsAvailable { get; set; }
    
    /// <summary>
    /// Presigned URL for downloading the file from the remote server
    /// Only populated when IsAvailable is false and a remote fetch was required
    /// URL expires after the configured timeout
    /// </summary>
    public string? PresignedUrl { get; set; }
    
    /// <summary>
    /// Error message if the remote server is unavailable or the file doesn't exist
    /// Only populated when IsAvailable is false and the fetch failed
    /// </summary>
    public string? ErrorMessage { get; set; }
}
