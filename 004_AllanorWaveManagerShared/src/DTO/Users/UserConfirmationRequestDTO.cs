/*
 * Carries a username and an optional token; validation requires only the username.
 */
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserConfirmationRequestDTO
    {
        [Required(ErrorMessage = "Please enter the username (email)")]
        public string UserName { get; set; }
        public string? Token { get; set; }
    }
}
