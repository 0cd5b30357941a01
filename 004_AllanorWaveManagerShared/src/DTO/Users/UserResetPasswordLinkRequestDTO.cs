using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Users;

/// <summary>
/// Data transfer object used for the user password reset request
/// </summary>
public class UserResetPasswordLinkRequestDTO
{
    /// <summary>
    /// Only the username is sent; the reset link goes to that account.
    /// </summary>
    [Required(ErrorMessage = "Please enter the username (email)")]
    public string UserName { get; set; }
}
