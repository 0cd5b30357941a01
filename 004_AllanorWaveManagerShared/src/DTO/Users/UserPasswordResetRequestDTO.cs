/*
 * Carries a password reset: username, new password, its confirmation and an optional token.
 */
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserPasswordResetRequestDTO
    {
        [Required(ErrorMessage = "Please enter the username (email)")]
        public string UserName { get; set; }
        [Required(ErrorMessage = "Please enter the new password")]
        [DataType(DataType.Password)]
        public string NewPassword { get; set; }
        [Required(ErrorMessage = "Please confirm the new password")]
        [DataType(DataType.Password)]
        [Compare("NewPassword", ErrorMessage = "The password field confirmation does not match")]
        public string ConfirmNewPassword { get; set; }
        public string? Token { get; set; }
    }
}
