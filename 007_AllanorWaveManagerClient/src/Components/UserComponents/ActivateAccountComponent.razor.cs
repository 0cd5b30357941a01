/*
 * Activates an account from the Username and Token parameters and shows the outcome in a form
 * built in code. OnInitialized copies the two parameters into a request DTO and wraps that DTO in
 * an EditContext. OnInitializedAsync then validates that context. Only if it is valid does it call
 * the user service, raising the in-progress flag around the call and then storing either a
 * localized success message or the returned error text. BuildRenderTree shows a spinner until the
 * EditContext exists. After that it renders an EditForm whose content reflects those flags and
 * messages, a disabled username field, and a link to "/Account/0".
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.UserComponents
{
	public class ActivateAccountComponent : WMComponentBase
	{
		[Inject]
		private UserService _userService { get; set; }

		#region LocalizationInjections

		[Inject]
		private IStringLocalizer<ActivateAccountComponent> _localize { get; set; }

		#endregion

		#region RazorTags
		[Inject] private IJSRuntime JSRuntime { get; set; }

		[Parameter]
		public string Username { get; set; }

		[Parameter]
		public string Token { get; set; }
		#endregion


		/// <summary>
		/// Created in OnInitialized; BuildRenderTree treats null here as "not ready yet" and
		/// renders only a spinner.
		/// </summary>
		EditContext _editContext;
		private UserConfirmationRequestDTO _userActivationRequestDTO;
		private bool _isActivationInProgress;
		private string _successMessage;
		private string _errorMessage;

		/// <summary>
		/// Blazor runs this synchronous hook before OnInitializedAsync, with parameters already
		/// set, so the DTO and EditContext exist before the API call and before the first render.
		/// </summary>
		protected override void OnInitialized()
		{
			_userActivationRequestDTO = new UserConfirmationRequestDTO();
			_userActivationRequestDTO.UserName = Username;
			_userActivationRequestDTO.Token = Token;
			_editContext = new EditContext(_userActivationRequestDTO);
		}

		protected override async Task OnInitializedAsync()
		{
			_successMessage = string.Empty;
			_errorMessage = string.Empty;

			// When validation fails, no request is sent and both messages stay empty, so no alert
			// is shown.
			if (_editContext.Validate())
			{		
				_isActivationInProgress = true;
				// Forces a render while the API call is awaited, so the "in progress" alert and
				// the spinner appear during the call.
				StateHasChanged();

				var redirectResult = await _userService.ActivateUserAPI(_userActivationRequestDTO);
		
				// The flag is cleared before a message is chosen; otherwise the in-progress alert
				// would keep priority over the error alert in BuildFormContent.
				_isActivationInProgress = false;
				if (redirectResult.IsUpdated)
				{
					_successMessage = _localize["The specified account has been successfully activated."];
					StateHasChanged();

				}
				else
				{
					_errorMessage = redirectResult.ErrorMessage;
					StateHasChanged();
				}


			}
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (_editContext == null)
			{
				builder.OpenComponent<SpinnerComponent>(0);
				builder.CloseComponent();
				return;
			}

			builder.OpenComponent<EditForm>(1);
			builder.AddComponentParameter(2, "EditContext", _editContext);
			builder.AddComponentParameter(3, "style", "width:min(420px, 100vw)");
			// The EditContext argument is ignored; each render the lambda returns BuildFormContent
			// as the form's child fragment.
			builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
			builder.CloseComponent();
		}

		private void BuildFormContent(RenderTreeBuilder builder)
		{
			builder.OpenComponent<DataAnnotationsValidator>(0);
			builder.CloseComponent();

			// At most one alert is shown, in priority order success, in-progress, error. Each
			// branch passes its own sequence number (1, 2, 3) so the diff can tell the alerts
			// apart.
			if (!string.IsNullOrWhiteSpace(_successMessage))
			{
				AddAlert(builder, 1, "col-12 btn btn-outline-success btn-sm d-flex align-items-center justify-content-left", _successMessage);
			}
			else if (_isActivationInProgress)
			{
				AddAlert(builder, 2, "col-12 btn  btn-outline-info btn-sm d-flex align-items-center justify-content-left", _localize["Activation in progress..."]);
			}
			else if (!string.IsNullOrWhiteSpace(_errorMessage))
			{
				AddAlert(builder, 3, "col-12 btn  btn-outline-danger btn-sm d-flex align-items-center justify-content-left", _errorMessage);
			}

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "group");
			builder.OpenElement(6, "label");
			builder.AddAttribute(7, "for", "userNameInput");
			builder.AddContent(8, _localize["Username (email)"]);
			builder.CloseElement();

			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "input-group");
			builder.AddAttribute(11, "id", "userNameInput");
			builder.OpenElement(12, "input");
			builder.AddAttribute(13, "type", "text");
			builder.AddAttribute(14, "class", "form-control");
			builder.AddAttribute(15, "placeholder", _localize["Username"]);
			// The field is disabled, so the username shown is the Username parameter; the binder
			// below never receives user input from it.
			builder.AddAttribute(16, "disabled");
			builder.AddAttribute(17, "value", BindConverter.FormatValue(_userActivationRequestDTO.UserName));
			// The binder writes an edited value back into the DTO, and SetUpdatesAttributeName
			// tells the renderer that this event updates "value".
			builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => _userActivationRequestDTO.UserName = value, _userActivationRequestDTO.UserName));
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
			builder.AddMarkupContent(19, "<div class=\"input-group-append\"><div class=\"input-group-text\"><span class=\"fas fa-envelope\"></span></div></div>");
			builder.CloseElement();

			builder.OpenComponent<ValidationMessage<string>>(20);
			// The For expression ties this message to the DTO's UserName, so validation errors for
			// that property appear under the field.
			builder.AddComponentParameter(21, "For", (Expression<Func<string>>)(() => _userActivationRequestDTO.UserName));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "group");
			// The spinner appears alongside the in-progress alert and disappears on the render
			// after the API call returns.
			if (_isActivationInProgress)
			{
				builder.OpenComponent<SpinnerComponent>(24);
				builder.CloseComponent();
			}
			builder.CloseElement();

			builder.AddMarkupContent(25, "<div class=\"hr\"></div>");

			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "account-footer-link");
			builder.OpenElement(28, "a");
			builder.AddAttribute(29, "href", "/Account/0");
			builder.AddContent(30, _localize["Login?"]);
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Wraps the alert in a region keyed by the caller's sequence number, so the inner numbers
		/// 0 to 8 can restart without clashing with the caller's own sequence numbers.
		/// </summary>
		private static void AddAlert(RenderTreeBuilder builder, int sequence, string alertClass, string message)
		{
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "group mb-3");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", alertClass);
			builder.AddAttribute(4, "role", "alert");
			builder.AddAttribute(5, "style", "text-align: left;");
			builder.OpenElement(6, "strong");
			builder.AddAttribute(7, "class", "mx-2");
			builder.AddContent(8, message);
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseRegion();
		}
	}
}
