/*
 * Reports whether a user's logout succeeded, with an error text field.
 */
namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserLogoutResponseDTO
    {
        public string UserName { get; set; }
        public bool IsLogoutSucceed { get; set; }
        public string ErrorMessage { get; set; }
    }
}
