namespace Allanor.WaveManager.Shared.DTO.Users;

/// <summary>
/// Data transfer object returned after refreshing user access token
/// </summary>
public class UserRefreshTokenResponseDTO
{
    /// <summary>
    /// When false, ErrorMessage explains why and the token fields carry no usable values.
    /// </summary>
    public required bool IsRefreshed { get; set; }
    public string? ErrorMessage { get; set; }
    /// <summary>
    /// Only meaningful when IsRefreshed is true.
    /// </summary>
    public string AccessToken { get; set; }
    public DateTime AccessTokenExpirationDateTime_Utc { get; set; }
    public required string RefreshToken { get; set; }
    public bool IsPasswordExpired { get; set; }
}
