using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using AccessPolicies = Allanor.WaveManager.Shared.Policies.Policies;

namespace Allanor.WaveManager.Server.Controllers
{
    /// <summary>
    /// Controller responsible for handling all requests related to <see cref="IdentityUser"/> entities.
    /// Handles Registration, Authentication, Email Confirmation, Password Changes and Role assignment.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class UserController : ControllerBase
    {
        #region Variables

        /// <summary>
        /// Instance of the Business Logic service.
        /// </summary>
        private readonly UserBL _userBL;

        #endregion

        #region Constructors

        /// <summary>
        /// Used for dependency injection of required services.
        /// </summary>
        /// <param name="userBL"> service responsible for Users business logic. </param>
        public UserController(
            UserBL userBL)
        {
            _userBL = userBL;
        }

        #endregion

        #region GET User status controller

        #region Create
        /// <summary>
        /// Creates the user status containing the organizations, roles and user active states.
        /// </summary>
        /// <returns>
        /// <see cref="UserStatusResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the <see cref="UserStatusResponseDTO"/> created.
        /// </response>
        [HttpGet("status")]
        public async Task<UserStatusResponseDTO> CreateUserStatus()
        {
            // Neither this action nor the class carries [Authorize] or [AllowAnonymous], so who
            // may call it is decided only by the application's default authorization setup.
            // GetUserStatus receives nothing from this controller, neither user data nor claims.
            var userStatus = await _userBL.GetUserStatus();
            return userStatus;
        }
        #endregion

        #endregion

        #region GET Http Methods

        #region Read

        /// <summary>
        /// Reads the detailed information of all User registers.
        /// </summary>
        /// <returns>
        /// An IEnumerable of all <see cref="UserDTO"/> stored in the Db.
        /// </returns>
        /// <response code="200">
        /// Returns the IEnumerable of all <see cref="UserDTO"/> stored in the Db.
        /// </response>
        [HttpGet]
        [Authorize(Policy = nameof(AccessPolicies.IsViewer))]
        public async Task<IEnumerable<UserDTO>> GetAllUserDTOsAsync()
        {
            var userDTOs = await _userBL.GetAllUserDTOsAsync();

            return userDTOs;
        }

        /// <summary>
        /// Gets the detailed information of an User Db register with an specific UserName.
        /// </summary>
        /// <param name="username">UserName of the User register to find.</param>
        /// <returns>
        /// The found <see cref="UserDTO"/> or Http.NotFound if no register was found with the specified UserName.
        /// </returns>
        /// <response code="200">
        /// Returns the found <see cref="UserDTO"/>.
        /// </response>
        /// <response code="404">
        /// Http.NotFound if no register was found with the specified UserName.
        /// </response>
        [HttpGet("{username}")]
        [Authorize(Policy = nameof(AccessPolicies.IsViewer))]
        public async Task<IActionResult> GetUserDTOAsync(string username)
        {
            var userDTO = await _userBL.GetUserDTOAsync(username);

            // A null from the business layer means no user has that name, and it becomes 404.
            return userDTO == null ? NotFound() : Ok(userDTO);
        }
        #endregion

        #endregion

        #region POST Http Methods

        #region Create

        /// <summary>
        /// Register an Organization-User. This a specific type of user that can register additional users with specific roles.
        /// </summary>
        /// <param name="userRegisterRequestDTO">
        /// <see cref="UserRegisterRequestDTO"/>. 
        /// Container for all required parameters. 
        /// </param>
        /// <returns>
        /// <see cref="CreateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the <see cref="CreateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPost("register/organization")]
        [AllowAnonymous]
        public async Task<CreateOperationResponseDTO> CreateOrganizationUserAsync(UserRegisterRequestDTO userRegisterRequestDTO)
        {
            // Organization registration is open to anonymous callers. Adding users under an
            // organization goes through register/associated, which requires the administrator
            // policy.
            var responseDTO = await _userBL.CreateOrganizationUserAsync(userRegisterRequestDTO);

            return responseDTO;
        }

        /// <summary>
        /// Register a basic User. This is a specific type of user that can request from a specific organization.
        /// If the organization does not exist, the basic user cannot be created.
        /// </summary>
        /// <param name="userRegisterRequestDTO">
        /// <see cref="UserRegisterRequestDTO"/>. 
        /// Container for all required parameters. 
        /// </param>
        /// <returns>
        /// <see cref="CreateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the <see cref="CreateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPost("register/associated")]
        [Authorize(Policy = nameof(AccessPolicies.IsAdministrator))]
        public async Task<CreateOperationResponseDTO> CreateUserAsync(UserRegisterRequestDTO userRegisterRequestDTO)
        {
            // This requires the administrator policy even though it takes the same
            // UserRegisterRequestDTO as the anonymous organization registration.
            var responseDTO = await _userBL.CreateUserAsync(userRegisterRequestDTO);

            return responseDTO;
        }

        /// <summary>
        /// Attempts to log into an user account using an email and Password.
        /// </summary>
        /// <param name="userLoginRequestDTO">
        /// <see cref="UserLoginRequestDTO"/>
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UserLoginResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the <see cref="UserLoginResponseDTO"/> containing the user claims, access and refresh JWT security token.
        /// </response>
        [HttpPost("login")]
        [AllowAnonymous]
        public async Task<UserLoginResponseDTO> LoginAsync(UserLoginRequestDTO userLoginRequestDTO)
        {
            // Login has to be anonymous because the caller holds no token yet. The response is
            // what carries the access and refresh tokens.
            var loginResponseDTO = await _userBL.LoginAsync(userLoginRequestDTO);

            return loginResponseDTO;
        }

        /// <summary>
        /// Attempts to log out an user account using its name (login).
        /// This is intended to be the main way to close the control panel web app as it terminates SignalR sessions.
        /// </summary>
        /// <param name="userLogoutRequestDTO">
        /// <see cref="UserLogoutRequestDTO"/>
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UserLogoutResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the <see cref="UserLogoutResponseDTO"/> containing the user logout operation success status.
        /// </response>
        [HttpPost("logout")]
        [Authorize(Policy = nameof(AccessPolicies.IsViewer))]
        public async Task<UserLogoutResponseDTO> LogoutAsync(UserLogoutRequestDTO userLogoutRequestDTO)
        {
            // The account to log out is named inside the request DTO rather than taken from the
            // caller's claims, although the viewer policy still requires a valid token.
            var logoutResponseDTO = await _userBL.LogoutAsync(userLogoutRequestDTO);

            return logoutResponseDTO;
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates the basic data of an user.
        /// </summary>
        /// <param name="basicUserDataUpdateRequestDTO">
        /// <see cref="BasicUserDataUpdateRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("basicData")]
        [Authorize(Policy = nameof(AccessPolicies.IsViewer))]
        public async Task<UpdateOperationResponseDTO> UpdateBasicUserDataAsync(BasicUserDataUpdateRequestDTO basicUserDataUpdateRequestDTO)
        {
            // The user name handed over is always the caller's Name claim, never a value from the
            // request. If the claim is absent, Convert.ToString passes null through unchanged.
            var userName = Convert.ToString(User.FindFirstValue(ClaimTypes.Name));

            var responseDTO = await _userBL.UpdateBasicUserDataAsync(userName, basicUserDataUpdateRequestDTO);

            return responseDTO;
        }

        /// <summary>
        /// Updates all the data of an user.
        /// </summary>
        /// <param name="advancedUserDataUpdateRequestDTO">
        /// <see cref="AdvancedUserDataUpdateRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("advancedData")]
        [Authorize(Policy = nameof(AccessPolicies.IsAdministrator))]
        public async Task<UpdateOperationResponseDTO> UpdateAdvancedUserDataAsync(AdvancedUserDataUpdateRequestDTO advancedUserDataUpdateRequestDTO)
        {
            // The claim is looked up by the literal type "AssociatedClientIdClaim", so it has to
            // match exactly the type used where the token's claims are issued; a token without it
            // yields null. The client id comes from the caller's own claims, never from the
            // request DTO.
            var assossiatedClientId = Convert.ToString(User.FindFirstValue("AssociatedClientIdClaim"));

            var responseDTO = await _userBL.UpdateAdvancedUserDataAsync(advancedUserDataUpdateRequestDTO, assossiatedClientId);

            return responseDTO;
        }
        #endregion

        #region Update Password

        /// <summary>
        /// Updates an User Password with another.
        /// </summary>
        /// <param name="userPasswordUpdateRequest">
        /// <see cref="UserPasswordUpdateRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("updatePassword")]
        [AllowAnonymous]
        public async Task<UpdateOperationResponseDTO> UpdateUserPasswordAsync(UserPasswordUpdateRequestDTO userPasswordUpdateRequest)
        {
            // This action is anonymous and reads no claim, so the request DTO alone identifies the
            // account whose password changes.
            var responseDTO = await _userBL.UpdateUserPasswordAsync(userPasswordUpdateRequest);

            return responseDTO;
        }

        /// <summary>
        /// Reset a User Password without requiring the current Password. As this is an administrator privilege.
        /// </summary>
        /// <param name="userPasswordResetRequest">
        /// <see cref="UserPasswordResetRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("admin/resetPassword")]
        [Authorize(Policy = nameof(AccessPolicies.IsAdministrator))]
        public async Task<UpdateOperationResponseDTO> ResetUserPasswordByAdminAsync(UserPasswordResetRequestDTO userPasswordResetRequest)
        {
            var assossiatedClientId = Convert.ToString(User.FindFirstValue("AssociatedClientIdClaim"));

            // The flag true selects the administrator path, which needs no current password, and
            // the administrator's client id from the claim is passed with it. The anonymous
            // token-based reset below calls the same method with false.
            var responseDTO = await _userBL.ResetUserPasswordAsync(userPasswordResetRequest, true, assossiatedClientId);

            return responseDTO;
        }
        #endregion

        #region Email Confirmation 

        /// <summary>
        /// Confirms the email of an User account.
        /// </summary>
        /// <param name="userEmailConfirmationRequestDTO">
        /// <see cref="UserConfirmationRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("confirmEmail")]
        [AllowAnonymous]
        public async Task<UpdateOperationResponseDTO> ConfirmEmailAsync(UserConfirmationRequestDTO userEmailConfirmationRequestDTO)
        {
            // Only UserName and Token from the DTO are passed on, and no caller identity is read.
            var responseDTO = await _userBL.ConfirmEmailAsync(userEmailConfirmationRequestDTO.UserName, userEmailConfirmationRequestDTO.Token);

            return responseDTO;
        }

        /// <summary>
        /// Confirms the organization User. The confirmation is done by a super administrator.
        /// </summary>
        /// <param name="userActivationRequestDTO">
        /// <see cref="UserConfirmationRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("activate")]
        [AllowAnonymous]
        public async Task<UpdateOperationResponseDTO> ActivateOrganizationAsync(UserConfirmationRequestDTO userActivationRequestDTO)
        {
            // Activation shares UserConfirmationRequestDTO with email confirmation and is also
            // anonymous. Only UserName and Token reach the business layer.
            var responseDTO = await _userBL.ActivateOrganizationAsync(userActivationRequestDTO.UserName, userActivationRequestDTO.Token);

            return responseDTO;
        }

        /// <summary>
        /// Reset a User Password with only a token as the user is no longer required to know their password.
        /// </summary>
        /// <param name="userPasswordResetRequest">
        /// <see cref="UserPasswordResetRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("resetPassword")]
        [AllowAnonymous]
        public async Task<UpdateOperationResponseDTO> ResetUserPasswordByTokenAsync(UserPasswordResetRequestDTO userPasswordResetRequest)
        {
            // This is the same business method as the administrator reset, called with false and
            // an empty client id, because an anonymous caller has no claims to read.
            var responseDTO = await _userBL.ResetUserPasswordAsync(userPasswordResetRequest, false, "");
            return responseDTO;
        }

        /// <summary>
        /// Sends a reset password link containing a token to the user email.
        /// </summary>
        /// <param name="userResetPasswordLinkRequestDTO">
        /// <see cref="UserResetPasswordLinkRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("resetPasswordLink")]
        [AllowAnonymous]
        public async Task<UpdateOperationResponseDTO> SendUserResetPasswordLinkAsync(UserResetPasswordLinkRequestDTO userResetPasswordLinkRequestDTO)
        {
            // This action is anonymous, so the request DTO alone names the account the link is
            // sent for.
            var responseDTO = await _userBL.SendUserResetPasswordLinkAsync(userResetPasswordLinkRequestDTO);
            return responseDTO;
        }
        #endregion

        #region Lockout
        /// <summary>
        /// Updates User Account Lockouts.
        /// </summary>
        /// <param name="userLockoutRequest">
        /// <see cref="UserLockoutRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UpdateMultipleOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UpdateMultipleOperationResponseDTO"/> containing the objects id and success.
        /// </response>
        [HttpPut("lockout")]
        [Authorize(Policy = nameof(AccessPolicies.IsAdministrator))]
        public async Task<UpdateMultipleOperationResponseDTO> UpdateUserLockoutsAsync(UserLockoutRequestDTO userLockoutRequest)
        {
            // The administrator's client id is read the same way as in the advanced data update. A
            // token without the claim yields null.
            var assossiatedClientId = Convert.ToString(User.FindFirstValue("AssociatedClientIdClaim"));

            var responseDTO = await _userBL.UpdateUserLockoutsAsync(userLockoutRequest, assossiatedClientId);
            return responseDTO;
        }
        #endregion

        #endregion

        #region Refresh Token Methods
        /// <summary>
        /// Refreshes the user acess token using the refresh token.
        /// </summary>
        /// <param name="userRefreshTokenRequest">
        /// <see cref="UserRefreshTokenRequestDTO"/>.
        /// Container for all required parameters.
        /// </param>
        /// <returns>
        /// <see cref="UserRefreshTokenResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns <see cref="UserRefreshTokenResponseDTO"/> containing the new access and refresh JWT tokens.
        /// </response>
        [HttpPost("refreshToken")]
        public async Task<UserRefreshTokenResponseDTO> RefreshTokenAsync(UserRefreshTokenRequestDTO userRefreshTokenRequest)
        {
            // Like the status action, this one has no authorization attribute, so it follows the
            // application's default policy. Everything the business layer needs comes from the
            // request body, since no claim is read here.
            var responseDTO = await _userBL.RefreshTokenAsync(userRefreshTokenRequest);
            return responseDTO;
        }
        #endregion

        #region Delete Http Methods
        /// <summary>
        /// Deletes incompatible user accounts.
        /// </summary>
        /// <returns>
        /// <see cref="DeleteOperationResponseDTO"/>
        /// </returns>
        /// <response code="200">
        /// Returns the generated <see cref="DeleteOperationResponseDTO"/>.
        /// </response>
        [HttpDelete("DeleteIncompatible")]
        public DeleteOperationResponseDTO DeleteIncompatibleUsers()
        {
            // This action has no authorization attribute and no input. The business layer alone
            // decides which accounts count as incompatible, and the call runs synchronously.
            return _userBL.DeleteIncompatibleUsers();
        }
        #endregion
    }
}
