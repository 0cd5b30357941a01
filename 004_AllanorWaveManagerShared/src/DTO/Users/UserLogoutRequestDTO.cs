/*
 * Pairs a username with a refresh token for logout.
 */
namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserLogoutRequestDTO
    {
        public string UserName { get; set; }
        public string RefreshToken { get; set; }
    }
}
