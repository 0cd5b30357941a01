namespace Allanor.WaveManager.Shared.DTO.Files;

/// <summary>
/// Class that represents the response containing the file export details.
/// </summary>
public class FileExportResponseDTO
{
    /// <summary>
    /// Get/set the id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set a boolean true if the file is available.
    /// </summary>
    public bool IsAvailable { get; set; }

    /// <summary>
    /// Get/set the presigned url
    /// </summary>
    public string PresignedUrl { get; set; }

    /// <summary>
    /// Get/set the error message.
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Get a file export response with an error.
    /// </summary>
    /// <param name="errorMessage"></param>
    public static FileExportResponseDTO GetErrorResponse(int id, string errorMessage)
    {
        // An error response is never available and has an empty URL, so clients can rely on
        // IsAvailable alone.
        return new FileExportResponseDTO()
        {
            Id = id,
            IsAvailable = false,
            PresignedUrl = string.Empty,
            ErrorMessage = errorMessage,
        };
    }
}
