/*
 * Builds a pair of signed JWTs for a user. The access token carries the user id, names, associated
 * client id and role. The refresh token carries only the user id and a random id. Each is signed
 * with HMAC-SHA256 under its own launch-setting key. Lifetimes in minutes are read once from the
 * current AccountSetting through a new service scope and cached until HandleAccountSettingChanges
 * clears them, so a changed setting applies from the next token issued. The static key getters are
 * also used by the bearer validation and by RefreshTokenValidator, which keeps signing and
 * checking on the same keys.
 */
using System.Security.Claims;
using System.Text;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Allanor.WaveManager.Server.Services.AuthenticationServices
{
    /// <summary>
    /// Issues the signed access and refresh tokens; their lifetimes come from the account setting.
    /// </summary>
    public class JwtService
    {
        public const string ASSOCIATED_CLIENT_ID_CLAIM = "AssociatedClientIdClaim";

        /// <summary>
        /// The account setting service is resolved from a fresh scope on each load, so this class
        /// holds only the factory.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private readonly ILogger<JwtService> _logger;
        /// <summary>
        /// Minutes. The value is null until LoadTokenExpirations reads the account setting, and
        /// null again after HandleAccountSettingChanges.
        /// </summary>
        private int? _accessTokenExpiration_M;
        private int? _refreshTokenExpiration_M;

        public JwtService(IServiceScopeFactory serviceScopeFactory, ILogger<JwtService> logger)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _logger = logger;
        }

        /// <summary>
        /// A new key is built from the UTF-8 bytes of the secret on each call. HMAC-SHA256 signing
        /// needs a key of at least 256 bits, so the secret needs at least 32 UTF-8 bytes.
        /// </summary>
        public static SymmetricSecurityKey GetAccessSecurityKey() => new SymmetricSecurityKey(Encoding.UTF8.GetBytes(LaunchSettingService.GetJwtAccessSecretKey()));
        public static SymmetricSecurityKey GetRefreshSecurityKey() => new SymmetricSecurityKey(Encoding.UTF8.GetBytes(LaunchSettingService.GetJwtRefreshSecretKey()));

        /// <summary>
        /// Forgets the cached token lifetimes; the next token reads the account setting again.
        /// </summary>
        public void HandleAccountSettingChanges()
        {
            _accessTokenExpiration_M = null;
            _refreshTokenExpiration_M = null;
        }

        public WmToken GenerateWmTokenConfiguration(string userId, string userName, string lastName, string firstName, string associatedClientId, string role)
        {
            // This must run before the expiration fields are read below, because the
            // null-forgiving operators there rely on it having filled both.
            LoadTokenExpirations();
            DateTime utcNow = DateTime.UtcNow;
            // A null name, client id or role becomes an empty claim value, since Claim rejects a
            // null value. userId is not coalesced, so it must not be null.
            List<Claim> claims = new List<Claim>
            {
                new Claim(ClaimTypes.NameIdentifier, userId),
                new Claim(ClaimTypes.Name, userName ?? string.Empty),
                new Claim(ClaimTypes.Surname, lastName ?? string.Empty),
                new Claim(ClaimTypes.GivenName, firstName ?? string.Empty),
                new Claim(ASSOCIATED_CLIENT_ID_CLAIM, associatedClientId ?? string.Empty),
                new Claim(ClaimTypes.Role, role ?? string.Empty)
            };
            // Both expirations count from the same utcNow. For example, with 15 and 1440 minutes
            // set, a pair issued at 10:00 UTC expires at 10:15 for access and at 10:00 the next
            // day for refresh.
            DateTime accessExpiration = utcNow.AddMinutes(_accessTokenExpiration_M!.Value);
            DateTime refreshExpiration = utcNow.AddMinutes(_refreshTokenExpiration_M!.Value);
            return new WmToken
            {
                AccessToken = new JwtData
                {
                    UserId = userId,
                    Value = CreateToken(claims, accessExpiration, GetAccessSecurityKey()),
                    ExpirationTime_Utc = accessExpiration,
                    Type = EJwtType.Access
                },
                RefreshToken = new JwtData
                {
                    UserId = userId,
                    // A random id keeps two refresh tokens issued in the same second apart.
                    Value = CreateToken(new List<Claim> { new Claim(ClaimTypes.NameIdentifier, userId), new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString()) }, refreshExpiration, GetRefreshSecurityKey()),
                    ExpirationTime_Utc = refreshExpiration,
                    Type = EJwtType.Refresh
                }
            };
        }

        /// <summary>
        /// NotBefore is the creation time. Because the validators allow zero clock skew, the
        /// validating clock must not lag the issuing one.
        /// </summary>
        private static string CreateToken(IEnumerable<Claim> claims, DateTime expiration_Utc, SymmetricSecurityKey key)
        {
            return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(claims),
                NotBefore = DateTime.UtcNow,
                Expires = expiration_Utc,
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
            });
        }

        private void LoadTokenExpirations()
        {
            // The load is skipped only when both values are present. Otherwise both are reread
            // together.
            if (_accessTokenExpiration_M.HasValue && _refreshTokenExpiration_M.HasValue)
                return;
            using IServiceScope scope = _serviceScopeFactory.CreateScope();
            // The scope and its services are disposed when the method returns, and only the two
            // integers outlive it.
            AccountSetting accountSetting = scope.ServiceProvider.GetRequiredService<AccountSettingBL>().GetCurrentSetting();
            _accessTokenExpiration_M = accountSetting.AccessTokenExpiration_M;
            _refreshTokenExpiration_M = accountSetting.RefreshTokenExpiration_M;
            _logger.LogDebug($"Token lifetimes: access {_accessTokenExpiration_M} min, refresh {_refreshTokenExpiration_M} min");
        }
    }
}
