namespace Allanor.WaveManager.Shared.DTO.Users;

/// <summary>
/// Data transfer object sent to refresh user access token
/// </summary>
public class UserRefreshTokenRequestDTO
{
    /// <summary>
    /// Callers must set this when constructing the object in code; deserialization still fills it
    /// from the body.
    /// </summary>
    public required string RefreshToken { get; set; }
}
