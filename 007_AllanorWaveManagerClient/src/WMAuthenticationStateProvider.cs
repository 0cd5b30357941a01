using Allanor.WaveManager.Client.Services.Tools;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text.Json;

namespace Allanor.WaveManager.Client
{
    /// <summary>
    /// Custom authentication state provider for managing user authentication in the Wave Manager client application.
    /// This provider work with a JWT token stored in local storage to determine the authentication state of the user.
    /// </summary>
    /// <remarks>The provider is used to manage user authentication state based on JWT tokens. It retrieves the authentication state,
    /// checks token expiration, and notifies the system of authentication state changes.</remarks>
    public class WMAuthenticationStateProvider : AuthenticationStateProvider
    {
        #region Fields

        /// <summary>
        /// Service for managing local storage operations, such as storing and retrieving the JWT token.
        /// </summary>
        private LocalStoreService _localStoreService;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="WMAuthenticationStateProvider"/> class with the specified local storage
        /// service.
        /// </summary>
        /// <param name="localStoreService">The LocalStoreService to use for local storage operations (parameter of Di).</param>
        public WMAuthenticationStateProvider(LocalStoreService localStoreService)
        {
            _localStoreService = localStoreService;
        }

        /// <summary>
        /// Get the authentication state of the user asynchronously. 
        /// use a JWT token stored in local storage to determine the authentication state. 
        /// </summary>
        /// <returns>A task that represents the asynchronous operation, containing the authentication state of the user.</returns>
        /// <remarks>This method retrieves the JWT token from local storage. If the token is missing or expired, the user is considered unauthenticated.
        /// otherwise, the user is considered authenticated with claims parsed from the token.</remarks>
        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            try
            {
                // A null, empty or whitespace token means signed out; nothing is cleared in that
                // case.
                var jwtToken = await _localStoreService.GetAccessTokenAsync();
                if (string.IsNullOrWhiteSpace(jwtToken))
                {
                    return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
                }
                // ReadJwtToken only decodes the token; the signature is not checked here, so
                // claims come straight from the stored string.
                var tokenHandler= new JwtSecurityTokenHandler();
                var token = tokenHandler.ReadJwtToken(jwtToken);

                // ValidTo is in UTC, so it is compared with UtcNow; a token with no exp claim
                // reads as DateTime.MinValue and is treated as expired.
                if (token.ValidTo < DateTime.UtcNow)
                {
                    // An expired token is wiped from storage so later calls take the empty-token
                    // path instead of decoding it again.
                    await _localStoreService.ClearAsync();
                    return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
                }
                
                // The "jwt" authentication type is what makes IsAuthenticated true; an identity
                // without one counts as anonymous.
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(ParseClaimsFromJwt(jwtToken), "jwt")));
            }
            catch (Exception ex)
            {
                // Any failure here, such as a malformed token or a storage error, yields an
                // anonymous user rather than throwing into the router.
                Console.WriteLine($"Error during getting authentication state, error {ex.Message}");
                return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
            }
        }

        /// <summary>
        /// Reads the current authentication state and notifies the system of the change in authentication state.
        /// </summary>
        public async Task MarkUserAsAuthenticated()
        {
            // The state is computed first and then wrapped in a completed task, so listeners get
            // the already-resolved result.
            var authState = Task.FromResult(await GetAuthenticationStateAsync());
            NotifyAuthenticationStateChanged(authState);
        }

        /// <summary>
        /// Notifies the system that the user is no longer authenticated.
        /// </summary>
        public async Task MarkUserAsLoggedOut()
        {
            // Storage is not touched here; the stored token stays unless it is cleared elsewhere.
            var authState = Task.FromResult(new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity())));
            NotifyAuthenticationStateChanged(authState);
        }

        /// <summary>
        /// Parses the claims from a JWT token string.
        /// JWT tokens handle roles attribute with Microsoft roles format as JSON array string );
        /// this function handle the two cases and build the role claim(s) accordingly.
        /// Works with JWT token with one role and JWT tokens with multiple roles.
        /// </summary>
        /// <param name="jwt">The JWT token string.</param>
        /// <returns>An enumerable of claims extracted from the JWT token.</returns>
        IEnumerable<Claim> ParseClaimsFromJwt(string jwt)
        {
            var claims = new List<Claim>();
            // The payload is the second of the three dot-separated JWT segments; a string with no
            // dot throws, which the caller catches.
            string payload = jwt.Split('.')[1];
            var jsonBytes = ParseBase64WithoutPadding(payload);
            var keyValuePairs = JsonSerializer.Deserialize<Dictionary<string, object>>(jsonBytes);

            // Roles appear as a JsonElement that holds either a single string or an array,
            // depending on how many roles the token carries.
            keyValuePairs.TryGetValue(ClaimTypes.Role, out var rolesObj);
            if (rolesObj != null)
            {
                // A JSON array gives one role claim per entry, so role checks match each role on
                // its own, not the array text.
                if (rolesObj.ToString().Trim().StartsWith("["))
                {
                    var parsedRoles = JsonSerializer.Deserialize<string[]>(rolesObj.ToString());

                    foreach (var parsedRole in parsedRoles)
                    {
                        claims.Add(new Claim(ClaimTypes.Role, parsedRole));
                    }
                }
                else
                {
                    claims.Add(new Claim(ClaimTypes.Role, rolesObj.ToString()));
                }

                // The role entry is removed so the generic pass below does not add the raw array
                // text as another claim.
                keyValuePairs.Remove(ClaimTypes.Role);
            }

            // Other values become strings through ToString, so nested objects or arrays stay as
            // their raw JSON text.
            claims.AddRange(keyValuePairs.Select(kvp => new Claim(kvp.Key, kvp.Value.ToString())));

            return claims;
        }

        /// <summary>
        /// Converts a Base64-encoded string that may not include padding into a byte array.
        /// </summary>
        /// <remarks>Base64 strings are usually padded so that their length is a multiple of four characters, using the '='
        /// character. Some implementations omit this padding, making the string unsuitable for direct conversion. This
        /// method automatically adds the necessary padding before decoding the string, enabling interoperability with
        /// systems that use unpadded Base64. URL-safe characters ('-' and '_') are mapped back to standard Base64.</remarks>
        /// <param name="base64">The Base64-encoded string to convert. The string may omit padding characters ('='). The length of the string
        /// must be a multiple of four characters after padding is applied.</param>
        /// <returns>An array of bytes that is the result of decoding the specified Base64 string.</returns>
        private byte[] ParseBase64WithoutPadding(string base64)
        {
            // JWT segments use base64url; '-' and '_' map back to '+' and '/' before standard
            // decoding.
            base64 = base64.Replace('-', '+').Replace('_', '/');
            // A remainder of 1 is not valid base64 and is left for FromBase64String to reject. For
            // example, a length of 10 gives a remainder of 2 and gets "==".
            switch (base64.Length % 4)
            {
                case 2: base64 += "=="; break;
                case 3: base64 += "="; break;
            }
            return Convert.FromBase64String(base64);
        }
    }
}
