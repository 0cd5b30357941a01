/*
 * Carries the username and token for an email confirmation request; only the username is
 * validated.
 */
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserEmailConfirmationRequestDTO
    {
        [Required(ErrorMessage = "Please enter the username (email)")]
        public string UserName { get; set; }
        /// <summary>
        /// Has no validation attribute, so a request without a token still passes validation.
        /// </summary>
        public string Token { get; set; }
    }
}
