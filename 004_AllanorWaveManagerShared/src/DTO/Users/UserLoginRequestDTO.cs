/*
 * Carries login credentials and a remember-me choice that defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserLoginRequestDTO
    {
        private string? _email;
        [Required(ErrorMessage = "Email address is required")]
        [EmailAddress(ErrorMessage = "Please enter a valid email address")]
        public string? UserName { get => _email;  set => _email = (value == "") ? null : value; }
        [Required(ErrorMessage = "Please enter the user password")]
        public string Password { get; set; }
        public bool RememberMe { get; set; } = false;
    }
}
