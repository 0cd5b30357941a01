/*
 * Renders a login form for a Blazor client by building its render tree by hand, binding user name
 * and password inputs to one UserLoginRequestDTO wrapped in an EditContext. Pressing Enter or
 * clicking Login validates the form, sets the step to Validating, sends the request through
 * UserService, and then sets a final step that the render tree turns into a status banner. An
 * expired password sends the user to the account page to update the password. A successful login
 * hands off to SessionHandler.LoginAsync. Each time parameters are set, the DTO, edit context,
 * step and error message are all recreated together.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Handlers;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.UserComponents;

public class LoginComponent : WMComponentBase {
#pragma warning disable 1591
    [Inject]
    private IStringLocalizer<LoginComponent>? _localize { get; set; }

    [Inject]
    private UserService? _userService { get; set; }

    [Inject]
    private SessionHandler? _sessionHandler { get; set; }

    [Inject]
    private LocalStoreService? _localStoreService { get; set; }

    [Inject]
    private NavigationManager? _navigationManager { get; set; }

    [Inject]
    private IJSRuntime? JSRuntime { get; set; }
#pragma warning restore 1591

    private EditContext? _editContext;
    private UserLoginRequestDTO? _userLoginRequestDTO;
    private LoginStep _loginStep;
    private string _errorMessage;


    /// <summary>
    /// Nothing here is awaited, so this finishes before the first render. Until it runs,
    /// _editContext is null and BuildRenderTree shows only a spinner.
    /// </summary>
    protected override async Task OnParametersSetAsync() {
        _loginStep = LoginStep.None;
        _errorMessage = string.Empty;
        _userLoginRequestDTO = new UserLoginRequestDTO ();
        // The EditContext wraps the same DTO instance that the input callbacks write into, so
        // Validate checks exactly what the user typed.
        _editContext = new EditContext (_userLoginRequestDTO!);
    }

/// <summary>
/// Catch the enter button event on the user UI to log in
/// representing the Login click button
/// </summary>
/// <param name="args"></param>
    public void HandleKeyDown(KeyboardEventArgs args)
    {
        // Other keys are ignored. The handler is passed to the EditForm, so Enter pressed in
        // either field starts a login just as the button does.
        if (args.Key == "Enter")
        {
            // LoginUserAsync returns void, so this call starts the login and returns before the
            // request completes.
            LoginUserAsync();
        }
    }

    public async void LoginUserAsync() {
        _errorMessage = string.Empty;
        // Validate runs the validators registered by the DataAnnotationsValidator in the form. If
        // it returns false, the step stays as it was and no request is sent.
        if (_editContext!.Validate()) {
            _loginStep = LoginStep.Validating;
            // Rendering here, before the await, shows the "Login in progress..." banner and
            // disables the Login button for as long as the request is pending.
            StateHasChanged();

            // A null result falls to the else branch and sets InError. Because the message was
            // cleared above, the red banner then shows no text.
            var loginResult = await _userService!.LoginUserAPI(_userLoginRequestDTO!);
            if (loginResult is not null) {
                // The expired check comes first, so a result flagged both expired and succeeded is
                // treated as expired and no session is started.
                if (loginResult.IsPasswordExpired) {
                    _errorMessage = _localize!["User password expired"];
                    _loginStep = LoginStep.InError;
                    _navigationManager?.NavigateTo ($"/{"Account"}/{(int)EAccountManagementOperationType.UpdatePassword}?{"UserName"}={_userLoginRequestDTO.UserName}", false, false);
                }
                else if (loginResult.IsLoginSucceed) {
                    // The session handler now owns the rest of the login. This component does not
                    // read anything back from it.
                    _loginStep = LoginStep.IsOK; // this transient state shows the "Session activated" waiting UI while the session initializes
                    await _sessionHandler!.LoginAsync ();
                } else {
                    // The error text comes from the result and is shown as is in the InError
                    // banner.
                    _errorMessage = loginResult.ErrorMessage;
                    _loginStep = LoginStep.InError;
                }
            }
            else {
                _loginStep = LoginStep.InError;
            }
            // This second render, after the await, replaces the Validating banner with the final
            // step's banner and re-enables the button.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals that Blazor uses to diff renders. Each call site needs
    /// its own unique number that stays stable from render to render, and branches must not reuse
    /// each other's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        if (_editContext == null) {
            builder.OpenComponent<SpinnerComponent>(0);
            builder.CloseComponent();
            return;
        }

        // The fragment ignores its EditContext argument and builds its content from this
        // component's own fields.
        RenderFragment<EditContext> formContent = context => formBuilder => BuildLoginForm(formBuilder);

        builder.OpenComponent<EditForm>(1);
        builder.AddComponentParameter(2, "EditContext", _editContext);
        // EditForm has no onkeydown parameter of its own, so this value is passed along as an
        // extra attribute with the callback.
        builder.AddComponentParameter(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddComponentParameter(4, "style", "width:min(420px, 100vw)");
        builder.AddAttribute(5, "ChildContent", formContent);
        builder.CloseComponent();
    }

    private void BuildLoginForm(RenderTreeBuilder builder) {
        // The DTO is copied into a local so that the binding lambdas and field expressions below
        // capture this instance.
        var request = _userLoginRequestDTO!;
        var localize = _localize!;

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "py-3");
        builder.OpenElement(8, "h6");
        builder.AddContent(9, localize["Welcome to WaveManager !"].Value);
        builder.AddMarkupContent(10, "\r\n                <br>\r\n                ");
        builder.AddContent(11, localize["WaveManager is a network administration tool for ALLANOR based products"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n        ");
        builder.OpenComponent<DataAnnotationsValidator>(13);
        builder.CloseComponent();

        // Only one banner is rendered, chosen by the current step. None renders no banner.
        if (_loginStep == LoginStep.IsOK) {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "group mb-3");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col-12 btn  btn-outline-success btn-sm d-flex align-items-center justify-content-left");
            builder.AddAttribute(18, "role", "alert");
            builder.AddAttribute(19, "style", "text-align: left;");
            builder.AddMarkupContent(20, "<i class=\"fas fa-check-circle\"></i>\r\n                    ");
            builder.OpenElement(21, "strong");
            builder.AddAttribute(22, "class", "mx-2");
            builder.AddContent(23, localize["Session activated"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        } else if (_loginStep == LoginStep.Validating) {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "group mb-3");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "col-12 btn  btn-outline-info btn-sm d-flex align-items-center justify-content-left");
            builder.AddAttribute(28, "role", "alert");
            builder.AddAttribute(29, "style", "text-align: left;");
            builder.OpenElement(30, "strong");
            builder.AddAttribute(31, "class", "mx-2");
            builder.AddContent(32, localize["Login in progress..."].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        } else if (_loginStep == LoginStep.InError) {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "group mb-3");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "col-12 btn  btn-outline-danger btn-sm d-flex align-items-center justify-content-left");
            builder.AddAttribute(37, "role", "alert");
            builder.AddAttribute(38, "style", "text-align: left;");
            builder.OpenElement(39, "strong");
            builder.AddAttribute(40, "class", "mx-2");
            builder.AddContent(41, _errorMessage);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        } else if (_loginStep == LoginStep.SessionError) {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "group mb-3");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "col-12 btn  btn-outline-danger btn-sm d-flex align-items-center justify-content-left");
            builder.AddAttribute(46, "role", "alert");
            builder.AddAttribute(47, "style", "text-align: left;");
            builder.OpenElement(48, "strong");
            builder.AddAttribute(49, "class", "mx-2");
            builder.AddContent(50, localize["Session error : "].Value);
            builder.AddContent(51, _errorMessage);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "group");
        builder.OpenElement(54, "label");
        builder.AddAttribute(55, "for", "userNameInput");
        builder.AddContent(56, localize["Username (email)"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(57, "\r\n            ");
        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "input-group");
        builder.AddAttribute(60, "id", "userNameInput");
        builder.OpenElement(61, "input");
        builder.AddAttribute(62, "type", "text");
        builder.AddAttribute(63, "class", "form-control");
        builder.AddAttribute(64, "placeholder", localize["Username (email)"].Value);
        // Together with the binder on the next line, this is the value/onchange pair that @bind
        // produces. UserName is therefore updated on the change event, not on every keystroke.
        builder.AddAttribute(65, "value", BindConverter.FormatValue(request.UserName));
        builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, value => { request.UserName = value; }, request.UserName));
        // This marks "value" as an attribute the browser updates itself, so the renderer keeps its
        // diff in step with what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(67, "\r\n                ");
        builder.AddMarkupContent(68, "<div class=\"input-group-append\"><div class=\"input-group-text\"><span class=\"fas fa-envelope\"></span></div></div>");
        builder.CloseElement();
        builder.AddMarkupContent(69, "\r\n            ");
        // This expression identifies the UserName property of the same DTO, so ValidationMessage
        // shows only that field's errors from the shared EditContext.
        Expression<Func<string>> userNameField = () => request.UserName;
        builder.OpenComponent<ValidationMessage<string>>(70);
        builder.AddComponentParameter(71, "For", userNameField);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(72, "\r\n        ");

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "group");
        builder.OpenElement(75, "label");
        builder.AddAttribute(76, "for", "passwordInput");
        builder.AddContent(77, localize["Password"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(78, "\r\n            ");
        // The password is bound through the PasswordValue and PasswordValueChanged parameter pair.
        // Each change the child reports writes straight into the DTO.
        builder.OpenComponent<PasswordInputComponent>(79);
        builder.AddComponentParameter(80, "CssId", "passwordInput");
        builder.AddComponentParameter(81, "CssClass", "form-control");
        builder.AddComponentParameter(82, "PlaceHolder", localize["Password"].Value);
        builder.AddComponentParameter(83, "PasswordValue", request.Password);
        builder.AddComponentParameter(84, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, value => { request.Password = value; }));
        builder.CloseComponent();
        builder.AddMarkupContent(85, "\r\n            ");
        Expression<Func<string>> passwordField = () => request.Password;
        builder.OpenComponent<ValidationMessage<string>>(86);
        builder.AddComponentParameter(87, "For", passwordField);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(88, "\r\n        <div class=\"hr\"></div>\r\n        ");

        builder.OpenElement(89, "div");
        builder.AddAttribute(90, "class", "group");
        builder.OpenElement(91, "button");
        builder.AddAttribute(92, "type", "button");
        // The click arguments are discarded, because LoginUserAsync takes no parameters.
        builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginUserAsync));
        // The button is disabled only while the step is Validating. Every other step leaves it
        // clickable.
        builder.AddAttribute(94, "disabled", _loginStep == LoginStep.Validating);
        builder.AddAttribute(95, "class", "btn btn-primary btn-account btn-block mt-2");
        builder.AddContent(96, localize["Login"].Value);
        builder.CloseElement();
        builder.CloseElement();

        // This link is shown only when the deployment flag allows it. Its href is "/Account/"
        // followed by the integer value of ForgotPassword.
        if (_deploymentManager.AreAdvancedUsedFeaturesAllowed) {
            builder.AddMarkupContent(97, "<div class=\"hr\"></div>\r\n            ");
            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "account-footer-link");
            builder.OpenElement(100, "a");
            builder.AddAttribute(101, "href", "/Account/" + ((int)EAccountManagementOperationType.ForgotPassword).ToString());
            builder.AddContent(102, localize["Forgot Password?"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // The Register link follows the same pattern, gated by a separate flag and using the
        // Register operation value.
        if (_deploymentManager.AreMultiOrganisationsAllowed) {
            builder.AddMarkupContent(103, "<div class=\"hr\"></div>\r\n            ");
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "account-footer-link");
            builder.OpenElement(106, "a");
            builder.AddAttribute(107, "href", "/Account/" + ((int)EAccountManagementOperationType.Register).ToString());
            builder.AddContent(108, localize["Register?"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}

/// <summary>
/// These are the steps of one login attempt. They select which banner the form renders, and
/// Validating also disables the Login button.
/// </summary>
public enum LoginStep
{
    /// <summary>
    /// This is the starting step, set whenever parameters are set. It shows no banner.
    /// </summary>
    None = 0,
    Validating = 1,
    InError = 2,
    /// <summary>
    /// This step shows the success banner while SessionHandler.LoginAsync runs.
    /// </summary>
    IsOK = 3,
    SessionError = 4
}
