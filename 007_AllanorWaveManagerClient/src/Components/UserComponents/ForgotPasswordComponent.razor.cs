#region Using Directives

using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Client.Components.SharedComponents;
using System.Linq.Expressions;

#endregion Using Directives

namespace Allanor.WaveManager.Client.Components.UserComponents
{
	/// <summary>
	/// The Forgot Password component
	/// This component shows the forgot password page where users can enter their username (email address) to receive a reset password link.
	/// </summary>
	public partial class ForgotPasswordComponent : WMComponentBase
	{
		#region Private Fields

		private EditContext _editContext;
		private UserResetPasswordLinkRequestDTO _userResetPasswordLinkRequestDTO;
		private bool _isResetPasswordLinkInProgress;
		private string _successMessage;
		private string _errorMessage;

		#endregion Private Fields

		#region Injections

		[Inject] private IStringLocalizer<ForgotPasswordComponent> _localize { get; set; }
		[Inject] private UserService _userService { get; set; }
		[Inject] private LocalStoreService _localStoreService { get; set; }
		[Inject] private IJSRuntime JSRuntime { get; set; }

		#endregion Injections

		#region Component Methods

		/// <summary>
		/// OnInitialized component lifecycle method override.
		/// Executed only once, right when the component was initialized
		/// </summary>
		protected override void OnInitialized()
		{
			_userResetPasswordLinkRequestDTO = new UserResetPasswordLinkRequestDTO();
			_editContext = new EditContext(_userResetPasswordLinkRequestDTO);
		}

		/// <summary>
		/// HandleKeyDown method
		/// This method handles the key down event to trigger the send reset password link action when the Enter key is pressed
		/// </summary>
		/// <param name="args">The keyboard event arguments</param>
		public void HandleKeyDown(KeyboardEventArgs args)
		{
			if (args.Key == "Enter" && !_isResetPasswordLinkInProgress)
			{
				// Not awaited, because the handler is async void; key presses during a request are
				// ignored, as the button is hidden while one runs.
				SendUserRestPasswordLinkAsync();
			}
		}

		/// <summary>
		/// Async void so it can be bound straight to key and click callbacks. Exceptions from the
		/// service call are not caught here.
		/// </summary>
		private async void SendUserRestPasswordLinkAsync()
		{
			_successMessage = string.Empty;
			_errorMessage = string.Empty;

			// An invalid username stops the request here; DataAnnotationsValidator shows the field
			// message instead of an alert.
			if (_editContext.Validate())
			{
				_isResetPasswordLinkInProgress = true;
				this.StateHasChanged();

				var ret = await _userService.SendUserResetPasswordLinkAPI(_userResetPasswordLinkRequestDTO);

				_isResetPasswordLinkInProgress = false;

				if (ret.IsUpdated)
				{
					// successful reset password link sending
					_successMessage = _localize["We have sent you an email with a link to reset your password"];
					// Clears the entered username after success so a second submit needs a new
					// entry. Local storage is cleared too, so no stored client state carries into
					// the reset flow.
					_userResetPasswordLinkRequestDTO.UserName = string.Empty;
					await _localStoreService.ClearAsync();
					// An explicit re-render is needed, because async void work after the await is
					// not followed by an automatic render from the event callback.
					StateHasChanged();
				}
				else
				{
					// failed reset password link sending
					_errorMessage = ret.ErrorMessage;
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
			// The keydown handler is attached to the form itself, so Enter in any field inside it
			// submits.
			builder.AddComponentParameter(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
			builder.AddComponentParameter(4, "style", "width:min(420px, 100vw)");
			builder.AddComponentParameter(5, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
			builder.CloseComponent();
		}

		/// <summary>
		/// Builds the content of the reset password form
		/// </summary>
		/// <param name="builder">The render tree builder</param>
		private void BuildFormContent(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "py-3");
			builder.OpenElement(2, "h6");
			builder.AddContent(3, _localize["We'll email you instructions on how to reset your password"].Value);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenComponent<DataAnnotationsValidator>(4);
			builder.CloseComponent();

			// Same priority as in the other account forms: success over in-progress over error,
			// with separate region sequences 5, 6 and 7.
			if (!string.IsNullOrWhiteSpace(_successMessage))
			{
				RenderAlert(builder, 5, "btn-outline-success", _successMessage);
			}
			else if (_isResetPasswordLinkInProgress)
			{
				RenderAlert(builder, 6, "btn-outline-info", _localize["Reset in progress..."].Value);
			}
			else if (!string.IsNullOrWhiteSpace(_errorMessage))
			{
				RenderAlert(builder, 7, "btn-outline-danger", _errorMessage);
			}

			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "group");
			builder.OpenElement(10, "label");
			builder.AddAttribute(11, "for", "userNameInput");
			builder.AddContent(12, _localize["Username (email)"].Value);
			builder.CloseElement();
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "input-group");
			builder.AddAttribute(15, "id", "userNameInput");
			builder.OpenElement(16, "input");
			builder.AddAttribute(17, "type", "text");
			builder.AddAttribute(18, "class", "form-control");
			builder.AddAttribute(19, "placeholder", _localize["Username"].Value);
			builder.AddAttribute(20, "value", BindConverter.FormatValue(_userResetPasswordLinkRequestDTO.UserName));
			builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, value => _userResetPasswordLinkRequestDTO.UserName = value, _userResetPasswordLinkRequestDTO.UserName));
			builder.SetUpdatesAttributeName("value");
			builder.CloseElement();
			builder.AddMarkupContent(22, "<div class=\"input-group-append\"><div class=\"input-group-text\"><span class=\"fas fa-envelope\"></span></div></div>");
			builder.CloseElement();
			builder.OpenComponent<ValidationMessage<string>>(23);
			builder.AddComponentParameter(24, nameof(ValidationMessage<string>.For), (Expression<Func<string>>)(() => _userResetPasswordLinkRequestDTO.UserName));
			builder.CloseComponent();
			builder.CloseElement();

			builder.AddMarkupContent(25, "<div class=\"hr\"></div>");
			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "group");
			// The button is replaced by a spinner during the request, which stops repeat clicks,
			// but Enter is not blocked.
			if (!_isResetPasswordLinkInProgress)
			{
				builder.OpenElement(28, "button");
				builder.AddAttribute(29, "type", "button");
				builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendUserRestPasswordLinkAsync));
				builder.AddAttribute(31, "class", "btn btn-primary btn-account btn-block mt-2");
				builder.AddContent(32, _localize["Send password reset link"].Value);
				builder.CloseElement();
			}
			else
			{
				builder.OpenComponent<SpinnerComponent>(33);
				builder.CloseComponent();
			}
			builder.CloseElement();

			builder.AddMarkupContent(34, "<div class=\"hr\"></div>");
			builder.OpenElement(35, "div");
			builder.AddAttribute(36, "class", "account-footer-link");
			builder.OpenElement(37, "a");
			builder.AddAttribute(38, "href", $"/{"Account"}/{(int)EAccountManagementOperationType.Login}");
			builder.AddContent(39, _localize["Login?"].Value);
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
