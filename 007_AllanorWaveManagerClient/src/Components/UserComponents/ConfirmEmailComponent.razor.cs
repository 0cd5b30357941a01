/*
 * Confirms a user's email address as soon as the component loads, using the username and token
 * supplied as component parameters. OnInitialized copies both values into a request object and
 * wraps that object in an edit context. OnInitializedAsync validates the context, calls the user
 * service once, and stores the outcome in the success or error message field. The render methods
 * read those fields and the in-progress flag to pick one status alert, show a spinner during the
 * call, and display the username read-only with a link back to login.
 */
#region Using Directives

using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Client.Components.SharedComponents;
using System.Linq.Expressions;

#endregion Using Directives

namespace Allanor.WaveManager.Client.Components.UserComponents
{
	/// <summary>
	/// The Confirm email component
	/// This component confirms the user's email address using the username and token from the link sent via email.
	/// </summary>
	public partial class ConfirmEmailComponent : WMComponentBase
	{
		#region Private Fields

		/// <summary>
		/// Set in OnInitialized; while it is null, BuildRenderTree renders only a spinner.
		/// </summary>
		private EditContext _editContext;
		private UserConfirmationRequestDTO _userEmailConfirmationRequestDTO;
		/// <summary>
		/// True only while the confirmation call is awaited; it selects the info alert and the
		/// spinner.
		/// </summary>
		private bool _isEmailConfirmationInProgress;
		/// <summary>
		/// An empty or whitespace message shows no alert; when rendering, a success message
		/// outranks both the in-progress flag and the error message.
		/// </summary>
		private string _successMessage;
		private string _errorMessage;

		#endregion Private Fields

		#region Parameters

		/// <summary>
		/// Gets or sets the username parameter
		/// </summary>
		[Parameter]
		public string Username { get; set; }

		/// <summary>
		/// Gets or sets the token parameter
		/// </summary>
		[Parameter]
		public string Token { get; set; }

		#endregion Parameters

		#region Injections

		[Inject] private IStringLocalizer<ConfirmEmailComponent> _localize { get; set; }
		[Inject] private UserService _userService { get; set; }
		[Inject] private IJSRuntime JSRuntime { get; set; }

		#endregion Injections

		#region Component Methods

		/// <summary>
		/// OnInitialized component lifecycle method override.
		/// Executed only once, right when the component was initialized
		/// </summary>
		protected override void OnInitialized()
		{
			// This runs before OnInitializedAsync, so the request and edit context exist when
			// validation and the service call begin.
			_userEmailConfirmationRequestDTO = new UserConfirmationRequestDTO();
			_userEmailConfirmationRequestDTO.UserName = Username;
			_userEmailConfirmationRequestDTO.Token = Token;
			_editContext = new EditContext(_userEmailConfirmationRequestDTO);
		}

		/// <summary>
		/// OnInitializedAsync lifecycle method
		/// </summary>
		/// <returns>a task to await</returns>
		protected override async Task OnInitializedAsync()
		{
			_successMessage = string.Empty;
			_errorMessage = string.Empty;

			// If validation fails, no call is made and both messages stay empty, so no alert is
			// rendered.
			if (_editContext.Validate())
			{
				_isEmailConfirmationInProgress = true;
				// Requests a render so the info alert and spinner appear while the service call is
				// awaited.
				this.StateHasChanged();

				var ret = await _userService.ConfirmUserEmailAPI(_userEmailConfirmationRequestDTO);

				// The flag is cleared before the result is checked, so the spinner disappears on
				// both success and failure.
				_isEmailConfirmationInProgress = false;
				if (ret.IsUpdated)
				{
					// successful email confirmation
					_successMessage = _localize["Your email address has been successfully confirmed.\r\nYour account is now pending review and activation by our team."];
					this.StateHasChanged();
				}
				else
				{
					// failed email confirmation
					_errorMessage = ret.ErrorMessage;
					// The server's error text is shown unchanged in the danger alert.
					StateHasChanged();
				}
			}
		}

		#endregion Component Methods

		#region Rendering

		/// <summary>
		/// Builds the component markup
		/// </summary>
		/// <param name="builder">The render tree builder</param>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (_editContext == null)
			{
				builder.OpenComponent<SpinnerComponent>(0);
				builder.CloseComponent();
				return;
			}

			builder.OpenComponent<EditForm>(1);
			builder.AddComponentParameter(2, nameof(EditForm.EditContext), _editContext);
			builder.AddComponentParameter(3, "style", "width:min(420px, 100vw)");
			// The fragment ignores its EditContext argument and always renders BuildFormContent
			// against this component's own fields.
			builder.AddComponentParameter(4, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
			builder.CloseComponent();
		}

		/// <summary>
		/// Builds the content of the confirmation form
		/// </summary>
		/// <param name="builder">The render tree builder</param>
		private void BuildFormContent(RenderTreeBuilder builder)
		{
			// Attaches data-annotation validation to the form's edit context, so the message under
			// the username can show errors.
			builder.OpenComponent<DataAnnotationsValidator>(0);
			builder.CloseComponent();

			// Only one alert is shown, checked in the order success, in progress, error; each
			// branch uses its own sequence number, so the diff treats them as separate content.
			if (!string.IsNullOrWhiteSpace(_successMessage))
			{
				RenderAlert(builder, 1, "btn-outline-success", _successMessage);
			}
			else if (_isEmailConfirmationInProgress)
			{
				RenderAlert(builder, 2, "btn-outline-info", _localize["Email confirmation in progress..."].Value);
			}
			else if (!string.IsNullOrWhiteSpace(_errorMessage))
			{
				RenderAlert(builder, 3, "btn-outline-danger", _errorMessage);
			}

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "group");
			builder.OpenElement(6, "label");
			builder.AddAttribute(7, "for", "userNameInput");
			builder.AddContent(8, _localize["Username (email)"].Value);
			builder.CloseElement();
			builder.OpenElement(9, "div");
			builder.AddAttribute(10, "class", "input-group");
			builder.AddAttribute(11, "id", "userNameInput");
			builder.OpenElement(12, "input");
			builder.AddAttribute(13, "type", "text");
			builder.AddAttribute(14, "class", "form-control");
			builder.AddAttribute(15, "placeholder", _localize["Username"].Value);
			// The username comes from the parameter and cannot be edited here; the binder below
			// would still write any change back to the request.
			builder.AddAttribute(16, "disabled", true);
			builder.AddAttribute(17, "value", BindConverter.FormatValue(_userEmailConfirmationRequestDTO.UserName));
			builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => _userEmailConfirmationRequestDTO.UserName = value, _userEmailConfirmationRequestDTO.UserName));
			// Tells the renderer that the binder updates the value attribute, which keeps the
			// rendered value in step with the field.
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
			builder.AddMarkupContent(19, "<div class=\"input-group-append\"><div class=\"input-group-text\"><span class=\"fas fa-envelope\"></span></div></div>");
			builder.CloseElement();
			builder.OpenComponent<ValidationMessage<string>>(20);
			// Points the validation message at the request's UserName, so only errors for that
			// property appear here.
			builder.AddComponentParameter(21, nameof(ValidationMessage<string>.For), (Expression<Func<string>>)(() => _userEmailConfirmationRequestDTO.UserName));
			builder.CloseComponent();
			builder.CloseElement();

			builder.OpenElement(22, "div");
			builder.AddAttribute(23, "class", "group");
			if (_isEmailConfirmationInProgress)
			{
				builder.OpenComponent<SpinnerComponent>(24);
				builder.CloseComponent();
			}
			builder.CloseElement();

			builder.AddMarkupContent(25, "<div class=\"hr\"></div>");
			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "account-footer-link");
			builder.OpenElement(28, "a");
			// Produces /Account/ followed by the integer value of the Login operation type.
			builder.AddAttribute(29, "href", $"/{"Account"}/{(int)EAccountManagementOperationType.Login}");
			builder.AddContent(30, _localize["Login?"].Value);
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Renders a status alert box
		/// </summary>
		/// <param name="builder">The render tree builder</param>
		/// <param name="sequence">The sequence number of the region</param>
		/// <param name="outlineClass">The bootstrap outline class of the alert</param>
		/// <param name="message">The message to show</param>
		private static void RenderAlert(RenderTreeBuilder builder, int sequence, string outlineClass, string message)
		{
			// The region numbers the alert's own elements from zero without clashing with the
			// caller's sequence numbers; callers pass 1, 2 or 3 depending on the alert kind.
			builder.OpenRegion(sequence);
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "group mb-3");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", $"col-12 btn {outlineClass} btn-sm d-flex align-items-center justify-content-left");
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

		#endregion Rendering
	}
}
