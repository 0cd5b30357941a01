/*
 * Carries one issued token value with its user and expiry time.
 */
namespace Allanor.WaveManager.Server.Services.AuthenticationServices
{
    public class JwtData
    {
        public string UserId { get; set; }
        public string Value { get; set; }
        public System.DateTime ExpirationTime { get; set; }
    }
}
