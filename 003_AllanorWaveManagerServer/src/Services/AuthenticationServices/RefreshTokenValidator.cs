/*
 * Checks a refresh token string against the refresh signing key and its expiry, with no clock skew
 * and no issuer or audience check, and answers true or false. Null or empty input gives false
 * without parsing. A malformed token or an access token signed with the other key also gives
 * false, since ValidateTokenAsync reports errors in its result.
 */
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace Allanor.WaveManager.Server.Services.AuthenticationServices
{
    /// <summary>
    /// Checks that a refresh token carries the refresh key signature and has not expired.
    /// </summary>
    public static class RefreshTokenValidator
    {
        public static bool IsRefreshTokenValid(string refreshToken)
        {
            if (string.IsNullOrEmpty(refreshToken))
                return false;
            TokenValidationResult result = new JsonWebTokenHandler().ValidateTokenAsync(refreshToken, new TokenValidationParameters
            {
                ValidateIssuerSigningKey = true,
                IssuerSigningKey = JwtService.GetRefreshSecurityKey(),
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = true,
                ClockSkew = TimeSpan.Zero
            }).GetAwaiter().GetResult();
            return result.IsValid;
        }
    }
}
