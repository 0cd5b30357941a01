#region Using Directives

using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

#endregion Using Directives

namespace Allanor.WaveManager.Client.Components.UserComponents
{
	/// <summary>
	/// The Handle Incompatible Users component
	/// This component displays a warning message when users with incompatible accounts exist.
	/// It does not perform data migration, but offers to delete the incompatible accounts.
	/// </summary>
	public partial class HandleIncompatibleComponent : WMComponentBase
	{
		#region Private Fields

		private string _errorMessage = string.Empty;
		private bool _isDeleteIncompatibleUsersInProgress;

		#endregion Private Fields

		#region Injections

		/// <summary>
		/// This component uses the login component's resource strings, so its texts must exist
		/// under that localizer.
		/// </summary>
		[Inject] private IStringLocalizer<LoginComponent> _localize { get; set; }
		[Inject] private UserService _userService { get; set; }
		[Inject] private NavigationManager _navigationManager { get; set; }
		[Inject] private IJSRuntime JSRuntime { get; set; }

		#endregion Injections

		#region Component Methods

		/// <summary>
		/// HandleKeyDown method
		/// This method handles the key down event to trigger the delete incompatible users action when the Enter key is pressed
		/// </summary>
		/// <param name="args">The keyboard event arguments</param>
		public void HandleKeyDown(KeyboardEventArgs args)
		{
			if (args.Key == "Enter" && !_isDeleteIncompatibleUsersInProgress)
			{
				// Fire-and-forget call of an async void method; while a delete runs, Enter is
				// ignored, as the button is disabled.
				DeleteIncompatibleUsersAsync();
			}
		}

		/// <summary>
		/// Handles the delete incompatible users async
		/// </summary>
		public async void DeleteIncompatibleUsersAsync()
		{
			_errorMessage = string.Empty;
			_isDeleteIncompatibleUsersInProgress = true;
			StateHasChanged();

			// A null response is handled below as "no response", apart from a response that
			// reports IsDeleted false.
			DeleteOperationResponseDTO ret = await _userService.DeleteIncompatibleUsersAPI();
			_isDeleteIncompatibleUsersInProgress = false;

			if (ret != null)
			{
				if (ret.IsDeleted)
				{
					// User deletion was successful, redirect to login page
					_navigationManager.NavigateTo($"/{"Account"}/{(int)EAccountManagementOperationType.Login}", forceLoad: true);
				}
				else
				{
					_errorMessage = ret.ErrorMessage;
				}
			}
			else
			{
				_errorMessage = _localize["No response from server"];
			}

			// Runs on every path, including after NavigateTo, to show the error or clear the
			// in-progress alert.
			StateHasChanged();
		}

		#endregion Component Methods

		#region Rendering

		/// <summary>
		/// Builds the component markup
		/// </summary>
		/// <param name="builder">The render tree builder</param>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			// Keydown on the wrapping div catches Enter from any focused child, such as the
			// button.
			builder.AddAttribute(1, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
			builder.AddAttribute(2, "style", "width:min(420px, 100vw)");

			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "alert alert-warning py-3");
			builder.AddAttribute(5, "role", "alert");
			builder.OpenElement(6, "h4");
			builder.AddAttribute(7, "class", "alert-heading");
			builder.AddContent(8, _localize["Security Update Required"].Value);
			builder.CloseElement();
			builder.OpenElement(9, "p");
			builder.AddContent(10, _localize["Some user accounts are incompatible with our updated authentication system, which now requires a valid email address as a unique identifier."].Value);
			builder.CloseElement();
			builder.OpenElement(11, "p");
			builder.AddContent(12, _localize["To maintain platform security and ensure reliable user verification, these accounts must be removed."].Value);
			builder.CloseElement();
			builder.AddMarkupContent(13, "<hr>");
			builder.OpenElement(14, "p");
			builder.AddAttribute(15, "class", "mb-0");
			builder.AddContent(16, _localize["This action is irreversible and will permanently delete all non-compliant accounts."].Value);
			builder.CloseElement();
			builder.CloseElement();

			if (_isDeleteIncompatibleUsersInProgress)
			{
				RenderAlert(builder, 17, "btn-outline-info", _localize["Operation in progress..."].Value);
			}
			else if (!string.IsNullOrWhiteSpace(_errorMessage))
			{
				RenderAlert(builder, 18, "btn-outline-danger", _errorMessage);
			}

			builder.AddMarkupContent(19, "<div class=\"hr\"></div>");
			builder.OpenElement(20, "div");
			builder.AddAttribute(21, "class", "group");
			builder.OpenElement(22, "button");
			builder.AddAttribute(23, "type", "button");
			// Disabled rather than removed, so the button keeps its place in the layout during the
			// request.
			builder.AddAttribute(24, "disabled", _isDeleteIncompatibleUsersInProgress);
			builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteIncompatibleUsersAsync));
			builder.AddAttribute(26, "class", "btn btn-primary btn-account btn-block mt-2");
			builder.AddContent(27, _localize["Delete incompatible user accounts"].Value);
			builder.CloseElement();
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
