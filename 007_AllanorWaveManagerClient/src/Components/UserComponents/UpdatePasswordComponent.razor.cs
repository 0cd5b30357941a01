/*
 * Renders a form for changing a user's password and sends it through the user service.
 * OnInitialized puts the Username parameter into a request DTO and wraps that DTO in an
 * EditContext. The render tree binds the old, new and confirm fields to the DTO and shows
 * data-annotation messages for each field. The Enter key and the button both call
 * UpdateUserPasswordAsync, which validates, sets _isUpdateInProgress, awaits the service and
 * stores a success or error text for the next render to show. Unless IsUpdateByAdministrator is
 * set, a successful update also clears the local store and moves to the account page.
 */
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.DTO.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.DTO.Confirmations;

namespace Allanor.WaveManager.Client.Components.UserComponents;

public class UpdatePasswordComponent : WMComponentBase
{
	/// <summary>
	/// Created once in OnInitialized around _userPasswordUpdateRequest; BuildRenderTree shows only
	/// a spinner while it is null.
	/// </summary>
	private EditContext? _editContext;
	/// <summary>
	/// The DTO that every input writes into and that is sent to the service; the ! uses in the
	/// render code rely on OnInitialized having set it.
	/// </summary>
	private UserPasswordUpdateRequestDTO? _userPasswordUpdateRequest;

	[Parameter]
	public string? Username { get; set; }

	[Parameter]
	public bool IsUpdateByAdministrator { get; set; }

	[Inject]
	private IStringLocalizer<UpdatePasswordComponent> _localize { get; set; } = null!;

	[Inject]
	private UserService _userService { get; set; } = null!;

	[Inject]
	private IJSRuntime JSRuntime { get; set; } = null!;

	[Inject]
	private NavigationManager _navigationManager { get; set; } = null!;

	[Inject]
	private LocalStoreService _localStoreService { get; set; } = null!;

	/// <summary>
	/// Blocks a second submit: HandleKeyDown checks it, and while it is true the render tree shows
	/// a spinner in place of the button.
	/// </summary>
	private bool _isUpdateInProgress;
	/// <summary>
	/// The render tree shows at most one status line, in the order success, in-progress, error, so
	/// a leftover success text would hide a later error; both texts are reset at the start of every
	/// attempt.
	/// </summary>
	private string? _successMessage;
	private string? _errorMessage;

	protected override void OnInitialized()
	{
		// Username is copied only here, because OnInitialized runs once per instance; a later
		// change to the parameter does not reach the DTO.
		_userPasswordUpdateRequest = new UserPasswordUpdateRequestDTO()
		{
			UserName = Username
		};

		_editContext = new EditContext(_userPasswordUpdateRequest);
	}

	/// <summary>
	/// Only the key name is checked, so Enter with Shift, Ctrl or Alt held also submits; pressing
	/// Enter while an update runs is ignored because this path looks at _isUpdateInProgress.
	/// </summary>
	public void HandleKeyDown(KeyboardEventArgs args)
	{
		// E.g. test whether the Enter key was pressed (without any modifiers)
		if (args.Key == "Enter" && !_isUpdateInProgress)
		{
			// Not awaited: the async void call returns to this handler at its first await, and the
			// rest of it runs on its own.
			UpdateUserPasswordAsync();
		}
	}

	/// <summary>
	/// async void keeps one handler usable from both the Enter key and the button; any exception
	/// thrown after the first await is not observed by a caller, so a failing service call is
	/// caught here, _isUpdateInProgress is cleared and the error is shown.
	/// </summary>
	private async void UpdateUserPasswordAsync()
	{
		// Cleared before validation so an old message disappears. If Validate fails, no
		// StateHasChanged is called here, but the render that follows the event callback still
		// removes the old text and shows the validation messages.
		_successMessage = string.Empty;
		_errorMessage = string.Empty;

		if (_editContext is not null && _editContext.Validate())
		{
			_isUpdateInProgress = true;
			// Shows the spinner and the in-progress line before the await. Renders after the await
			// need explicit StateHasChanged calls, because the event callback finished when this
			// method first yielded.
			StateHasChanged();
			UpdateOperationResponseDTO response;
			try
			{
				response = await _userService.UpdateUserPasswordAPI(_userPasswordUpdateRequest!);
			}
			catch (Exception ex)
			{
				_isUpdateInProgress = false;
				_errorMessage = ex.Message;
				StateHasChanged();
				return;
			}
			_isUpdateInProgress = false;

			// A null response gives null == true, which is false, so it falls into the error
			// branch.
			if (response?.IsUpdated == true)
			{
				_successMessage = _localize["Password successfully updated"];
				StateHasChanged();

				if(!IsUpdateByAdministrator)
				{
					// Awaited before navigating, so the store is already empty when /Account/0 is
					// reached. The two false arguments mean no full page reload, and a new history
					// entry is added instead of replacing the current one.
					await _localStoreService.ClearAsync();
					_navigationManager.NavigateTo("/Account/0", false, false);
				}

			}
			else
			{
				// A server error gives no response at all.
				_errorMessage = response?.ErrorMessage ?? _localize["No response from server"];
				StateHasChanged();
			}
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (_editContext is null)
		{
			// The integer first arguments tie each frame to a fixed place in this method, so the
			// renderer can match frames between renders; keep them constant and unique when
			// branches are edited.
			builder.OpenComponent<SpinnerComponent>(0);
			builder.CloseComponent();
			return;
		}

		// Values EditForm has no parameter for, here onkeydown and style, are captured and placed
		// on the rendered form element, so Enter pressed in any field bubbles up to HandleKeyDown.
		builder.OpenComponent<EditForm>(1);
		builder.AddComponentParameter(2, "EditContext", _editContext);
		builder.AddComponentParameter(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
		builder.AddComponentParameter(4, "style", "width:min(420px, 100vw)");
		// Rebuilt on every render of this component; the context argument goes unused because the
		// fields read _userPasswordUpdateRequest directly.
		builder.AddComponentParameter(5, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
		{
			if (!IsUpdateByAdministrator)
			{
				formBuilder.OpenElement(6, "div");
				formBuilder.AddAttribute(7, "class", "py-3");
				formBuilder.OpenElement(8, "h6");
				formBuilder.AddContent(9, _localize["Type your information below to change your password"].Value);
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}

			// Hooks into _editContext, so Validate in UpdateUserPasswordAsync checks the DTO's
			// data annotations and fills the ValidationMessage components below.
			formBuilder.OpenComponent<DataAnnotationsValidator>(10);
			formBuilder.CloseComponent();

			// Success is tested first, so after a successful administrator update the success line
			// stays visible until the next attempt clears it.
			if (!string.IsNullOrWhiteSpace(_successMessage))
			{
				formBuilder.OpenElement(11, "div");
				formBuilder.AddAttribute(12, "class", "input-group mb-3");
				formBuilder.OpenElement(13, "div");
				formBuilder.AddAttribute(14, "class", "col-12 btn btn-outline-success btn-sm d-flex align-items-center justify-content-left");
				formBuilder.AddAttribute(15, "role", "alert");
				formBuilder.AddAttribute(16, "style", "text-align: left;");
				formBuilder.OpenElement(17, "strong");
				formBuilder.AddAttribute(18, "class", "mx-2");
				formBuilder.AddContent(19, _successMessage);
				formBuilder.CloseElement();
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}
			else if (_isUpdateInProgress)
			{
				formBuilder.OpenElement(20, "div");
				formBuilder.AddAttribute(21, "class", "input-group mb-3");
				formBuilder.OpenElement(22, "div");
				formBuilder.AddAttribute(23, "class", "col-12 btn  btn-outline-info btn-sm d-flex align-items-center justify-content-left");
				formBuilder.AddAttribute(24, "role", "alert");
				formBuilder.AddAttribute(25, "style", "text-align: left;");
				formBuilder.OpenElement(26, "strong");
				formBuilder.AddAttribute(27, "class", "mx-2");
				formBuilder.AddContent(28, _localize["Updating in progress..."].Value);
				formBuilder.CloseElement();
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}
			else if (!string.IsNullOrWhiteSpace(_errorMessage))
			{
				formBuilder.OpenElement(29, "div");
				formBuilder.AddAttribute(30, "class", "input-group mb-3");
				formBuilder.OpenElement(31, "div");
				formBuilder.AddAttribute(32, "class", "col-12 btn  btn-outline-danger btn-sm d-flex align-items-center justify-content-left");
				formBuilder.AddAttribute(33, "role", "alert");
				formBuilder.AddAttribute(34, "style", "text-align: left;");
				formBuilder.OpenElement(35, "strong");
				formBuilder.AddAttribute(36, "class", "mx-2");
				formBuilder.AddContent(37, _errorMessage);
				formBuilder.CloseElement();
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}

			// User name (read only)
			formBuilder.OpenElement(38, "div");
			formBuilder.AddAttribute(39, "class", "mb-3 d-flex flex-column");
			formBuilder.OpenElement(40, "label");
			formBuilder.AddAttribute(41, "for", "userNameInput");
			formBuilder.AddContent(42, _localize["Username (email)"].Value);
			formBuilder.CloseElement();
			formBuilder.OpenElement(44, "div");
			formBuilder.AddAttribute(45, "class", "input-group");
			formBuilder.AddAttribute(46, "id", "userNameInput");
			formBuilder.OpenElement(47, "input");
			formBuilder.AddAttribute(48, "type", "text");
			formBuilder.AddAttribute(49, "class", "form-control");
			formBuilder.AddAttribute(50, "placeholder", _localize["Username"].Value);
			formBuilder.AddAttribute(51, "disabled");
			// The value comes from the DTO, which was filled from the Username parameter; the
			// disabled attribute makes the field read-only in the page.
			formBuilder.AddAttribute(52, "value", BindConverter.FormatValue(_userPasswordUpdateRequest!.UserName));
			formBuilder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => { _userPasswordUpdateRequest!.UserName = value; }, _userPasswordUpdateRequest!.UserName));
			// Tells the renderer that the onchange binder updates the value attribute, so its
			// diffing keeps the two in step.
			formBuilder.SetUpdatesAttributeName("value");
			formBuilder.CloseElement();
			// Raw markup is inserted as one block and is not diffed element by element.
			formBuilder.AddMarkupContent(55, "<div class=\"input-group-append\"><div class=\"input-group-text\"><span class=\"fas fa-envelope\"></span></div></div>");
			formBuilder.CloseElement();
			formBuilder.OpenComponent<ValidationMessage<string?>>(57);
			// ValidationMessage finds its errors by the property named in the For expression, so
			// it must point at the same DTO property the field above writes.
			formBuilder.AddComponentParameter(58, "For", (Expression<Func<string?>>)(() => _userPasswordUpdateRequest!.UserName));
			formBuilder.CloseComponent();
			formBuilder.CloseElement();

			// Old password
			formBuilder.OpenElement(60, "div");
			formBuilder.AddAttribute(61, "class", "mb-3 d-flex flex-column");
			formBuilder.OpenElement(62, "label");
			formBuilder.AddAttribute(63, "for", "oldPasswordInput");
			formBuilder.AddContent(64, _localize["Old password"].Value);
			formBuilder.CloseElement();
			// The value goes in through PasswordValue and comes back through PasswordValueChanged
			// into the DTO; the callback is bound to this component, so each change re-renders the
			// form.
			formBuilder.OpenComponent<PasswordInputComponent>(66);
			formBuilder.AddComponentParameter(67, "CssId", "oldPasswordInput");
			formBuilder.AddComponentParameter(68, "CssClass", "form-control");
			formBuilder.AddComponentParameter(69, "PlaceHolder", _localize["Old password"].Value);
			formBuilder.AddComponentParameter(70, "PasswordValue", _userPasswordUpdateRequest!.OldPassword);
			formBuilder.AddComponentParameter(71, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _userPasswordUpdateRequest!.OldPassword = value; }));
			formBuilder.CloseComponent();
			formBuilder.OpenComponent<ValidationMessage<string?>>(73);
			formBuilder.AddComponentParameter(74, "For", (Expression<Func<string?>>)(() => _userPasswordUpdateRequest!.OldPassword));
			formBuilder.CloseComponent();
			formBuilder.CloseElement();

			// New password
			formBuilder.OpenElement(76, "div");
			formBuilder.AddAttribute(77, "class", "mb-3 d-flex flex-column");
			formBuilder.OpenElement(78, "label");
			formBuilder.AddAttribute(79, "for", "newPasswordInput");
			formBuilder.AddContent(80, _localize["New password"].Value);
			formBuilder.CloseElement();
			formBuilder.OpenComponent<PasswordInputComponent>(82);
			formBuilder.AddComponentParameter(83, "CssId", "newPasswordInput");
			formBuilder.AddComponentParameter(84, "CssClass", "form-control");
			formBuilder.AddComponentParameter(85, "PlaceHolder", _localize["New password"].Value);
			formBuilder.AddComponentParameter(86, "PasswordValue", _userPasswordUpdateRequest!.NewPassword);
			formBuilder.AddComponentParameter(87, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _userPasswordUpdateRequest!.NewPassword = value; }));
			formBuilder.CloseComponent();
			formBuilder.OpenComponent<ValidationMessage<string?>>(89);
			formBuilder.AddComponentParameter(90, "For", (Expression<Func<string?>>)(() => _userPasswordUpdateRequest!.NewPassword));
			formBuilder.CloseComponent();
			formBuilder.CloseElement();

			// Confirmation of the new password
			formBuilder.OpenElement(92, "div");
			formBuilder.AddAttribute(93, "class", "mb-3 d-flex flex-column");
			formBuilder.OpenElement(94, "label");
			formBuilder.AddAttribute(95, "for", "confirmNewPasswordInput");
			formBuilder.AddContent(96, _localize["Confirm new password"].Value);
			formBuilder.CloseElement();
			// This component does no comparison of its own between this value and the new
			// password; any rule that they match has to come from the DTO's annotations checked by
			// Validate.
			formBuilder.OpenComponent<PasswordInputComponent>(98);
			formBuilder.AddComponentParameter(99, "CssId", "confirmNewPasswordInput");
			formBuilder.AddComponentParameter(100, "CssClass", "form-control");
			formBuilder.AddComponentParameter(101, "PlaceHolder", _localize["Confirm new password"].Value);
			formBuilder.AddComponentParameter(102, "PasswordValue", _userPasswordUpdateRequest!.ConfirmNewPassword);
			formBuilder.AddComponentParameter(103, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { _userPasswordUpdateRequest!.ConfirmNewPassword = value; }));
			formBuilder.CloseComponent();
			formBuilder.OpenComponent<ValidationMessage<string?>>(105);
			formBuilder.AddComponentParameter(106, "For", (Expression<Func<string?>>)(() => _userPasswordUpdateRequest!.ConfirmNewPassword));
			formBuilder.CloseComponent();
			formBuilder.CloseElement();

			formBuilder.AddMarkupContent(107, "<div class=\"hr\"></div>");

			formBuilder.OpenElement(108, "div");
			formBuilder.AddAttribute(109, "class", "row mb-2");
			// While an update runs, the button is replaced by a spinner, which together with the
			// check in HandleKeyDown stops a repeated request.
			if (!_isUpdateInProgress)
			{
				formBuilder.OpenElement(110, "div");
				formBuilder.AddAttribute(111, "class", "col-12");
				formBuilder.OpenElement(112, "button");
				// type button keeps a click from submitting the form. The EditForm has no submit
				// handler, and validation runs inside UpdateUserPasswordAsync instead.
				formBuilder.AddAttribute(113, "type", "button");
				// The parameterless method is taken as an Action, so the mouse event arguments are
				// dropped.
				formBuilder.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateUserPasswordAsync));
				formBuilder.AddAttribute(115, "class", "btn btn-primary btn-account btn-block mt-2");
				formBuilder.AddContent(116, _localize["Update password"].Value);
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}
			else
			{
				formBuilder.OpenComponent<SpinnerComponent>(117);
				formBuilder.CloseComponent();
			}
			formBuilder.CloseElement();

			// The login link is shown only for users changing their own password, the same case
			// that navigates to /Account/0 after a successful update.
			if (!IsUpdateByAdministrator)
			{
				formBuilder.AddMarkupContent(118, "<div class=\"hr\"></div>");
				formBuilder.OpenElement(119, "div");
				formBuilder.AddAttribute(120, "class", "account-footer-link");
				formBuilder.OpenElement(121, "a");
				formBuilder.AddAttribute(122, "href", "/Account/0");
				formBuilder.AddContent(123, _localize["Login?"].Value);
				formBuilder.CloseElement();
				formBuilder.CloseElement();
			}
		}));
		builder.CloseComponent();
	}
}
