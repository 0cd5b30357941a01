/*
 * Client for the server's user endpoints: login, token refresh and logout, lookup by name,
 * registration, profile and password changes, lockout, confirmation and bulk deletion. Login
 * writes the access token, its expiry, the refresh token and the user name to LocalStoreService.
 * Refresh and logout read those values back, so they depend on an earlier successful login.
 * Refresh is the only call made through the client without auth, and it rewrites only the access
 * token and its expiry. Every other method is a single request that reads the response DTO on a
 * success status.
 */
using Allanor.WaveManager.Client.Services.HttpServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Web;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    public class UserService : BaseCachedEnumerableHttpService<UserDTO, UserUpdatedServerSignal, UserUpdatedWebAssemblySignal>
    {
        public static string API_URL { get => "api/user"; }

        /// <summary>
        /// Browser-side store shared by the auth methods: login writes it, refresh reads and partly
        /// rewrites it, and logout only reads it.
        /// </summary>
        private readonly LocalStoreService _localStoreService;

        public UserService(IHttpClientFactory http, SignalManager signalManager, LocalStoreService localStoreService, ILogger<UserService> logger) : base(http, signalManager, logger)
        {
            _localStoreService = localStoreService;
        }

        public override string GetApiUrl() => API_URL;

        /// <summary>
        /// Reads only UserStatus from GetUserStatusAPI, which returns a default-constructed DTO
        /// instead of null on a failure status.
        /// </summary>
        public async Task<EUserStatus> GetUserStatusAsync() => (await GetUserStatusAPI()).UserStatus;
        public async Task<UserStatusResponseDTO?> GetUserStatusAPI()
        {
            var result = await _http.GetClientWithAuth().GetAsync(GetApiUrl() + "/Status");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UserStatusResponseDTO>(); ;
            }

            // The empty DTO lets GetUserStatusAsync read UserStatus after a failed call; the
            // status is then whatever UserStatusResponseDTO defaults to.
            return new UserStatusResponseDTO();
        }


        public async Task<UserLoginResponseDTO?> LoginUserAPI(UserLoginRequestDTO userLoginRequestDTO)
        {
            var client = _http.GetClientWithAuth();
            // The Safe POST result is the only check before the body is read; there is no
            // status-code test, so a rejected login described in the body still reaches the
            // caller.
            var result = await client.PostAsJsonSafeAsync<UserLoginRequestDTO>(GetApiUrl() + "/Login", userLoginRequestDTO);


            if (result != null)
            {
                var r = await result.Content.ReadFromJsonAsync<UserLoginResponseDTO>();

                // Tokens are stored only for a successful login whose password is not expired;
                // with an expired password the response is returned and the store is left as it
                // was.
                if (!r.IsPasswordExpired && r.IsLoginSucceed)
                {
                    await _localStoreService.SetAccessTokenAsync(r.AccessToken);
                    // The UTC expiry is stored as the long from DateTime.ToBinary, which
                    // DateTime.FromBinary turns back into the same value and Kind.
                    await _localStoreService.SetAccessTokenExpirationAsync(r.AccessTokenExpirationDateTime_Utc.ToBinary());
                    await _localStoreService.SetRefreshTokenAsync(r.RefreshToken);
                    // The user name comes from the request, not the response; logout later sends
                    // this stored name.
                    await _localStoreService.SetCurrentUserNameAsync(userLoginRequestDTO.UserName);
                }

                return r;
            }
            else
            {
                // A null response from the Safe POST is turned into a failed login with a fixed
                // message, so callers always get a response object in this case.
                return new UserLoginResponseDTO() { IsLoginSucceed = false, ErrorMessage = "Authentication error." }; 
            }
        }

        public async Task<UserRefreshTokenResponseDTO> RefreshCurrentUserTokenAPI()
        {
            // Both a null and an empty stored refresh token end the call here without any request.
            if (string.IsNullOrEmpty(await _localStoreService.GetRefreshTokenAsync()))
            {
                return new UserRefreshTokenResponseDTO() { IsRefreshed = false, RefreshToken = null, ErrorMessage = "No refresh token found" };
            }

            // Uses the client without auth, so the call goes out without the access token that may
            // be stale; the refresh token in the body is the only credential.
            var client = _http.GetClientWithoutAuth();
            var result = await client.PostAsJsonSafeAsync<UserRefreshTokenRequestDTO>(GetApiUrl() + "/refreshToken", new UserRefreshTokenRequestDTO { RefreshToken = await _localStoreService.GetRefreshTokenAsync() });


            if (result != null && result.IsSuccessStatusCode)
            {
                var r = await result.Content.ReadFromJsonAsync<UserRefreshTokenResponseDTO>();

                // Only the access token and its expiry are rewritten; the stored refresh token and
                // user name stay as login set them.
                if (!r.IsPasswordExpired && r.IsRefreshed)
                {
                    await _localStoreService.SetAccessTokenAsync(r.AccessToken);
                    await _localStoreService.SetAccessTokenExpirationAsync(r.AccessTokenExpirationDateTime_Utc.ToBinary());
                }

                return r;
            }
            else
            {
                // A null response or a failure status both come back as IsRefreshed false with a
                // fixed message.
                return new UserRefreshTokenResponseDTO() { IsRefreshed = false, RefreshToken = null, ErrorMessage = "Refresh token error." };
            }
        }
    
        public async Task<UserLogoutResponseDTO> LogoutCurrentUserAPI()
        {
            var client = _http.GetClientWithAuth();
            // Sends the user name and refresh token stored at login; this method does not clear
            // the store afterwards.
            var result = await client.PostAsJsonSafeAsync<UserLogoutRequestDTO>(GetApiUrl() + "/Logout", new UserLogoutRequestDTO()
                                                                                                            {
                                                                                                                UserName     = await _localStoreService.GetCurrentUserNameAsync(),
                                                                                                                RefreshToken = await _localStoreService.GetRefreshTokenAsync(),
                                                                                                            });


            if (result != null && result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UserLogoutResponseDTO>();
            }
            else
            {
                return new UserLogoutResponseDTO() { IsLogoutSucceed = false, ErrorMessage = "Logout error." };
            }
        }
    
        public async Task<UserDTO?> GetUserByUserNameAPI(string username)
        {
            // The name is URL-encoded before it goes into the path, so "a/b" becomes "a%2fb" and
            // stays a single segment.
            var result = await _http.GetClientWithAuth().GetAsync(GetApiUrl() + $"/{HttpUtility.UrlEncode(username)}");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UserDTO>();
            }

            return null;
        }

        public async Task<CreateOperationResponseDTO> RegisterUserAPI(UserRegisterRequestDTO userRegisterRequestDTO, bool isForClientRegistration = false)
        {
            HttpResponseMessage result = null;
            // The flag picks the route: true posts to "/register/organization", false to
            // "/register/associated"; the body is the same DTO either way.
            if (isForClientRegistration)
            {
                result = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/register/organization", userRegisterRequestDTO);
            }
            else
            {
                result = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/register/associated", userRegisterRequestDTO);
            }

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<CreateOperationResponseDTO>();
            }


            // A failure status returns null instead of a failed CreateOperationResponseDTO.
            return null;
        }

        public async Task<UpdateOperationResponseDTO> UpdateBasicUserDataAPI(BasicUserDataUpdateRequestDTO basicUserDataUpdateRequestDTO)
        {
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<BasicUserDataUpdateRequestDTO>(GetApiUrl() + "/basicData", basicUserDataUpdateRequestDTO);

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }
        public async Task<UpdateOperationResponseDTO> UpdateAdvancedUserDataAPI(AdvancedUserDataUpdateRequestDTO advancedUserDataUpdateRequestDTO)
        {
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<AdvancedUserDataUpdateRequestDTO>(GetApiUrl() + "/advancedData", advancedUserDataUpdateRequestDTO);

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }
        public async Task<UpdateOperationResponseDTO> UpdateUserPasswordAPI(UserPasswordUpdateRequestDTO userPasswordUpdateRequest)
        {
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<UserPasswordUpdateRequestDTO>(GetApiUrl() + "/updatePassword", userPasswordUpdateRequest);

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }

        public async Task<UpdateOperationResponseDTO> ResetUserPasswordAPI(UserPasswordResetRequestDTO userPasswordUpdateRequest, bool isResetByAdministrator)
        {
            HttpResponseMessage result = null;
            // True sends the reset to "/admin/resetPassword", false to "/resetPassword"; both
            // carry the same request DTO.
            if (isResetByAdministrator)
            {
                result = await _http.GetClientWithAuth().PutAsJsonAsync<UserPasswordResetRequestDTO>(GetApiUrl() + "/admin/resetPassword", userPasswordUpdateRequest);
            }
            else
            {
                result = await _http.GetClientWithAuth().PutAsJsonAsync<UserPasswordResetRequestDTO>(GetApiUrl() + "/resetPassword", userPasswordUpdateRequest);
            }

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }

        public async Task<UpdateOperationResponseDTO> SendUserResetPasswordLinkAPI(UserResetPasswordLinkRequestDTO userResetPasswordLinkRequestDTO)
        {
            // Uses PUT rather than POST for the reset-link request, matching the other
            // state-changing calls here.
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<UserResetPasswordLinkRequestDTO>(GetApiUrl() + "/resetPasswordLink", userResetPasswordLinkRequestDTO);

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }

        public async Task<UpdateMultipleOperationResponseDTO> UpdateUserLockoutAPI(UserLockoutRequestDTO userLockoutRequestDTO)
        {
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<UserLockoutRequestDTO>(GetApiUrl() + "/lockout", userLockoutRequestDTO);

            if (result.IsSuccessStatusCode)
            {
                // Unlike the other PUTs, the lockout response is read as
                // UpdateMultipleOperationResponseDTO.
                return await result.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
            }

            return null;
        }

        public async Task<UpdateOperationResponseDTO> ConfirmUserEmailAPI(UserConfirmationRequestDTO userEmailConfirmationRequestDTO)
        {
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<UserConfirmationRequestDTO>(GetApiUrl() + "/confirmEmail", userEmailConfirmationRequestDTO);

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }

        public async Task<UpdateOperationResponseDTO> ActivateUserAPI(UserConfirmationRequestDTO userActivationRequestDTO)
        {
            // Takes the same request DTO type as ConfirmUserEmailAPI; only the route differs.
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<UserConfirmationRequestDTO>(GetApiUrl() + "/activate", userActivationRequestDTO);

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }

        public async Task<DeleteOperationResponseDTO> DeleteIncompatibleUsersAPI()
        {
            // A DELETE with no body or parameters, so the request itself names no users and the
            // server chooses which ones to remove.
            var result = await _http.GetClientWithAuth().DeleteAsync(GetApiUrl() + "/DeleteIncompatible");
            if (result.IsSuccessStatusCode)
                return await result.Content.ReadFromJsonAsync<DeleteOperationResponseDTO>();

            return null;
        }

    }
}
