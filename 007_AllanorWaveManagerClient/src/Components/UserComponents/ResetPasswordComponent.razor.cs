/*
 * Renders a password reset form and sends the reset request. OnInitialized copies the Username and
 * Token parameters into a request object and wraps it in an EditContext. BuildRenderTree and
 * BuildFormContent then draw the fields, buttons and banners from that object and from three state
 * fields. The button or the Enter key calls ResetUserPasswordAsync. It validates through the same
 * EditContext, calls UserService, updates the state fields and re-renders. IsResetByAdministrator
 * decides whether the user is logged out and sent to the login page after success, and whether the
 * heading and login link are shown.
 */
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UserComponents
{
	/// <summary>
	/// Blazor component for user password reset
	/// </summary>
    public class ResetPasswordComponent : WMComponentBase
    {
		/// <summary>
		/// Built once in OnInitialized over _userPasswordResetRequest. It drives both the EditForm
		/// and the validation run before submitting.
		/// </summary>
		private EditContext _editContext;

		[Parameter]
		public string Username { get; set; }
		[Parameter]
		public bool IsResetByAdministrator { get; set; }
		[Parameter]
		public string Token { get; set; }

		[Inject]
		private IStringLocalizer<ResetPasswordComponent> _localize { get; set; }
		[Inject]
		private UserService _userService { get; set; }
		[Inject]
		private NavigationManager _navigationManager { get; set; }
		[Inject]
		private LocalStoreService _localStoreService { get; set; }
		[Inject]
		private IJSRuntime JSRuntime { get; set; }

		/// <summary>
		/// Request whose fields are bound two-way to the inputs below. Its UserName and Token come
		/// only from the parameters as they were at initialization.
		/// </summary>
		private UserPasswordResetRequestDTO _userPasswordResetRequest;
		private string _passwordOperationDescription;

		/// <summary>
		/// Together these fields choose one banner. A non-blank success message wins over the
		/// in-progress banner, which wins over a non-blank error message.
		/// </summary>
		private bool _isResetInProgress = false;
		private string _successMessage = null;
		private string _errorMessage = null;

		#region Existing profile on Edit case

		/// <summary>
		/// Initialize elements function
		/// </summary>
		protected override void OnInitialized()
		{
			// OnInitialized runs once per component instance. Later changes to Username or Token
			// are not copied into the request.
			_userPasswordResetRequest = new UserPasswordResetRequestDTO();
			_userPasswordResetRequest.UserName = Username;
			_userPasswordResetRequest.Token = Token;
			_editContext = new EditContext(_userPasswordResetRequest);
		}

		#endregion

		public void HandleKeyDown(KeyboardEventArgs args)
		{
			// Lets Enter submit the form. The in-progress check stops a second request from
			// starting while one is awaited. The call is not awaited here.
			if (args.Key == "Enter" && !_isResetInProgress)
			{
				ResetUserPasswordAsync();
			}
		}

		/// <summary>
		/// Modify user password operation
		/// </summary>
		private async void ResetUserPasswordAsync()
		{
			// Empties both messages so a banner from an earlier attempt no longer wins the banner
			// check on the next render.
			_successMessage = string.Empty;
			_errorMessage = string.Empty;

			// Check if user profil is valid
			if (_editContext.Validate() == true)
			{
				// Re-renders before the await so the in-progress banner replaces any banner and
				// the spinner replaces the submit button while the request runs.
				_isResetInProgress = true;
				StateHasChanged();

				// The administrator flag is passed through, so the service can treat an admin
				// reset differently from a self-service one.
				var result = await _userService.ResetUserPasswordAPI(_userPasswordResetRequest, IsResetByAdministrator);

				// Cleared whatever the outcome, so the button returns after a failure.
				_isResetInProgress = false;
				if (result.IsUpdated == true)
				{
					_successMessage = _localize["Password successfully reset"];
					StateHasChanged();

					// For a self-service reset, local storage is cleared before leaving. The URL
					// is built from the enum's integer value, giving a path of the form
					// /Account/{number}.
					if (IsResetByAdministrator == false)
					{
						await _localStoreService.ClearAsync();
						_navigationManager.NavigateTo($"/{"Account"}/{(int)EAccountManagementOperationType.Login}");
					}
				}
				else
				{
					// Shows the service's error text. If it is blank, no banner appears.
					_errorMessage = result.ErrorMessage;
					StateHasChanged();
				}
				
			}
		}

		/// <summary>
		/// Builds the component layout
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// Shows a spinner instead of the form while no EditContext exists.
			if (_editContext == null)
			{
				builder.OpenComponent<SpinnerComponent>(0);
				builder.CloseComponent();
				return;
			}

			// Sequence numbers must be fixed per source position so Blazor can diff renders. This
			// method uses 0 to 5 and BuildFormContent uses 6 and up.
			builder.OpenComponent<EditForm>(1);
			builder.AddComponentParameter(2, "EditContext", _editContext);
			// EditForm captures unmatched parameters such as onkeydown and style and puts them on
			// the rendered form element. Pressing Enter in any field therefore reaches
			// HandleKeyDown.
			builder.AddComponentParameter(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
			builder.AddComponentParameter(4, "style", "width:min(420px, 100vw)");
			// The lambda ignores the supplied EditContext and returns BuildFormContent as the
			// fragment, which reads _editContext's model fields directly.
			builder.AddComponentParameter(5, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
			builder.CloseComponent();
		}

		/// <summary>
		/// Builds the content of the reset form
		/// </summary>
		private void BuildFormContent(RenderTreeBuilder builder)
		{
			// The heading is only shown when users reset their own password.
			if (!IsResetByAdministrator)
			{
				builder.OpenElement(6, "div");
				builder.AddAttribute(7, "class", "py-3");
				builder.OpenElement(8, "h6");
				builder.AddContent(9, _localize["Type your information below to reset your password"].Value);
				builder.CloseElement();
				builder.CloseElement();
			}

			// Registers data-annotation validation on the form's EditContext. Without it,
			// _editContext.Validate() would check no attributes and the ValidationMessage
			// components would stay empty.
			builder.OpenComponent<DataAnnotationsValidator>(10);
			builder.CloseComponent();

			// After a successful reset, the success banner hides the in-progress and error
			// banners.
			if (!string.IsNullOrWhiteSpace(_successMessage))
			{
				builder.OpenElement(11, "div");
				builder.AddAttribute(12, "class", "input-group mb-3");
				builder.OpenElement(13, "div");
				builder.AddAttribute(14, "class", "col-12 btn btn-outline-success btn-sm d-flex align-items-center justify-content-left");
				builder.AddAttribute(15, "role", "alert");
				builder.AddAttribute(16, "style", "text-align: left;");
				builder.OpenElement(17, "strong");
				builder.AddAttribute(18, "class", "mx-2");
				builder.AddContent(19, _successMessage);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (_isResetInProgress)
			{
				builder.OpenElement(20, "div");
				builder.AddAttribute(21, "class", "input-group mb-3");
				builder.OpenElement(22, "div");
				builder.AddAttribute(23, "class", "col-12 btn  btn-outline-info btn-sm d-flex align-items-center justify-content-left");
				builder.AddAttribute(24, "role", "alert");
				builder.AddAttribute(25, "style", "text-align: left;");
				builder.OpenElement(26, "strong");
				builder.AddAttribute(27, "class", "mx-2");
				builder.AddContent(28, _localize["Updating in progress..."].Value);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}
			else if (!string.IsNullOrWhiteSpace(_errorMessage))
			{
				builder.OpenElement(29, "div");
				builder.AddAttribute(30, "class", "input-group mb-3");
				builder.OpenElement(31, "div");
				builder.AddAttribute(32, "class", "col-12 btn  btn-outline-danger btn-sm d-flex align-items-center justify-content-left");
				builder.AddAttribute(33, "role", "alert");
				builder.AddAttribute(34, "style", "text-align: left;");
				builder.OpenElement(35, "strong");
				builder.AddAttribute(36, "class", "mx-2");
				builder.AddContent(37, _errorMessage);
				builder.CloseElement();
				builder.CloseElement();
				builder.CloseElement();
			}

			// User name (read only)
			builder.OpenElement(38, "div");
			builder.AddAttribute(39, "class", "mb-3 d-flex flex-column");
			builder.OpenElement(40, "label");
			builder.AddAttribute(41, "for", "userNameInput");
			builder.AddContent(42, _localize["Username (email)"].Value);
			builder.CloseElement();
			builder.OpenElement(44, "div");
			builder.AddAttribute(45, "class", "input-group");
			builder.AddAttribute(46, "id", "userNameInput");
			builder.OpenElement(47, "input");
			builder.AddAttribute(48, "type", "text");
			builder.AddAttribute(49, "class", "form-control");
			builder.AddAttribute(50, "placeholder", _localize["Username"].Value);
			// The username input is disabled, so its onchange binder cannot fire from user input.
			// The field just displays the value set at initialization.
			builder.AddAttribute(51, "disabled", true);
			builder.AddAttribute(52, "value", BindConverter.FormatValue(_userPasswordResetRequest.UserName));
			builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, value => _userPasswordResetRequest.UserName = value, _userPasswordResetRequest.UserName));
			// Marks value as the attribute the onchange binder updates, so Blazor keeps the DOM
			// value in step with the bound field.
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
			// Static markup is added as one block and not diffed element by element.
			builder.AddMarkupContent(55, "<div class=\"input-group-append\"><div class=\"input-group-text\"><span class=\"fas fa-envelope\"></span></div></div>");
			builder.CloseElement();
			// Shows validation errors for UserName, even though the field can't be edited here.
			builder.OpenComponent<ValidationMessage<string>>(57);
			builder.AddComponentParameter(58, "For", (Expression<Func<string>>)(() => _userPasswordResetRequest.UserName));
			builder.CloseComponent();
			builder.CloseElement();

			// New password
			builder.OpenElement(60, "div");
			builder.AddAttribute(61, "class", "mb-3 d-flex flex-column");
			builder.OpenElement(62, "label");
			builder.AddAttribute(63, "for", "newPasswordInput");
			builder.AddContent(64, _localize["New password"].Value);
			builder.CloseElement();
			builder.OpenComponent<PasswordInputComponent>(66);
			builder.AddComponentParameter(67, "CssId", "newPasswordInput");
			builder.AddComponentParameter(68, "CssClass", "form-control");
			builder.AddComponentParameter(69, "PlaceHolder", _localize["New password"].Value);
			// PasswordValue and PasswordValueChanged form a two-way binding. Each change is
			// written straight into the request's NewPassword.
			builder.AddComponentParameter(70, "PasswordValue", _userPasswordResetRequest.NewPassword);
			builder.AddComponentParameter(71, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, value => _userPasswordResetRequest.NewPassword = value));
			builder.CloseComponent();
			builder.OpenComponent<ValidationMessage<string>>(73);
			builder.AddComponentParameter(74, "For", (Expression<Func<string>>)(() => _userPasswordResetRequest.NewPassword));
			builder.CloseComponent();
			builder.CloseElement();

			// Confirm new password
			builder.OpenElement(76, "div");
			builder.AddAttribute(77, "class", "mb-3 d-flex flex-column");
			builder.OpenElement(78, "label");
			builder.AddAttribute(79, "for", "confirmNewPasswordInput");
			builder.AddContent(80, _localize["Confirm new password"].Value);
			builder.CloseElement();
			builder.OpenComponent<PasswordInputComponent>(82);
			builder.AddComponentParameter(83, "CssId", "confirmNewPasswordInput");
			builder.AddComponentParameter(84, "CssClass", "form-control");
			builder.AddComponentParameter(85, "PlaceHolder", _localize["Confirm new password"].Value);
			// Same two-way binding as the new-password input, targeting ConfirmNewPassword.
			builder.AddComponentParameter(86, "PasswordValue", _userPasswordResetRequest.ConfirmNewPassword);
			builder.AddComponentParameter(87, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, value => _userPasswordResetRequest.ConfirmNewPassword = value));
			builder.CloseComponent();
			builder.OpenComponent<ValidationMessage<string>>(89);
			builder.AddComponentParameter(90, "For", (Expression<Func<string>>)(() => _userPasswordResetRequest.ConfirmNewPassword));
			builder.CloseComponent();
			builder.CloseElement();

			builder.AddMarkupContent(91, "<div class=\"hr\"></div>");

			// Submit button
			builder.OpenElement(92, "div");
			builder.AddAttribute(93, "class", "row mb-2");
			// While a request is running, a spinner replaces the button so it can't be clicked
			// again.
			if (!_isResetInProgress)
			{
				builder.OpenElement(94, "div");
				builder.AddAttribute(95, "class", "col-12");
				builder.OpenElement(96, "button");
				builder.AddAttribute(97, "type", "button");
				// The method group takes no arguments, so the mouse event data is discarded. Like
				// the Enter key, the click starts the reset without awaiting it.
				builder.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetUserPasswordAsync));
				builder.AddAttribute(99, "class", "btn btn-primary btn-account btn-block mt-2");
				builder.AddContent(100, _localize["Reset password"].Value);
				builder.CloseElement();
				builder.CloseElement();
			}
			else
			{
				builder.OpenComponent<SpinnerComponent>(101);
				builder.CloseComponent();
			}
			builder.CloseElement();

			// The link back to login is only shown for self-service resets. It uses the same route
			// the code navigates to after success.
			if (!IsResetByAdministrator)
			{
				builder.AddMarkupContent(102, "<div class=\"hr\"></div>");
				builder.OpenElement(103, "div");
				builder.AddAttribute(104, "class", "account-footer-link");
				builder.OpenElement(105, "a");
				builder.AddAttribute(106, "href", $"/{"Account"}/{(int)EAccountManagementOperationType.Login}");
				builder.AddContent(107, _localize["Login?"].Value);
				builder.CloseElement();
				builder.CloseElement();
			}
		}
	}
}
