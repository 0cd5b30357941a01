using AutoMapper;
using Microsoft.AspNetCore.Identity;
using k8s;
using k8s.Models;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.EmailServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.K8sServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Server.Services.AuthenticationServices;
using Allanor.WaveManager.Server.Services.AuthenticationServices.PasswordHashers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.WebUtilities;
using System.Net.Mail;
using System.Text;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Business logic for users; the base constructor receives the application context, mapper,
    /// logger and localizer that the methods below use as _applicationContext, _mapper, _logger and
    /// _localize.
    /// </summary>
    public class UserBL : BaseWmServerBL
    {

        #region Members

        /// <summary>
        /// Identity user manager. SetUserPasswordHasher reassigns its password options and
        /// PasswordHasher, so those settings stay on this instance for any later call that uses it.
        /// </summary>
        private readonly UserManager<User> _userManager;
        /// <summary>
        /// Repository used directly for JwtData refresh-token rows, for counting users created
        /// today and for deleting users outside the user manager.
        /// </summary>
        protected readonly IUserRepository _repository;
        /// <summary>
        /// Sign-in manager used only by CanUserSignInAsync, which sets lockout options and the
        /// password hasher on its UserManager before each sign-in attempt.
        /// </summary>
        private readonly SignInManager<User> _signInManager;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        /// <summary>
        /// Deployment mode switch: AreAdvancedUsedFeaturesAllowed turns on the email confirmation,
        /// activation and reset-link flows and the extra login checks; AreMultiOrganisationsAllowed
        /// gates PrepareOrganizationRessources.
        /// </summary>
        private readonly IDeploymentManager _deploymentManager;
        private readonly JwtService _jwtService;
        private readonly IEmailService _emailService;
        /// <summary>
        /// Source of the current AccountSetting; the methods call GetCurrentSetting each time
        /// instead of caching, so setting changes apply from the next call.
        /// </summary>
        private readonly AccountSettingBL _accountSettingBL;
        /// <summary>
        /// Kubernetes namespace in which organization resources are created; read once when the
        /// instance is built and reused by every resource creation.
        /// </summary>
        private readonly string _k8sNamespace;

        #endregion

        #region Constructors

        public UserBL
        (
            ApplicationContext applicationContext,
            IMapper mapper,
            ILogger<UserBL> logger,
            IStringLocalizer<UserBL> localize,
            UserManager<User> userManager,
            SignInManager<User> signInManager,
            IUserRepository repository,
            IInterServiceSignalClient interServiceSignalClient,
            IDeploymentManager deploymentManager,
            JwtService jwtService,
            IEmailService emailService,
            AccountSettingBL accountSettingBL
        )
        : base(applicationContext, mapper, logger, localize)
        {
            _userManager = userManager;
            _signInManager = signInManager;
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
            _deploymentManager = deploymentManager;
            _jwtService = jwtService;
            _emailService = emailService;
            _accountSettingBL = accountSettingBL;
            // The namespace is fixed for the lifetime of this instance, so a changed launch
            // setting only takes effect on a newly constructed UserBL.
            _k8sNamespace = LaunchSettingService.GetK8sNamespace();
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Returns the description text of the user's role, which is what the rest of this class
        /// compares against (for example EUserRole.Administrator.GetDescription()). A null user is
        /// treated as a guest.
        /// </summary>
        public async Task<string> GetUserRoleAsync(User wmUser)
        {
            if(wmUser is null)
                return EUserRole.Guest.GetDescription();
            IList<string> roles = await _userManager.GetRolesAsync(wmUser);
            // Only the first role counts: a user in two roles reports the first one the manager
            // returns, and a user with no role at all gets the Guest description as the default
            // value of FirstOrDefault.
            return roles.FirstOrDefault(EUserRole.Guest.GetDescription());
        }
        /// <summary>
        /// Maps a user entity to its DTO and fills in the fields the mapper cannot know: the role
        /// text, whether the account is currently locked, and whether the account passes the same
        /// validation that login uses.
        /// </summary>
        public async Task<UserDTO?> GetUserDTOAsync(User wmUser)
        {
            if (wmUser is null)
                return null;
            UserDTO userDTO = _mapper.Map<UserDTO>(wmUser);
            userDTO.Role = await GetUserRoleAsync(wmUser);
            // Locked means lockout is enabled and the lockout end is now or later. Example:
            // LockoutEnd set two days ahead with LockoutEnabled true gives true; a null LockoutEnd
            // or LockoutEnabled false gives false whatever the date.
            userDTO.IsLocked = wmUser.LockoutEnabled && wmUser.LockoutEnd is not null && wmUser.LockoutEnd >= DateTime.UtcNow;
            (bool isValid, string _) = GetUserValidationStatus(wmUser);
            userDTO.IsValid = isValid;
            return userDTO;
        }
        /// <summary>
        /// Classifies the whole user store, across every client, into one of three states so the
        /// caller can tell whether first-time setup or a cleanup is needed.
        /// </summary>
        public async Task<UserStatusResponseDTO> GetUserStatus()
        {
            // Uninitiated is the result both when there are no users and when users exist but none
            // of them holds the administrator role.
            EUserStatus userStatus = EUserStatus.Uninitiated;
            List<User> users = _userManager.Users.ToList();
            if (users.Any())
            {
                // A single user whose name is not a well-formed email address makes the whole
                // store Incompatible, and the administrator search is skipped;
                // DeleteIncompatibleUsers removes exactly those users.
                if (users.Any(u => !IsValidEmail(u.UserName)))
                {
                    userStatus = EUserStatus.Incompatible;
                }
                else
                {
                    // Roles are looked up one user at a time and the loop stops at the first
                    // administrator found, so the cost grows with the number of non-administrators
                    // ahead of it.
                    foreach (User user in users)
                    {
                        string userRole = await GetUserRoleAsync(user);
                        if (userRole == EUserRole.Administrator.GetDescription())
                        {
                            userStatus = EUserStatus.Initiated;
                            break;
                        }
                    }
                }
            }
            return new UserStatusResponseDTO { UserStatus = userStatus };
        }
        /// <summary>
        /// Lists only the users of the client in the current application context, each converted
        /// through GetUserDTOAsync so role, lock and validity fields are filled.
        /// </summary>
        public async Task<IEnumerable<UserDTO>> GetAllUserDTOsAsync()
        {
            // The client filter is applied before ToList, and each user's role is then fetched
            // with a separate awaited call inside the loop.
            List<User> users = _userManager.Users.Where(u => u.AssociatedClientId == _applicationContext.AssociatedClientId).ToList();
            List<UserDTO> userDTOs = new List<UserDTO>();
            foreach (User wmUser in users)
            {
                UserDTO? user = await GetUserDTOAsync(wmUser);
                userDTOs.Add(user);
            }
            return userDTOs;
        }
        /// <summary>
        /// Looks up a user by name but hides users of other clients: a user who exists under
        /// another AssociatedClientId yields null, the same as a missing user.
        /// </summary>
        public async Task<UserDTO?> GetUserDTOAsync(string username)
        {
            User user = await _userManager.FindByNameAsync(username);
            return (user is not null && user.AssociatedClientId == _applicationContext.AssociatedClientId) ? await GetUserDTOAsync(user) : null;
        }

        /// <summary>
        /// Entry point for registering a new organization: only the administrator role is accepted
        /// and the daily creation limit is checked before the shared CreateUserAsync path runs.
        /// </summary>
        public async Task<CreateOperationResponseDTO> CreateOrganizationUserAsync(UserRegisterRequestDTO userRegisterRequestDTO)
        {
            CreateOperationResponseDTO createOperationResponseDTO = new CreateOperationResponseDTO();
            createOperationResponseDTO.ForItemId = userRegisterRequestDTO.UserName;
            try
            {
                // The role is compared as its description text, so the request must carry exactly
                // EUserRole.Administrator.GetDescription().
                if(userRegisterRequestDTO.Role != EUserRole.Administrator.GetDescription())
                {
                    createOperationResponseDTO.IsCreated = false;
                    createOperationResponseDTO.ErrorMessage = _localize["Only administrator roles are created using this API."];
                    return createOperationResponseDTO;
                }
                // The limit check counts users created on the current UTC day; when it is reached
                // the request is refused without touching the user store.
                if(IsDailyOrganizationCreationLimitReached())
                {
                    createOperationResponseDTO.IsCreated = false;
                    createOperationResponseDTO.ErrorMessage = _localize["The daily organization creation limit has been reached.\r\nPlease try again tomorrow or contact support for assistance."];
                    return createOperationResponseDTO;
                }
                // CreateUserAsync builds its own response DTO and handles its own errors, so this
                // method's DTO is only used for the two refusals above and for exceptions.
                return await CreateUserAsync(userRegisterRequestDTO);
            }
            catch (Exception ex)
            {
                createOperationResponseDTO.IsCreated = false;
                createOperationResponseDTO.ErrorMessage = ex.Message;
                return createOperationResponseDTO;
            }
        }
        /// <summary>
        /// Creates a user in the current client, assigns the requested role and, in advanced mode,
        /// sends the email confirmation link. The checks run in order: password confirmation, role
        /// name, Identity creation (which applies the password rules), then role assignment.
        /// </summary>
        public async Task<CreateOperationResponseDTO> CreateUserAsync(UserRegisterRequestDTO userRegisterRequestDTO)
        {
            CreateOperationResponseDTO createOperationResponseDTO = new CreateOperationResponseDTO();
            createOperationResponseDTO.ForItemId = userRegisterRequestDTO.UserName;
            try
            {
                // Plain string comparison; any difference, including case or trailing spaces, is
                // reported as a mismatch before any store access.
                if (userRegisterRequestDTO.Password != userRegisterRequestDTO.ConfirmPassword)
                {
                    createOperationResponseDTO.IsCreated = false;
                    createOperationResponseDTO.ErrorMessage = _localize["Password does not match confirm password."];
                    return createOperationResponseDTO;
                }
                // The role must be the name of an EUserRole member (see IsUserRoleValid).
                if (!IsUserRoleValid(userRegisterRequestDTO.Role))
                {
                    createOperationResponseDTO.IsCreated = false;
                    createOperationResponseDTO.ErrorMessage = _localize["Unknown user role."];
                    return createOperationResponseDTO;
                }
                // The user name doubles as the email address, and the new user joins the client of
                // the current application context; CreationDateTime_Utc is what
                // IsDailyOrganizationCreationLimitReached counts.
                User newUser = new User
                {
                    UserName = userRegisterRequestDTO.UserName,
                    FirstName = userRegisterRequestDTO.FirstName,
                    LastName = userRegisterRequestDTO.LastName,
                    PhoneNumber = userRegisterRequestDTO.PhoneNumber,
                    Email = userRegisterRequestDTO.UserName,
                    CompanyName = userRegisterRequestDTO.CompanyName,
                    ValidityEndDateTime_Utc = userRegisterRequestDTO.ValidityEndDateTime_Utc,
                    AssociatedClientId = _applicationContext.AssociatedClientId,
                    CreationDateTime_Utc = DateTime.UtcNow
                };

                // Administrators keep their initial password timestamp; every other role gets the
                // Unix epoch as last password update, which GetUserLoginResponseAsync reports as
                // an expired password at first login.
                IdentityResult userCreationResult = await CreateNewUserAsync(newUser, userRegisterRequestDTO.Password, userRegisterRequestDTO.Role == EUserRole.Administrator.GetDescription());
                if (!userCreationResult.Succeeded)
                {
                    IEnumerable<string> errDescriptions = userCreationResult.Errors.Select(x => x.Description);
                    createOperationResponseDTO.IsCreated = false;
                    // Identity errors are joined into one message. Example: two errors "A" and "B"
                    // become "A\n- B", so a caller that prefixes "- " gets a dash list.
                    createOperationResponseDTO.ErrorMessage = string.Join("\n- ", errDescriptions);
                    return createOperationResponseDTO;
                }

                // The role is assigned only after the user row exists, because AddToRoleAsync
                // needs the stored user.
                IdentityResult ruleToUserResult = await _userManager.AddToRoleAsync(newUser, userRegisterRequestDTO.Role);
                if (!ruleToUserResult.Succeeded)
                {
                    IEnumerable<string> errDescriptions = ruleToUserResult.Errors.Select(x => x.Description);
                    createOperationResponseDTO.IsCreated = false;
                    createOperationResponseDTO.ErrorMessage = string.Join("\n- ", errDescriptions);
                    return createOperationResponseDTO;
                }
                // In advanced mode the outcome follows the email: IsCreated is true only if the
                // confirmation mail was sent, although the user and role are already stored either
                // way.
                if (_deploymentManager.AreAdvancedUsedFeaturesAllowed)
                {
                    (bool isSet, string errorMessage) = await SendEmailConfirmationRequestAsync(newUser);
                    createOperationResponseDTO.ItemId = newUser.Id;
                    // ItemId carries the new user's Id, while ForItemId keeps the requested user
                    // name.
                    createOperationResponseDTO.IsCreated = isSet;
                    createOperationResponseDTO.ErrorMessage = errorMessage;
                }
                else
                {
                    createOperationResponseDTO.ItemId = newUser.Id;
                    createOperationResponseDTO.IsCreated = true;
                    createOperationResponseDTO.ErrorMessage = string.Empty;
                }
                // Notifies other services after a successful creation; the early returns above
                // skip the notification.
                HandleUserDataChanges();
            }
            catch (Exception ex)
            {
                createOperationResponseDTO.IsCreated = false;
                createOperationResponseDTO.ErrorMessage = ex.Message;
                return createOperationResponseDTO;
            }
            return createOperationResponseDTO;
        }
        /// <summary>
        /// Handles the link from the confirmation email: checks the deployment mode and parameters,
        /// decodes the token, confirms the email through Identity and, for a user not yet
        /// activated, mails the activation request.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> ConfirmEmailAsync(string username, string encodedToken)
        {
            UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();
            try
            {
                updateOperationResponseDTO.ItemId = username;
                // Outside advanced mode no confirmation links are ever sent, so the endpoint
                // refuses outright.
                if (!_deploymentManager.AreAdvancedUsedFeaturesAllowed)
                {
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize["This feature is not allowed with this deployment mode"];
                    return updateOperationResponseDTO;
                }
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(encodedToken))
                {
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize["Invalid confirmation parameters"];
                    return updateOperationResponseDTO;
                }
                User? user = await _userManager.FindByNameAsync(username);
                if (user is null)
                {
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{username}'."];
                    return updateOperationResponseDTO;
                }
                // Reverses the encoding done in SendEmailConfirmationRequestAsync: the link
                // carries the Identity token as Base64Url of its UTF-8 bytes, and this turns it
                // back into the original token string.
                string decodedToken = Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(encodedToken));
                IdentityResult identityResult = await _userManager.ConfirmEmailAsync(user, decodedToken);
                if (identityResult.Succeeded)
                {
                    // An already activated user needs nothing more; otherwise the activation
                    // request goes out and the result reflects whether that mail was sent.
                    if (user.IsActivated)
                    {
                        updateOperationResponseDTO.IsUpdated = true;
                    }
                    else
                    {
                        (bool isConfirmationSent, string errorMessage) = await SendOrganisationActivationRequestAsync(user);
                        updateOperationResponseDTO.IsUpdated = isConfirmationSent;
                        updateOperationResponseDTO.ErrorMessage = errorMessage;
                    }
                    // Runs on both branches once the email is confirmed, even if the activation
                    // mail failed.
                    HandleUserDataChanges();
                    return updateOperationResponseDTO;
                }
                updateOperationResponseDTO.IsUpdated = false;
                // identityResult.ToString() lists the Identity error codes, which end up in the
                // returned message.
                updateOperationResponseDTO.ErrorMessage = $"An internal server error occurred: {identityResult.ToString()}. Please contact our support team!";
                return updateOperationResponseDTO;
            }
            catch (Exception ex)
            {
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = $"An internal server error occurred: {ex.Message}. Please contact our support team!";
                return updateOperationResponseDTO;
            }
        }
        /// <summary>
        /// Handles the activation link: verifies the activation token, makes the user the root of
        /// its own organization, creates the organization's Kubernetes resources and finally mails
        /// the user a sign-in link.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> ActivateOrganizationAsync(string username, string encodedToken)
        {
            UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();
            try
            {
                updateOperationResponseDTO.ItemId = username;
                if (!_deploymentManager.AreAdvancedUsedFeaturesAllowed)
                {
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize["This feature is not allowed with this deployment mode"];
                    return updateOperationResponseDTO;
                }
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(encodedToken))
                {
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize["Invalid activation parameters"];
                    return updateOperationResponseDTO;
                }
                User? user = await _userManager.FindByNameAsync(username);
                if (user is null)
                {
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{username}'."];
                    return updateOperationResponseDTO;
                }
                string decodedToken = Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(encodedToken));
                // The provider and purpose strings must match those used in
                // SendOrganisationActivationRequestAsync, otherwise Identity rejects every token.
                bool isTokenValid = await _userManager.VerifyUserTokenAsync(user, "CustomUserActivation", "UserActivation", decodedToken);
                if (!isTokenValid)
                {
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize["The user activation link is either invalid or has expired."];
                    return updateOperationResponseDTO;
                }
                // Setting the client id to the user's own Id makes this user the organization:
                // users later created in this user's context receive the same AssociatedClientId,
                // and it names the worker resources below.
                user.AssociatedClientId = user.Id;
                IdentityResult result = await _userManager.UpdateAsync(user);
                if (result.Succeeded)
                {
                    // Kubernetes resources are created only after the client id is stored; if
                    // creation fails the stored client id stays and the caller gets an error.
                    bool IsK8sRessourcesCreated = TryToCreateOrganizationK8sRessources(user.AssociatedClientId);
                    if(IsK8sRessourcesCreated)
                    {
                        (bool isConfirmationSent, string errorMessage) = await SendOrganisationActivationConfirmationAsync(user);
                        updateOperationResponseDTO.IsUpdated = isConfirmationSent;
                        updateOperationResponseDTO.ErrorMessage = errorMessage;
                        HandleUserDataChanges();
                        return updateOperationResponseDTO;
                    }
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize[$"An internal server error occurred: Cannot create user workspace. Please contact our support team!"];
                    return updateOperationResponseDTO;
                }
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = _localize[$"An internal server error occurred: Cannot update user associated client id, error {result.ToString()}. Please contact our support team!"];
                return updateOperationResponseDTO;
            }
            catch (Exception ex)
            {
                // The exception path returns a fresh DTO, so its ItemId is not set, unlike the
                // other failure paths.
                return new UpdateOperationResponseDTO()
                {
                    IsUpdated = false,
                    ErrorMessage = $"An internal server error occurred: {ex.Message}. Please contact our support team!"
                };
            }
        }
        /// <summary>
        /// Updates the four self-service profile fields of the named user. It looks the user up by
        /// name only, with no client check, so the caller must pass the signed-in user's own name.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> UpdateBasicUserDataAsync(string username, BasicUserDataUpdateRequestDTO basicUserDataUpdateRequestDTO)
        {
            UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();
            updateOperationResponseDTO.ItemId = username;
            try
            {
                // FindByNameAsync goes through Identity, so the name is matched the way the user
                // store normalizes it.
                User? user = await _userManager.FindByNameAsync(username);
                if (user is not null)
                {
                    user.FirstName  = basicUserDataUpdateRequestDTO.FirstName; 
                    user.LastName = basicUserDataUpdateRequestDTO.LastName; 
                    user.PhoneNumber = basicUserDataUpdateRequestDTO.PhoneNumber;
                    user.CompanyName = basicUserDataUpdateRequestDTO.CompanyName;
                    IdentityResult result = await _userManager.UpdateAsync(user);
                    if (!result.Succeeded)
                    {
                        IEnumerable<string> errDescriptions = result.Errors.Select(x => x.Description);
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = string.Join("\n- ", errDescriptions);
                        return updateOperationResponseDTO;
                    }
                    updateOperationResponseDTO.IsUpdated = true;
                    HandleUserDataChanges();
                    return updateOperationResponseDTO;
                }
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{username}'."];
                return updateOperationResponseDTO;
            }
            catch (Exception ex)
            {
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = ex.Message;
                return updateOperationResponseDTO;
            }
        }
        /// <summary>
        /// Administrator edit of another user's profile, validity date and role, limited to users
        /// of the administrator's own client. A role change also drops the user's stored refresh
        /// tokens.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> UpdateAdvancedUserDataAsync(AdvancedUserDataUpdateRequestDTO advancedUserDataUpdateRequestDTO, string adminUserAssociatedClientId)
        {
            UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();
            updateOperationResponseDTO.ItemId = advancedUserDataUpdateRequestDTO.UserName;
            try
            {
                User? user = await _userManager.FindByNameAsync(advancedUserDataUpdateRequestDTO.UserName);
                if (user is not null)
                {
                    // Tenant boundary: a user belonging to any other client is refused before
                    // anything is read or changed.
                    if (user.AssociatedClientId != adminUserAssociatedClientId)
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = _localize[$"You are not authorized to update this user's data."];
                        return updateOperationResponseDTO;
                    }
                    if (!IsUserRoleValid(advancedUserDataUpdateRequestDTO.Role))
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = _localize["Unknown user role."];
                        return updateOperationResponseDTO;
                    }
                    string currentUserRole = await GetUserRoleAsync(user);
                    // An administrator can be edited but never moved to another role; changing a
                    // non-administrator to administrator is allowed.
                    if(currentUserRole == EUserRole.Administrator.GetDescription() && advancedUserDataUpdateRequestDTO.Role != EUserRole.Administrator.GetDescription())
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = _localize["Cannot update the administrator role."];
                        return updateOperationResponseDTO;
                    }
                    user.FirstName = advancedUserDataUpdateRequestDTO.FirstName;
                    user.LastName = advancedUserDataUpdateRequestDTO.LastName;
                    user.PhoneNumber = advancedUserDataUpdateRequestDTO.PhoneNumber;
                    user.ValidityEndDateTime_Utc = advancedUserDataUpdateRequestDTO.ValidityEndDateTime_Utc;
                    user.CompanyName = advancedUserDataUpdateRequestDTO.CompanyName;
                    // Profile fields are stored first; if the role change below then fails, the
                    // profile changes stay saved while the response reports failure.
                    IdentityResult result = await _userManager.UpdateAsync(user);
                    if (!result.Succeeded)
                    {
                        IEnumerable<string> errDescriptions = result.Errors.Select(x => x.Description);
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = string.Join("\n- ", errDescriptions);
                        return updateOperationResponseDTO;
                    }
                    // Roles are compared as description text; an unchanged role skips the remove,
                    // add and token cleanup.
                    if(currentUserRole != advancedUserDataUpdateRequestDTO.Role)
                    {
                        // The old role is removed before the new one is added so that
                        // GetUserRoleAsync, which takes the first role, returns the new one.
                        await _userManager.RemoveFromRoleAsync(user, currentUserRole);
                        result = await _userManager.AddToRoleAsync(user, advancedUserDataUpdateRequestDTO.Role);
                        if (!result.Succeeded)
                        {
                            IEnumerable<string> errDescriptions = result.Errors.Select(x => x.Description);
                            updateOperationResponseDTO.IsUpdated = false;
                            updateOperationResponseDTO.ErrorMessage = string.Join("\n- ", errDescriptions);
                            return updateOperationResponseDTO;
                        }
                        // Deleting the refresh tokens means the next refresh finds no JwtData row
                        // and fails, so the user must log in again and receives a token carrying
                        // the new role.
                        _repository.DeleteWhere<JwtData>(t => t.UserId == user.Id);
                    }
                    updateOperationResponseDTO.IsUpdated = true;
                    HandleUserDataChanges();
                    return updateOperationResponseDTO;
                }
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{advancedUserDataUpdateRequestDTO.UserName}'."];
                return updateOperationResponseDTO;
            }
            catch (Exception ex)
            {
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = ex.Message;
                return updateOperationResponseDTO;
            }
        }
        /// <summary>
        /// Self-service password change: checks the old password against the user's stored hashing
        /// algorithm, then sets the new one through the reset-token path under the current
        /// algorithm and password rules.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> UpdateUserPasswordAsync(UserPasswordUpdateRequestDTO userPasswordUpdateRequest)
        {
            UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();
            updateOperationResponseDTO.ItemId = userPasswordUpdateRequest.UserName;
            try
            {
                User? user = await _userManager.FindByNameAsync(userPasswordUpdateRequest.UserName);
                if (user is not null)
                {
                    // Rejects reuse before checking anything else, so a request with identical old
                    // and new passwords fails even if the old password is wrong.
                    if(userPasswordUpdateRequest.OldPassword == userPasswordUpdateRequest.NewPassword)
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = _localize[$"The new password matches the old password"];
                        return updateOperationResponseDTO;
                    }
                    if(userPasswordUpdateRequest.NewPassword != userPasswordUpdateRequest.ConfirmNewPassword)
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = _localize[$"The new password does not match the confirm password"];
                        return updateOperationResponseDTO;
                    }
                    // The verifier is built for the algorithm recorded on the user, because the
                    // stored hash may have been produced by another algorithm than the one new
                    // passwords use.
                    IPasswordHasher<User> oldPasswordHasher = PasswordHasherFactory.CreatePasswordHasher(user.PasswordHashingAlgorithm);
                    PasswordVerificationResult verificationHashedOldPasswordRes = oldPasswordHasher.VerifyHashedPassword(user, user.PasswordHash, userPasswordUpdateRequest.OldPassword);
                    // Only Failed is rejected; SuccessRehashNeeded counts as a correct old
                    // password.
                    if (verificationHashedOldPasswordRes == PasswordVerificationResult.Failed)
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = $"The old password is not valid";
                        return updateOperationResponseDTO;
                    }

                    // Must run before the reset so the new hash uses the current algorithm and the
                    // password validators use the current account-setting rules.
                    SetUserPasswordHasher();
                    // A reset token generated here lets ResetPasswordAsync replace the hash
                    // directly instead of verifying the old password again with the manager's new
                    // hasher.
                    string resetToken = await _userManager.GeneratePasswordResetTokenAsync(user);
                    IdentityResult result = await _userManager.ResetPasswordAsync(user, resetToken, userPasswordUpdateRequest.NewPassword);
                    if (result.Succeeded)
                    {
                        // The algorithm marker is updated to match the hasher set above, so
                        // CanUserSignInAsync picks the right verifier at the next login.
                        user.PasswordHashingAlgorithm = EPasswordHashingAlgorithm.PBKDF2_AfterUlTraPlus5sec;
                        user.PasswordLastUpdateDateTime_Utc = DateTime.UtcNow;
                        result = await _userManager.UpdateAsync(user);
                        // Removes all refresh tokens of the user, ending existing sessions once
                        // their access tokens run out.
                        _repository.DeleteWhere<JwtData>(t => t.UserId == user.Id);
                        updateOperationResponseDTO.IsUpdated = true;
                        return updateOperationResponseDTO;
                    }
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize[$"Failed to update password, error : {string.Join("; ", result.Errors.Select(e => e.Description))}"];
                    return updateOperationResponseDTO;
                }
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{userPasswordUpdateRequest.UserName}'."];
                return updateOperationResponseDTO;
            }
            catch (Exception ex)
            {
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = ex.Message;
                return updateOperationResponseDTO;
            }
        }
        /// <summary>
        /// Sets a new password either on an administrator's behalf, for users of the
        /// administrator's client, or from the token in the reset link sent by
        /// SendUserResetPasswordLinkAsync.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> ResetUserPasswordAsync(UserPasswordResetRequestDTO userPasswordResetRequest, bool isResetByAdminUser, string adminUserAssociatedClientId = "")
        {
            UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();
            updateOperationResponseDTO.ItemId = userPasswordResetRequest.UserName;
            try
            {
                User? user = await _userManager.FindByNameAsync(userPasswordResetRequest.UserName);
                if (user is not null)
                {
                    // Confirmation is checked first, before the token or the administrator's
                    // rights are examined.
                    if (userPasswordResetRequest.NewPassword != userPasswordResetRequest.ConfirmNewPassword)
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = _localize[$"The new password does not match the confirm password"];
                        return updateOperationResponseDTO;
                    }
                    // Applied before the token is produced or decoded so the reset both validates
                    // and hashes under the current settings.
                    SetUserPasswordHasher();
                    string resetToken = string.Empty;
                    // Administrator path: after the client check, the token is generated here
                    // rather than received, so no email is involved.
                    if (isResetByAdminUser)
                    {
                        if (user.AssociatedClientId != adminUserAssociatedClientId)
                        {
                            updateOperationResponseDTO.IsUpdated = false;
                            updateOperationResponseDTO.ErrorMessage = _localize[$"You are not authorized to reset this user's password."];
                            return updateOperationResponseDTO;
                        }
                        resetToken = await _userManager.GeneratePasswordResetTokenAsync(user);
                    }
                    else if (!string.IsNullOrEmpty(userPasswordResetRequest.Token))
                    {
                        // User path: reverses the Base64Url encoding used when the reset link was
                        // built.
                        resetToken = Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(userPasswordResetRequest.Token));
                    }
                    else
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = _localize[$"The password reset request parameters are invalid."];
                        return updateOperationResponseDTO;
                    }
                    IdentityResult result = await _userManager.ResetPasswordAsync(user, resetToken, userPasswordResetRequest.NewPassword);
                    if (result.Succeeded)
                    {
                        user.PasswordHashingAlgorithm = EPasswordHashingAlgorithm.PBKDF2_AfterUlTraPlus5sec;
                        // An administrator reset stamps the Unix epoch as last update, so the
                        // user's next login reports an expired password and the user has to choose
                        // a new one; a user reset stamps the current time.
                        user.PasswordLastUpdateDateTime_Utc = isResetByAdminUser ? DateTime.UnixEpoch : DateTime.UtcNow;
                        result = await _userManager.UpdateAsync(user);
                        // Ends all of the user's sessions after either kind of reset.
                        _repository.DeleteWhere<JwtData>(t => t.UserId == user.Id);
                        updateOperationResponseDTO.IsUpdated = true;
                        return updateOperationResponseDTO;
                    }
                    updateOperationResponseDTO.IsUpdated = false;
                    updateOperationResponseDTO.ErrorMessage = _localize[$"Failed to reset password, error : {string.Join("; ", result.Errors.Select(e => e.Description))}"];
                    return updateOperationResponseDTO;
                }
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{userPasswordResetRequest.UserName}'."];
                return updateOperationResponseDTO;
            }
            catch (Exception ex)
            {
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = ex.Message;
                return updateOperationResponseDTO;
            }
        }
        /// <summary>
        /// Builds a password-reset link holding an encoded Identity reset token and mails it to the
        /// user's email address. Only available in advanced mode.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> SendUserResetPasswordLinkAsync(UserResetPasswordLinkRequestDTO userResetPasswordLinkRequestDTO)
        {
            UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();
            try
            {
                if (!_deploymentManager.AreAdvancedUsedFeaturesAllowed)
                {
                    return new UpdateOperationResponseDTO()
                    {
                        IsUpdated = false,
                        ErrorMessage = _localize["This feature is not allowed with this deployment mode"]
                    };
                }
                // ItemId is set only after the mode check, so the refusal above returns a DTO
                // without an ItemId.
                updateOperationResponseDTO.ItemId = userResetPasswordLinkRequestDTO.UserName;
                User? user = await _userManager.FindByNameAsync(userResetPasswordLinkRequestDTO.UserName);
                if (user is not null)
                {
                    string resetToken = await _userManager.GeneratePasswordResetTokenAsync(user);
                    // The raw token is Base64Url-encoded from its UTF-8 bytes so it can travel in
                    // a query string; ResetUserPasswordAsync decodes it the same way.
                    string token = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(resetToken));
                    // The link points to the account page for the ResetPassword operation, using
                    // the enum's integer value as path segment, with the user name escaped as URL
                    // data.
                    string requestURI = $"{_applicationContext.RequestOrigin}/Account/{(int)EAccountManagementOperationType.ResetPassword}?UserName={Uri.EscapeDataString(user.UserName ?? string.Empty)}&Token={token}";
                    // Verbatim template without interpolation: the braces in the CSS stay literal
                    // and the {Name} placeholders are filled by Replace below; doubled quotes are
                    // literal quotes.
                    string passwordResetRequestMessage = @"
                    <!DOCTYPE html>
                    <html>
                    <head>
                        <meta charset=""UTF-8"">
                        <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
                        <title>Password Reset Request</title>
                        <style>
                            body {
                                margin: 0;
                                padding: 0;
                            }
                            .container {
                                font-family: Arial, sans-serif;
                                line-height: 1.6;
                                color: #333333;
                                max-width: 600px;
                                margin: 40px auto;
                            }
                            .button {
                                display: inline-block;
                                padding: 10px 20px;
                                font-size: 16px;
                                color: #ffffff !important;
                                background-color: #225E9D;
                                text-decoration: none;
                                border-radius: 5px;
                            }
                            .footer {
                                margin-top: 20px;
                                font-size: 12px;
                                color: #777777;
                            }
                        </style>
                    </head>
                    <body>
                        <div class=""container"">
                            <h2>Password Reset Request</h2>
                            <p>
                                You are receiving this email because we received a password reset request for your account.
                            </p>
                            <p>
                                To reset your password, please click the button below:
                            </p>
                            <p>
                                <a href=""{PasswordResetLink}"" class=""button"">
                                    Reset Password
                                </a>
                            </p>
                            <p>
                                If you’re unable to click the <strong>“Reset Password”</strong> button,
                                copy and paste the following URL into your web browser:
                            </p>
                            <p>
                                {PasswordResetLink}
                            </p>
                            <p>
                                <em>This password reset link will expire in {PasswordResetTokenTimeout} minutes.</em>
                            </p>
                            <p>
                                If you did not request a password reset, no further action is required.
                            </p>
                            <div class=""footer"">
                                <p>
                                    Thank you,<br>
                                    {CompanyName}<br>
                                    {YourPosition}
                                </p>
                            </div>
                        </div>
                    </body>
                    </html>";
                    // Replace changes every occurrence, so the reset link placeholder used twice
                    // in the body is filled in both places; the timeout is inserted as text and is
                    // not read from the token provider here.
                    passwordResetRequestMessage = passwordResetRequestMessage.Replace("{CompanyName}", "EXAMPLECORP")
                    .Replace("{PasswordResetLink}", requestURI)
                    .Replace("{PasswordResetTokenTimeout}", $"{60}")
                    .Replace("{YourPosition}", "1 Example Street\r\n00000 Sample Town");
                    (bool isMailSent, string errorMessage) = await _emailService.TryToSendEmailAsync(user.Email, "Reset your WaveManager password", passwordResetRequestMessage, true);
                    updateOperationResponseDTO.IsUpdated = isMailSent;
                    updateOperationResponseDTO.ErrorMessage = errorMessage;
                    return updateOperationResponseDTO;
                }
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{userResetPasswordLinkRequestDTO.UserName}'."];
                return updateOperationResponseDTO;
            }
            catch (Exception ex)
            {
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = ex.Message;
                return updateOperationResponseDTO;
            }
        }
        /// <summary>
        /// Locks or unlocks one user of the administrator's client. Locking sets LockoutEnd
        /// directly, resets the failed-attempt counter and removes the user's refresh tokens;
        /// unlocking clears LockoutEnd.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> UpdateUserLockoutAsync(string username, bool isLocked, double lockoutTimeSpan_D, string adminUserAssociatedClientId)
        {
            UpdateOperationResponseDTO updateOperationResponseDTO = new UpdateOperationResponseDTO();
            updateOperationResponseDTO.ItemId = username;
            try
            {
                User? user = await _userManager.FindByNameAsync(username);
                if (user is not null)
                {
                    // Users of other clients are refused; the message text mentions password reset
                    // although the operation is a lockout.
                    if (user.AssociatedClientId != adminUserAssociatedClientId)
                    {
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = _localize[$"You are not authorized to reset this user's password."];
                        return updateOperationResponseDTO;
                    }
                    // Administrators cannot be locked; unlocking an administrator is still
                    // allowed.
                    if(isLocked)
                    {
                        string userRole = await GetUserRoleAsync(user);
                        if (userRole == EUserRole.Administrator.GetDescription())
                        {
                            updateOperationResponseDTO.IsUpdated = false;
                            updateOperationResponseDTO.ErrorMessage = _localize[$"Cannot lockout the administrator user."];
                            return updateOperationResponseDTO;
                        }
                        // The span is in days and may be fractional. Example: lockoutTimeSpan_D
                        // 1.5 sets the end 36 hours after now.
                        user.LockoutEnd = DateTime.UtcNow.AddDays(lockoutTimeSpan_D);
                        user.AccessFailedCount = 0;
                        _repository.DeleteWhere<JwtData>(t => t.UserId == user.Id);
                    }
                    else
                    {
                        // A null end lifts the lock immediately, and the counter reset gives the
                        // user the full number of attempts again.
                        user.LockoutEnd = null;
                        user.AccessFailedCount = 0;
                    }
                    IdentityResult result = await _userManager.UpdateAsync(user);
                    if (!result.Succeeded)
                    {
                        IEnumerable<string> errDescriptions = result.Errors.Select(x => x.Description);
                        updateOperationResponseDTO.IsUpdated = false;
                        updateOperationResponseDTO.ErrorMessage = string.Join("\n- ", errDescriptions);
                        return updateOperationResponseDTO;
                    }
                    updateOperationResponseDTO.IsUpdated = true;
                    return updateOperationResponseDTO;
                }
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{username}'."];
                return updateOperationResponseDTO;
            }
            catch (Exception ex)
            {
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = ex.Message;
                return updateOperationResponseDTO;
            }
        }
        /// <summary>
        /// Applies the same lock or unlock to each listed user in turn and collects one response
        /// per user in request order. One user's failure does not stop the others, because each
        /// call catches its own errors.
        /// </summary>
        public async Task<UpdateMultipleOperationResponseDTO> UpdateUserLockoutsAsync(UserLockoutRequestDTO userLockoutRequest, string adminUserAssociatedClientId)
        {
            UpdateMultipleOperationResponseDTO updateMultipleOperationResponseDTO = new UpdateMultipleOperationResponseDTO();
            List<UpdateOperationResponseDTO> updateOperationResponses = new List<UpdateOperationResponseDTO>();
            foreach (string username in userLockoutRequest.UserNames)
            {
                // Calls run one after another, each awaited before the next starts.
                UpdateOperationResponseDTO updateOperationResponseDTO = await UpdateUserLockoutAsync(username, userLockoutRequest.IsLocked, userLockoutRequest.LockoutTimeSpan_D, adminUserAssociatedClientId);
                updateOperationResponses.Add(updateOperationResponseDTO);
            }
            updateMultipleOperationResponseDTO.UpdateOperationResponses = updateOperationResponses.ToArray();
            // One notification for the whole batch, sent after the loop whatever the individual
            // results.
            HandleUserDataChanges();
            return updateMultipleOperationResponseDTO;
        }
        /// <summary>
        /// Signs a user in: looks the user up, applies the account validation rules, checks the
        /// password with lockout counting and, on success, returns new access and refresh tokens.
        /// </summary>
        public async Task<UserLoginResponseDTO> LoginAsync(UserLoginRequestDTO userLoginRequestDTO)
        {
            UserLoginResponseDTO userLoginResponseDTO = new UserLoginResponseDTO();
            userLoginResponseDTO.UserName = userLoginRequestDTO.UserName;
            try
            {
                User? user = await _userManager.FindByNameAsync(userLoginRequestDTO.UserName);
                if (user is not null)
                {
                    userLoginResponseDTO.UserName = user.UserName;
                    (bool canBeLogged, string reasonWhyItIsNot) = GetUserValidationStatus(user);
                    if (!canBeLogged)
                    {
                        userLoginResponseDTO.IsLoginSucceed = false;
                        userLoginResponseDTO.ErrorMessage = reasonWhyItIsNot;
                        return userLoginResponseDTO;
                    }
                    // Wrong passwords increase the failed-access count and can lock the account
                    // (see CanUserSignInAsync).
                    SignInResult signInResult = await CanUserSignInAsync(user, userLoginRequestDTO.Password);
                    if (!signInResult.Succeeded)
                    {
                        userLoginResponseDTO.IsLoginSucceed = false;
                        if (signInResult.IsLockedOut)
                        {
                            DateTime utcNow = DateTime.UtcNow;
                            // Remaining lock time in whole seconds. Example: a lockout ending 90
                            // seconds from now reports 90; a missing lockout end reports 0.
                            TimeSpan remainingLockoutDuration = (user.LockoutEnd?.DateTime ?? utcNow) - utcNow;
                            userLoginResponseDTO.ErrorMessage = _localize[$"The account {user.UserName} is locked out for {(int)remainingLockoutDuration.TotalSeconds} seconds"];
                        }
                        else
                        {
                            userLoginResponseDTO.ErrorMessage = _localize[$"Username and password are not valid"];
                        }
                        return userLoginResponseDTO;
                    }
                    // No refresh token is passed, so a new one is generated and stored.
                    return await GetUserLoginResponseAsync(user);
                }
                userLoginResponseDTO.IsLoginSucceed = false;
                userLoginResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{userLoginRequestDTO.UserName}'."];
                return userLoginResponseDTO;
            }
            catch (Exception ex)
            {
                userLoginResponseDTO.IsLoginSucceed = false;
                userLoginResponseDTO.ErrorMessage = ex.Message;
                return userLoginResponseDTO;
            }
        }
        /// <summary>
        /// Issues a new access token from a stored refresh token: the token's format is checked,
        /// its JwtData row is looked up, and the owning user must still pass the account validation
        /// rules.
        /// </summary>
        public async Task<UserRefreshTokenResponseDTO> RefreshTokenAsync(UserRefreshTokenRequestDTO userRefreshTokenRequest)
        {
            UserRefreshTokenResponseDTO userRefreshTokenResponseDTO = new UserRefreshTokenResponseDTO() { IsRefreshed = false, RefreshToken = string.Empty };
            try
            {
                // Structural check first, before any store lookup.
                bool isTokenValid = RefreshTokenValidator.IsRefreshTokenValid(userRefreshTokenRequest.RefreshToken);
                if (!isTokenValid)
                {
                    userRefreshTokenResponseDTO.IsRefreshed = false;
                    userRefreshTokenResponseDTO.ErrorMessage = _localize["Invalid refresh token."];
                    return userRefreshTokenResponseDTO;
                }
                // A token that is well-formed but no longer stored, because it was removed by
                // logout, password change, role change or lockout, is reported as unknown.
                JwtData refreshToken = _repository.Where<JwtData>(t => t.Value == userRefreshTokenRequest.RefreshToken).FirstOrDefault();
                if (refreshToken is null)
                {
                    userRefreshTokenResponseDTO.IsRefreshed = false;
                    userRefreshTokenResponseDTO.ErrorMessage = _localize["Unknown refresh token."];
                    return userRefreshTokenResponseDTO;
                }
                // The JwtData row links the token to its user by Id.
                User? user = await _userManager.FindByIdAsync(refreshToken.UserId);
                if (user is not null)
                {
                    (bool canBeLogged, string reasonWhyItIsNot) = GetUserValidationStatus(user);
                    if (!canBeLogged)
                    {
                        userRefreshTokenResponseDTO.IsRefreshed = false;
                        userRefreshTokenResponseDTO.ErrorMessage = reasonWhyItIsNot;
                        return userRefreshTokenResponseDTO;
                    }
                    // Passing the existing value makes GetUserLoginResponseAsync return that same
                    // refresh token without storing a new one; only the access token is renewed.
                    UserLoginResponseDTO userLoginResponseDTO = await GetUserLoginResponseAsync(user, refreshToken.Value);
                    return new UserRefreshTokenResponseDTO()
                    {
                        IsRefreshed = userLoginResponseDTO.IsLoginSucceed,
                        ErrorMessage = userLoginResponseDTO.ErrorMessage,
                        AccessToken = userLoginResponseDTO.AccessToken,
                        AccessTokenExpirationDateTime_Utc = userLoginResponseDTO.AccessTokenExpirationDateTime_Utc,
                        RefreshToken = userLoginResponseDTO.RefreshToken,
                        IsPasswordExpired = userLoginResponseDTO.IsPasswordExpired
                    };
                }
                userRefreshTokenResponseDTO.IsRefreshed = false;
                userRefreshTokenResponseDTO.ErrorMessage = _localize[$"There is no user with the id {refreshToken.UserId}."];
                return userRefreshTokenResponseDTO;
            }
            catch (Exception ex)
            {
                userRefreshTokenResponseDTO.IsRefreshed = false;
                userRefreshTokenResponseDTO.ErrorMessage = ex.Message;
                return userRefreshTokenResponseDTO;
            }
        }
        /// <summary>
        /// Removes refresh tokens of the named user: the one given in the request, or all of them
        /// when the request carries none.
        /// </summary>
        public async Task<UserLogoutResponseDTO> LogoutAsync(UserLogoutRequestDTO userLogoutRequestDTO)
        {
            UserLogoutResponseDTO userLogoutResponseDTO = new UserLogoutResponseDTO();
            userLogoutResponseDTO.UserName = userLogoutRequestDTO.UserName;
            try
            {
                User? user = await _userManager.FindByNameAsync(userLogoutRequestDTO.UserName);
                if (user is not null)
                {
                    // Example: an empty RefreshToken deletes every JwtData row of the user (all
                    // sessions); a given value deletes only the matching row of that user.
                    _repository.DeleteWhere<JwtData>(t => t.UserId == user.Id && (t.Value == userLogoutRequestDTO.RefreshToken || string.IsNullOrEmpty(userLogoutRequestDTO.RefreshToken)));
                    userLogoutResponseDTO.IsLogoutSucceed = true;
                    return userLogoutResponseDTO;
                }
                userLogoutResponseDTO.IsLogoutSucceed = false;
                userLogoutResponseDTO.ErrorMessage = _localize[$"No user was found with the username '{userLogoutRequestDTO.UserName}'."];
                return userLogoutResponseDTO;
            }
            catch (Exception ex)
            {
                userLogoutResponseDTO.IsLogoutSucceed = false;
                userLogoutResponseDTO.ErrorMessage = ex.Message;
                return userLogoutResponseDTO;
            }
        }
        /// <summary>
        /// Removes every user, across all clients, whose user name is not a well-formed email
        /// address, together with that user's refresh tokens. The result reports failure only when
        /// no such user exists.
        /// </summary>
        public DeleteOperationResponseDTO DeleteIncompatibleUsers()
        {
            DeleteOperationResponseDTO deleteOperationResponseDTO = new DeleteOperationResponseDTO();
            try
            {
                List<User> users = _userManager.Users.ToList();
                // Deferred filter over an in-memory list, so Any and the loop each evaluate it,
                // and deleting users does not change the list being iterated.
                IEnumerable<User> usersToDelete = users.Where(u => !IsValidEmail(u.UserName));
                if (usersToDelete.Any())
                {
                    // DeleteUser catches and logs its own errors and its result is discarded here,
                    // so the loop always continues.
                    foreach (User user in usersToDelete)
                    {
                        DeleteUser(user);
                    }
                    // Reported as deleted once there was something to delete, regardless of
                    // individual failures inside DeleteUser.
                    deleteOperationResponseDTO.IsDeleted = true;
                    return deleteOperationResponseDTO;
                }
                deleteOperationResponseDTO.IsDeleted = false;
                deleteOperationResponseDTO.ErrorMessage = _localize[$"There is no incompatible user."];
                return deleteOperationResponseDTO;

            }
            catch (Exception ex)
            {
                deleteOperationResponseDTO.IsDeleted = false;
                deleteOperationResponseDTO.ErrorMessage = ex.Message;
                return deleteOperationResponseDTO;
            }
        }
        #endregion

        #region Privates methods

        /// <summary>
        /// Creates the user under the current password rules and hashing algorithm, records that
        /// algorithm on the user and marks non-administrators as needing a password change.
        /// </summary>
        private async Task<IdentityResult> CreateNewUserAsync(User newUserData, string newUserPassword, bool isForAdminUser = false) 
        {
            SetUserPasswordHasher();
            newUserData.PasswordHashingAlgorithm = EPasswordHashingAlgorithm.PBKDF2_AfterUlTraPlus5sec;
            if (!isForAdminUser)
            {
                // The epoch marks the password as expired for GetUserLoginResponseAsync, so such
                // users must change their password after first login.
                newUserData.PasswordLastUpdateDateTime_Utc = DateTime.UnixEpoch;
            }
            return await _userManager.CreateAsync(newUserData, newUserPassword);
        }
        /// <summary>
        /// Generates an Identity email confirmation token, wraps it in a link to the ConfirmEmail
        /// account page and mails it to the new user's email address.
        /// </summary>
        private async Task<(bool, string)> SendEmailConfirmationRequestAsync(User newUserData)
        {
            string passwordResetToken = await _userManager.GenerateEmailConfirmationTokenAsync(newUserData);
            // Base64Url over the UTF-8 bytes keeps the token intact in the query string;
            // ConfirmEmailAsync performs the reverse.
            string token = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(passwordResetToken));
            // The origin of the current request is the base of the link, so the link points back
            // at the host the registration came through.
            string requestURI = $"{_applicationContext.RequestOrigin}/Account/{(int)EAccountManagementOperationType.ConfirmEmail}?UserName={Uri.EscapeDataString(newUserData.UserName ?? string.Empty)}&Token={token}";
            string confirmationMessage = @"
                    <!DOCTYPE html>
                    <html>
                    <head>
                        <meta charset=""UTF-8"">
                        <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
                        <title>Email Confirmation</title>
                        <style>
                            body {
                                margin: 0;
                                padding: 0;
                            }
                            .container {
                                font-family: Arial, sans-serif;
                                line-height: 1.6;
                                color: #333333;
                                max-width: 600px;
                                margin: 40px auto;
                            }
                            .button {
                                display: inline-block;
                                padding: 10px 20px;
                                font-size: 16px;
                                color: #ffffff !important;
                                background-color: #225E9D;
                                text-decoration: none;
                                border-radius: 5px;
                            }
                            .footer {
                                margin-top: 20px;
                                font-size: 12px;
                                color: #777777;
                            }
                        </style>
                    </head>
                    <body>
                        <div class=""container"">
                            <h2>Email Confirmation</h2>
                            <p>
                                Welcome to {CompanyName}! We're excited to have you on board.
                                To finalize your registration, please confirm your email address by clicking the button below:
                            </p>
                            <p>
                                <a href=""{EmailConfirmationLink}"" class=""button"">
                                    Confirm Your Email
                                </a>
                            </p>
                            <p>
                                If you’re unable to click the <strong>“Confirm Your Email”</strong> button,
                                copy and paste the following URL into your web browser:
                            </p>
                            <p>
                                {EmailConfirmationLink}
                            </p>
                            <p>
                                <em>This confirmation link will expire in {EmailConfirmationTokenTimeout} days.</em>
                            </p>
                            <p>
                                If you did not sign up for this account, you can safely ignore this email.
                            </p>
                            <div class=""footer"">
                                <p>
                                    Thank you,<br>
                                    {CompanyName}<br>
                                    {YourPosition}
                                </p>
                            </div>
                        </div>
                    </body>
                    </html>";
            // Placeholders are filled by plain text replacement; the expiry shown in the mail is a
            // fixed value and is not read from the token provider here.
            confirmationMessage = confirmationMessage.Replace("{CompanyName}", "EXAMPLECORP NETWORKS ")
                .Replace("{EmailConfirmationTokenTimeout}", $"{30}")
                .Replace("{EmailConfirmationLink}", requestURI)
                .Replace("{YourPosition}", "1 Example Street\r\n00000 Sample Town");
            // The tuple from the email service (sent flag, error text) is returned unchanged to
            // CreateUserAsync.
            return await _emailService.TryToSendEmailAsync(newUserData.Email, "Confirm your email for your WaveManager account", confirmationMessage, true);
        }
        /// <summary>
        /// Builds an activation link with a token of the custom activation provider and mails the
        /// user's details to the activation address, so someone other than the user approves the
        /// organization.
        /// </summary>
        private async Task<(bool, string)> SendOrganisationActivationRequestAsync(User newUserData)
        {
            // The provider and purpose pair here must match the verification in
            // ActivateOrganizationAsync.
            string passwordResetToken = await _userManager.GenerateUserTokenAsync(newUserData, "CustomUserActivation", "UserActivation");
            string token = WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(passwordResetToken));
            string requestURI = $"{_applicationContext.RequestOrigin}/Account/{(int)EAccountManagementOperationType.ActivateAccount}?UserName={Uri.EscapeDataString(newUserData.UserName ?? string.Empty)}&Token={token}";
            string confirmationMessage = @"
                    <!DOCTYPE html>
                    <html>
                    <head>
                        <meta charset=""UTF-8"">
                        <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
                        <title>User Account Activation</title>
                        <style>
                            body {
                                margin: 0;
                                padding: 0;
                                background-color: #f4f6f8;
                            }
                            .container {
                                max-width: 600px;
                                margin: 40px auto;
                                padding: 30px;
                                background-color: #ffffff;
                                font-family: Arial, sans-serif;
                                line-height: 1.6;
                                color: #333333;
                                border-radius: 6px;
                            }
                            h2 {
                                margin-top: 0;
                                color: #225E9D;
                            }
                            .button {
                                display: inline-block;
                                padding: 12px 22px;
                                font-size: 15px;
                                color: #ffffff !important;
                                background-color: #225E9D;
                                text-decoration: none;
                                border-radius: 5px;
                            }
                            .footer {
                                margin-top: 30px;
                                font-size: 12px;
                                color: #777777;
                            }
                            .link {
                                word-break: break-all;
                                color: #225E9D;
                            }
                        </style>
                    </head>
                    <body>
                        <div class=""container"">
                            <h2>User Account Activation Request</h2>
                            <p>The following user has requested account activation:</p>
                            <p>
                                <strong>Username:</strong> {Username}<br>
                                <strong>First Name:</strong> {UserFirstName}<br>
                                <strong>Last Name:</strong> {UserLastName}<br>
                                <strong>Company Name:</strong> {UserCompanyName}
                            </p>
                            <p>Please click the button below to activate this user account:</p>
                            <p>
                                <a href=""{UserActivationLink}"" class=""button"">
                                    Activate User Account
                                </a>
                            </p>
                            <p>
                                If you’re unable to click the button above, copy and paste the following URL into your web browser:
                            </p>
                            <p class=""link"">
                                {UserActivationLink}
                            </p>
                            <p>
                                <em>This activation link will expire in {UserActivationTokenTimeout} days.</em>
                            </p>
                            <hr>
                            <div class=""footer"">
                                <p>
                                    Thank you,<br>
                                    {CompanyName}<br>
                                    {YourPosition}
                                </p>
                            </div>
                        </div>
                    </body>
                    </html>";
            // User-entered values are HTML-encoded before insertion so they appear as text in the
            // mail, while the link and fixed values are inserted as they are.
            confirmationMessage = confirmationMessage.Replace("{Username}", System.Net.WebUtility.HtmlEncode(newUserData.UserName))
                .Replace("{UserFirstName}", System.Net.WebUtility.HtmlEncode(newUserData.FirstName))
                .Replace("{UserLastName}", System.Net.WebUtility.HtmlEncode(newUserData.LastName))
                .Replace("{UserCompanyName}", System.Net.WebUtility.HtmlEncode(newUserData.CompanyName))
                .Replace("{CompanyName}", "EXAMPLECORP NETWORKS ")
                .Replace("{UserActivationTokenTimeout}", $"{30}")
                .Replace("{UserActivationLink}", requestURI)
                .Replace("{YourPosition}", "1 Example Street\r\n00000 Sample Town");
            // Recipient is the address from LaunchSettingService.GetSmtpActivationEmail, not the
            // user who registered.
            return await _emailService.TryToSendEmailAsync(LaunchSettingService.GetSmtpActivationEmail(), "Activate a WaveManager account", confirmationMessage, true);
        }
        /// <summary>
        /// Mails the activated user a plain link to the login page; no token is involved.
        /// </summary>
        private async Task<(bool, string)> SendOrganisationActivationConfirmationAsync(User newUserData)
        {
            // The Login operation's integer value forms the page path on the current request
            // origin.
            string requestURI = $"{_applicationContext.RequestOrigin}/Account/{(int)EAccountManagementOperationType.Login}";
            string confirmationMessage = @"
                    <!DOCTYPE html>
                    <html>
                    <head>
                        <meta charset=""UTF-8"">
                        <meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
                        <title>Account Activated</title>
                        <style>
                            body {
                                margin: 0;
                                padding: 0;
                            }
                            .container {
                                font-family: Arial, sans-serif;
                                line-height: 1.6;
                                color: #333333;
                                max-width: 600px;
                                margin: 40px auto;
                            }
                            .button {
                                display: inline-block;
                                padding: 10px 20px;
                                font-size: 16px;
                                color: #ffffff !important;
                                background-color: #225E9D;
                                text-decoration: none;
                                border-radius: 5px;
                            }
                            .footer {
                                margin-top: 20px;
                                font-size: 12px;
                                color: #777777;
                            }
                        </style>
                    </head>
                    <body>
                        <div class=""container"">
                            <h2>Your Account Has Been Activated</h2>
                            <p>
                                Hello {Username},
                            </p>
                            <p>
                                Your account has been successfully activated.
                                You can now access the platform using your registered email address.
                            </p>
                            <p>
                                Click the button below to sign in:
                            </p>
                            <p>
                                <a href=""{UserLoginLink}"" class=""button"">
                                    Sign In
                                </a>
                            </p>
                            <p>
                                If you did not request this account or believe this was done in error,
                                please contact our support team immediately.
                            </p>
                            <div class=""footer"">
                                <p>
                                    Thank you,<br>
                                    {CompanyName}<br>
                                    {YourPosition}
                                </p>
                            </div>
                        </div>
                    </body>
                    </html>";
            // The user name is HTML-encoded as in the activation request mail.
            confirmationMessage = confirmationMessage.Replace("{Username}", System.Net.WebUtility.HtmlEncode(newUserData.UserName))
                .Replace("{CompanyName}", "EXAMPLECORP NETWORKS ")
                .Replace("{UserLoginLink}", requestURI)
                .Replace("{YourPosition}", "1 Example Street\r\n00000 Sample Town");
            return await _emailService.TryToSendEmailAsync(newUserData.Email, "WaveManager account activation", confirmationMessage, true);
        }
        /// <summary>
        /// Checks a role string against the names of the EUserRole members.
        /// </summary>
        private bool IsUserRoleValid(string userRole)
        {
            // Enum.IsDefined with a string matches member names exactly and case-sensitively.
            // Example: "Administrator" passes only if an enum member has that exact name; its
            // description text is not what is checked here.
            return Enum.IsDefined(typeof(EUserRole), userRole);
        }
        /// <summary>
        /// True when the number of users created on the current UTC day has reached the daily
        /// organization creation limit from the account settings.
        /// </summary>
        private bool IsDailyOrganizationCreationLimitReached()
        {
            AccountSetting accountSetting = _accountSettingBL.GetCurrentSetting();
            // Counts every user whose creation date falls on today's UTC date, whatever their role
            // or client.
            int createdOrganizationCount = _repository.Where<User>(u => u.CreationDateTime_Utc.Date == DateTime.UtcNow.Date).Count();
            // Reached at equality. Example: with a limit of 5 and 5 users created today, the sixth
            // request is refused; a limit of 0 refuses every request.
            return createdOrganizationCount >= accountSetting.DailyOrganizationCreationLimit;
        }
        /// <summary>
        /// Loads the account setting password rules into the user manager's options and installs
        /// the hasher for the given algorithm. It changes the shared manager, so it must run before
        /// any create or reset call that should use these rules.
        /// </summary>
        private void SetUserPasswordHasher(EPasswordHashingAlgorithm passwordHashingAlgorithm = EPasswordHashingAlgorithm.PBKDF2_AfterUlTraPlus5sec)
        {
            AccountSetting accountSetting = _accountSettingBL.GetCurrentSetting();
            _userManager.Options.Password.RequiredLength = accountSetting.PasswordRequiredLength;
            _userManager.Options.Password.RequireLowercase = accountSetting.IsPasswordLowercaseRequirementEnabled;
            _userManager.Options.Password.RequireUppercase = accountSetting.IsPasswordUppercaseRequirementEnabled;
            _userManager.Options.Password.RequireNonAlphanumeric = accountSetting.IsPasswordNonAlphanumericRequirementEnabled;
            _userManager.Options.Password.RequireDigit = accountSetting.IsPasswordDigitRequirementEnabled;
            // Every caller shown uses the default algorithm, the same value that is then recorded
            // on the user.
            _userManager.PasswordHasher = PasswordHasherFactory.CreatePasswordHasher(passwordHashingAlgorithm);
        }
        /// <summary>
        /// Applies the lockout settings and a hasher matching the user's stored algorithm, then
        /// performs a password sign-in that counts failures toward lockout.
        /// </summary>
        private async Task<SignInResult> CanUserSignInAsync(User user, string providedPassword)
        {
            AccountSetting accountSetting = _accountSettingBL.GetCurrentSetting();
            // Lockout applies to all users, including ones created before the setting took effect.
            _signInManager.UserManager.Options.Lockout.AllowedForNewUsers = true;
            _signInManager.UserManager.Options.Lockout.DefaultLockoutTimeSpan = TimeSpan.FromMinutes(accountSetting.DefaultLockoutTimeSpan_M);
            _signInManager.UserManager.Options.Lockout.MaxFailedAccessAttempts = accountSetting.MaxFailedAccessAttempts;
            // The verifier must match the algorithm recorded for this user; otherwise a hash made
            // with another algorithm would fail to verify.
            _signInManager.UserManager.PasswordHasher = PasswordHasherFactory.CreatePasswordHasher(user.PasswordHashingAlgorithm);
            // isPersistent false, lockoutOnFailure true. Example: with MaxFailedAccessAttempts 5
            // and DefaultLockoutTimeSpan_M 15, the fifth wrong password in a row locks the account
            // for 15 minutes.
            return await _signInManager.PasswordSignInAsync(user.UserName, providedPassword, false, true);
        }
        /// <summary>
        /// Returns whether the account may be used, with the first reason it may not. The checks
        /// run in a fixed order, so an unconfirmed email is reported before a missing activation.
        /// </summary>
        private (bool, string) GetUserValidationStatus(User user)
        {
            // Email confirmation and activation are only required in advanced mode, where the
            // flows that set them exist.
            if (_deploymentManager.AreAdvancedUsedFeaturesAllowed)
            {
                if (!user.EmailConfirmed)
                {
                    return (false, _localize[$"The email address of user '{user.UserName}' has not been confirmed."]);
                }
                if (!user.IsActivated)
                {
                    return (false, _localize[$"The account of administrator '{user.UserName}' has not been activated."]); 
                }
            }
            // The validity check applies in every deployment mode.
            if (!user.IsStillValid)
            {
                return (false, _localize[$"The account of user '{user.UserName}' is no longer valid."]);
            }
            return (true, string.Empty);
        }
        /// <summary>
        /// Builds a successful login response: a fresh access token with the user's claims, either
        /// a newly stored refresh token or the one passed in, and the password-expiry flag.
        /// </summary>
        private async Task<UserLoginResponseDTO> GetUserLoginResponseAsync(User user, string refreshToken = null)
        {
            UserLoginResponseDTO userLoginResponseDTO = new UserLoginResponseDTO();
            userLoginResponseDTO.UserName = user.UserName;
            string role = await GetUserRoleAsync(user);
            // The role is read at this moment, so a new access token always carries the user's
            // current role.
            WmToken wmToken = _jwtService.GenerateWmTokenConfiguration(user.Id, user.UserName, user.LastName, user.FirstName, user.AssociatedClientId, role);
            userLoginResponseDTO.IsLoginSucceed = true;
            userLoginResponseDTO.AccessToken = wmToken.AccessToken.Value;
            userLoginResponseDTO.AccessTokenExpirationDateTime_Utc = wmToken.AccessToken.ExpirationTime_Utc;
            // Login passes no token, so the generated refresh token is returned and inserted as a
            // JwtData row; refresh passes the existing value and nothing new is stored.
            if (string.IsNullOrEmpty(refreshToken))
            {
                userLoginResponseDTO.RefreshToken = wmToken.RefreshToken.Value;
                _repository.Insert(wmToken.RefreshToken);
            }
            else
            {
                // The generated refresh token is discarded here and the caller's token keeps its
                // stored expiry.
                userLoginResponseDTO.RefreshToken = refreshToken;
            }
            
            AccountSetting accountSetting = _accountSettingBL.GetCurrentSetting();
            // Expired when the password was never set by the user (epoch marker) or, with
            // expiration enabled, when the last change plus the configured days lies in the past.
            // Example: changed 100 days ago with a 90-day limit gives true.
            userLoginResponseDTO.IsPasswordExpired = user.PasswordLastUpdateDateTime_Utc == DateTime.UnixEpoch 
                || (accountSetting.IsPasswordExpirationEnabled && user.PasswordLastUpdateDateTime_Utc.AddDays(accountSetting.PasswordExpiration_D) < DateTime.UtcNow);
            // Housekeeping on each login or refresh: removes every expired JwtData row of every
            // user, not just this one.
            _repository.DeleteWhere<JwtData>(t => t.ExpirationTime_Utc <= DateTime.UtcNow);
            return userLoginResponseDTO;
        }
        /// <summary>
        /// Logs and broadcasts a user-updated signal so other services can reload their view of the
        /// users.
        /// </summary>
        private void HandleUserDataChanges()
        {
            _logger.LogDebug("UserBL : User List Updated.");
            UserUpdatedInterServiceSignal userUpdatedInterServiceSignal = new UserUpdatedInterServiceSignal();
            // The signal goes to all recipients with an empty client id, so it is not tied to one
            // organization; the payload is the JSON of the signal object.
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage
            {
                Id = userUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(userUpdatedInterServiceSignal),
                AssociatedClientId = string.Empty
            });
        }
        /// <summary>
        /// Creates the Kubernetes resources for every organization already present among the users,
        /// when multiple organizations are allowed. Errors for one organization are logged inside
        /// TryToCreateOrganizationK8sRessources and do not stop the others.
        /// </summary>
        public void PrepareOrganizationRessources()
        {
            try
            {
                if(_deploymentManager.AreMultiOrganisationsAllowed)
                {
                    // Distinct non-empty client ids; users without a client id produce no
                    // resources.
                    List<string> associatedClientIds = _userManager.Users.Select(u => u.AssociatedClientId).Where(ac => !string.IsNullOrEmpty(ac)).Distinct().ToList();
                    foreach (string associatedClientId in associatedClientIds)
                    {
                        TryToCreateOrganizationK8sRessources(associatedClientId);
                    }
                }               
            }
            catch (Exception ex)
            {
                // Only failures outside the per-organization calls reach this handler, for example
                // while reading the user list.
                _logger.LogError("Error during preparing organization ressources error : " + ex.Message);
            }
        }
        /// <summary>
        /// Creates, in the configured namespace, the config map, worker deployment and cluster IP
        /// service of one organization, in that order. It returns false on the first failure;
        /// resources created before that step remain.
        /// </summary>
        private bool TryToCreateOrganizationK8sRessources(string associatedClientId)
        {
            // Uses the in-cluster configuration, so it only works when the server itself runs
            // inside a Kubernetes pod with access to the cluster API.
            try
            {
                // Create config map
                KubernetesClientConfiguration config = KubernetesClientConfiguration.InClusterConfig();
                using IKubernetes k8sClient = new Kubernetes(config);
                // The resource definitions come from K8sFactory and are keyed by the client id;
                // the worker deployment also uses the worker service tag from the launch settings.
                V1ConfigMap createdConfigMap = k8sClient.CoreV1.CreateNamespacedConfigMap(K8sFactory.BuildAndGetK8sConfigMap(associatedClientId, _k8sNamespace), _k8sNamespace);
                _logger.LogDebug("ConfigMap created: " + createdConfigMap.Metadata.Name);
                // Create worker service deployment
                V1Deployment createdDeployment = k8sClient.AppsV1.CreateNamespacedDeployment(K8sFactory.BuildAndGetK8sDeployment(associatedClientId, _k8sNamespace, LaunchSettingService.GetWorkerServiceTag()), _k8sNamespace);
                _logger.LogDebug("Deployment created: " + createdDeployment.Metadata.Name);
                // Create the Cluster IP service
                V1Service createdService = k8sClient.CoreV1.CreateNamespacedService(K8sFactory.BuildAndGetK8sService(associatedClientId, _k8sNamespace), _k8sNamespace);
                _logger.LogDebug("Cluster IP service created: " + createdService.Metadata.Name);
                // True only when all three resources were created.
                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and turned into false so callers decide how to report them.
                _logger.LogError("Error during preparing associated worker service ressources error : " + ex.Message);
                return false; 
            }
        }    
        /// <summary>
        /// True only when the whole user name is a bare email address that MailAddress accepts.
        /// </summary>
        private bool IsValidEmail(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
                return false;

            try
            {
                MailAddress addr = new MailAddress(username);
                return addr.Address == username;
            }
            catch 
            {
                return false;
            }
        }
        /// <summary>
        /// Deletes one user and its refresh tokens through the repository, bypassing the user
        /// manager, and reports the outcome in a DTO instead of throwing.
        /// </summary>
        private DeleteOperationResponseDTO DeleteUser(User user)
        {
            DeleteOperationResponseDTO deleteOperationResponseDTO = new DeleteOperationResponseDTO();
            try
            {
                deleteOperationResponseDTO.ItemId = user.UserName;
                // Token rows are removed first so no JwtData row keeps pointing at a deleted user
                // Id.
                _repository.DeleteWhere<JwtData>(t => t.UserId == user.Id);
                // The user row is deleted through the repository; whatever the repository does
                // with the user's other related rows is not handled here.
                _repository.Delete(user);
                deleteOperationResponseDTO.IsDeleted = true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Cannot delete the user, error: " + ex.Message);
                deleteOperationResponseDTO.IsDeleted = false;
                deleteOperationResponseDTO.ErrorMessage = ex.Message;
            }
            return deleteOperationResponseDTO;
        }

        #endregion
    }
}
