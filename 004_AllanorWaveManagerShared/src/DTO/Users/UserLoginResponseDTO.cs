/*
 * Returns a login outcome: success flag, error text, an access token with its UTC expiry, a
 * refresh token, and a password-expired flag that is false unless set.
 */
using Microsoft.AspNetCore.Authorization;
using System;

namespace Allanor.WaveManager.Shared.DTO.Users
{
    public class UserLoginResponseDTO
    {
        public string UserName { get; set; }
        public bool IsLoginSucceed { get; set; }
        public string ErrorMessage { get; set; }
        public string AccessToken { get; set; }
        public DateTime AccessTokenExpirationDateTime_Utc { get; set; }
        public string RefreshToken { get; set; }
        public bool IsPasswordExpired { get; set; } = false;
    }
}
