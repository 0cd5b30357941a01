using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Users;

/// <summary>
/// Data transfer object returned to give user status
/// </summary>
public class UserStatusResponseDTO
{
    /// <summary>
    /// Returned as the enum value, so adding or reordering EUserStatus members changes what clients
    /// receive.
    /// </summary>
    public EUserStatus UserStatus { get; set; }
}
