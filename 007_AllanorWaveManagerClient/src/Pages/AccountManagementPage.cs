/*
 * Hosts the account workflows, choosing one child component from a single operation value and
 * drawing it inside a styled full-screen panel. The workflows are login, email confirmation,
 * activation, forgotten, reset and updated passwords, organisation registration and
 * incompatible-server handling. The operation arrives as an int route parameter, and its setter
 * can downgrade it to Login when the deployment forbids advanced features. OnInitializedAsync may
 * then override it from the user status reported by the server. OnParametersSet reads UserName and
 * Token from the query string and falls back to Login when a workflow lacks them, so
 * BuildRenderTree only switches on the resulting value.
 */
using Allanor.WaveManager.Client.Components.UserComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.Enums;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// The parameterless route leaves ManagementOperationType unset, so the field keeps its default
    /// enum value. Any value not named in the render switch shows the login form.
    /// </summary>
    [Route("Account")]
    [Route("Account/{ManagementOperationType:int}")]
    public class AccountManagementPage : WMComponentBase
    {
        #region Properties

        [Parameter]
        public int ManagementOperationType
        {
            get { return (int)_managementOperationType; }
            set
            {
                // Setting the value the field already holds is ignored, so a repeated parameter
                // push does not re-run the gating below.
                if (value != (int)_managementOperationType)
                {
                    // Prevent some pages access if Advanced Used Features are forbidden
                    if (!_deploymentManager.AreAdvancedUsedFeaturesAllowed)
                    {
                        // Any int is cast, even one with no named member; such a value falls to
                        // the default branch and becomes Login.
                        EAccountManagementOperationType newValue = (EAccountManagementOperationType)value;

                        switch (newValue)
                        {
                            // Only these five token- or email-based workflows stay reachable when
                            // advanced features are off. For example, CreateOrganisationAccount or
                            // Disconnect requested through the route becomes Login.
                            case EAccountManagementOperationType.ConfirmEmail:
                            case EAccountManagementOperationType.ActivateAccount:
                            case EAccountManagementOperationType.ForgotPassword:
                            case EAccountManagementOperationType.ResetPassword:
                            case EAccountManagementOperationType.UpdatePassword:
                                break;
                            default:
                                newValue = EAccountManagementOperationType.Login;
                                break;
                        }

                        _managementOperationType = newValue;
                    }
                    else
                    {
                        // With advanced features allowed the value is taken as given, including
                        // undefined ints, which BuildRenderTree renders as the login form.
                        _managementOperationType = (EAccountManagementOperationType)value;
                    }
                }
            }
        }

        #endregion

        #region Injections

        [Inject] private IJSRuntime                 JSRuntime { get; set; }
        [Inject] private NavigationManager          _navigationManager { get; set; }
        [Inject] private UserService                _userService { get; set; }

        #endregion

        #region Variables

        /// <summary>
        /// Inline stylesheet emitted as raw markup at the top of every render; it styles the page
        /// body and the account panel classes used below.
        /// </summary>
        private const string AccountStyles = @"<style>
    body {
        margin: 0;
        color: #016098;
        font: 600 16px/18px 'Open Sans',sans-serif;
    }

    a {
        color: inherit;
        text-decoration: none
    }

    .account-wrap {
        margin: auto;
        width: min(500px, 100%);
        height: 100%;
        position: absolute;
        right: 0;
        box-shadow: 0 12px 15px 0 rgba(0,0,0,.24),0 17px 50px 0 rgba(0,0,0,.19);
    }

    .account-html {
        width: 100%;
        height: 100%;
        padding: 30px 40px 30px 40px;
        background-color: #fff;
        opacity: 0.9;
        display: flex;
        flex-direction: column;
        height: 100vh;
        overflow-y: auto;
    }

    .account-form {
        margin-bottom: 15px;
    }

    .account-form .group {
        margin-bottom: 15px;
    }

    .account-form .group .button {
        width: 100%;
        color: #fff;
        display: block;
    }

    .account-form .group .button {
        border: none;
        padding: 15px 20px;
        border-radius: 25px;
        background: rgba(255,255,255,.1);
    }

    .account-form .group .label {
        color: #aaa;
        font-size: 12px;
    }

    .account-form .group .button {
        background: #1161ee;
    }

    .btn-account{
        background-color: #225e9d;
        border-color: #225e9d;
    }

    .btn-account:hover {
        color: #fff;
        background-color: #225e9d;
        border-color: #225e9d;
    }

    .account-form .hr {
        height: 2px;
        margin: 20px 0 20px 0;
        background: rgba(255,255,255,.2);
    }

    .account-footer-link {
        text-align: center;
    }
</style>

";

        private EAccountManagementOperationType     _managementOperationType;

        /// <summary>
        /// Username and token start empty and are overwritten only when the query string carries
        /// them. Values from an earlier URL therefore survive a later parameter set whose URL lacks
        /// those keys.
        /// </summary>
        private string                              _username = string.Empty;
        private string                              _token = string.Empty;

        #endregion

        #region Life

        /// <summary>
        /// On first load Blazor calls this after OnInitializedAsync completes, and again on every
        /// parameter change. The query string is re-read each time, and the fallbacks below apply
        /// to whatever operation initialization or the setter left.
        /// </summary>
        protected override void OnParametersSet()
        {
            // First, get url parameters (if they exist for example, for ConfirmMail or PwdReset operations)
            Uri uri = _navigationManager.ToAbsoluteUri(_navigationManager.Uri);
            Dictionary<string, Microsoft.Extensions.Primitives.StringValues> query = QueryHelpers.ParseQuery(uri.Query);
            if (query.TryGetValue("UserName", out Microsoft.Extensions.Primitives.StringValues usernameQuery))
                _username = usernameQuery;
            if (query.TryGetValue("Token", out Microsoft.Extensions.Primitives.StringValues tokenQuery))
                _token = tokenQuery;

            // Example: a ResetPassword link with UserName but no Token passes this check and
            // renders ResetPasswordComponent with an empty token, while a link with no UserName
            // drops to Login.
            if (_managementOperationType == EAccountManagementOperationType.UpdatePassword || _managementOperationType == EAccountManagementOperationType.ResetPassword)
            {
                if (String.IsNullOrEmpty(_username))
                    _managementOperationType = EAccountManagementOperationType.Login;
            }
            // Confirmation and activation need both values; if either one is missing, the user is
            // sent to Login instead.
            if (_managementOperationType == EAccountManagementOperationType.ConfirmEmail || _managementOperationType == EAccountManagementOperationType.ActivateAccount)
            {
                if (String.IsNullOrEmpty(_username) || String.IsNullOrEmpty(_token))
                    _managementOperationType = EAccountManagementOperationType.Login;
            }
        }

        /// <summary>
        /// Runs only for single-organisation deployments and writes the field directly, bypassing
        /// the setter's advanced-features gate. Disconnect and CreateOrganisationAccount can
        /// therefore be reached here even when the route could not reach them.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            if (!_deploymentManager.AreMultiOrganisationsAllowed)
            {
                // This initial Uninitiated is always replaced, either by the server's answer or by
                // NotConnected when the call throws. It only takes effect if the server itself
                // reports it.
                EUserStatus userStatus = EUserStatus.Uninitiated;
                try
                {
                    userStatus = await _userService.GetUserStatusAsync();
                }
                catch (Exception)
                {
                    // Server seems offline
                    userStatus = EUserStatus.NotConnected;
                }

                // Incompatible leads to the HandleIncompatibleComponent view. Uninitiated means no
                // account exists yet, so registration of the first organisation account is shown.
                if (userStatus == EUserStatus.Incompatible)
                    _managementOperationType = EAccountManagementOperationType.Disconnect;
                else if (userStatus == EUserStatus.Uninitiated) // Here no user exists in database, try to register a new one
                    _managementOperationType = EAccountManagementOperationType.CreateOrganisationAccount;
                else // Here Server is currently offline, only allow the user to login
                {
                    // Any other status is treated as the server being offline. Only Login and
                    // UpdatePassword are kept in that case.
                    if (_managementOperationType != EAccountManagementOperationType.Login && _managementOperationType != EAccountManagementOperationType.UpdatePassword)
                        _managementOperationType = EAccountManagementOperationType.Login;
                }
            }
        }

        #endregion

        #region Render

        /// <summary>
        /// Each switch branch uses its own sequence numbers, so changing the operation replaces the
        /// child component rather than reusing the previous one's position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, AccountStyles);

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "style", "background-image: url('/icons/cover.jpg'); background-size: cover; background-position: center; background-repeat: no-repeat; width:100vw; height:100vh;");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "account-wrap");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "account-html");
            builder.AddMarkupContent(7, "<div class=\"login-logo d-flex align-items-center justify-content-center py-3\"><img style=\"width:30px;\" class=\"me-2\" src=\"/icons/WaveManager.png\">\r\n    <b style=\"font-size: 2.5rem;\">WaveManager</b></div>\r\n");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "account-form");
            // This switch is the only place that maps an operation to a component. Parameter names
            // are passed as strings and must match each child's declared parameter names exactly,
            // or rendering fails.
            switch (_managementOperationType)
            {
                case EAccountManagementOperationType.ConfirmEmail:
                    builder.OpenComponent<ConfirmEmailComponent>(10);
                    builder.AddComponentParameter(11, "Username", _username);
                    builder.AddComponentParameter(12, "Token", _token);
                    builder.CloseComponent();
                    break;
                case EAccountManagementOperationType.ActivateAccount:
                    builder.OpenComponent<ActivateAccountComponent>(13);
                    builder.AddComponentParameter(14, "Username", _username);
                    builder.AddComponentParameter(15, "Token", _token);
                    builder.CloseComponent();
                    break;
                case EAccountManagementOperationType.ForgotPassword:
                    builder.OpenComponent<ForgotPasswordComponent>(16);
                    builder.CloseComponent();
                    break;
                case EAccountManagementOperationType.ResetPassword:
                    builder.OpenComponent<ResetPasswordComponent>(17);
                    builder.AddComponentParameter(18, "Username", _username);
                    builder.AddComponentParameter(19, "Token", _token);
                    // This page always passes false for the administrator flags, here and in the
                    // UpdatePassword and registration branches.
                    builder.AddComponentParameter(20, "IsResetByAdministrator", false);
                    builder.CloseComponent();
                    break;
                case EAccountManagementOperationType.UpdatePassword:
                    builder.OpenComponent<UpdatePasswordComponent>(21);
                    builder.AddComponentParameter(22, "Username", _username);
                    builder.AddComponentParameter(23, "IsUpdateByAdministrator", false);
                    builder.CloseComponent();
                    break;
                case EAccountManagementOperationType.CreateOrganisationAccount:
                    builder.OpenComponent<RegisterComponent>(24);
                    builder.AddComponentParameter(25, "IsForOrganizationRegistration", true);
                    builder.AddComponentParameter(26, "IsResgisterByAdministrator", false);
                    builder.CloseComponent();
                    break;
                case EAccountManagementOperationType.Disconnect:
                    builder.OpenComponent<HandleIncompatibleComponent>(27);
                    builder.CloseComponent();
                    break;
                // Login and any operation not listed above, including undefined values, render the
                // login form.
                default:
                    builder.OpenComponent<LoginComponent>(28);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();

            builder.AddMarkupContent(29, "\r\n<img src=\"/icons/logo-allanor.png\" alt=\"ALLANOR\" style=\"margin-top: auto;\">");
            // Closes the panel, wrap and background divs from inner to outer. The logo image sits
            // last in the flex column, and margin-top auto pushes it to the bottom.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
