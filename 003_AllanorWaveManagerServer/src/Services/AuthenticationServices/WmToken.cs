using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.Server.Services.AuthenticationServices
{
    /// <summary>
    /// The access and refresh tokens issued together at login.
    /// </summary>
    public class WmToken
    {
        public JwtData AccessToken { get; set; }
        public JwtData RefreshToken { get; set; }
    }
}
