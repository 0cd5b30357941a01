/*
 * A Blazor form for editing a user's profile. On initialization it copies the User parameter into
 * one request object and binds an EditContext to it. The role dropdown writes into that object,
 * and pressing Enter validates and submits it. IsForAdvancedUpdate decides whether the whole
 * object or a basic subset goes to UserService. The reply then sets a success or error message and
 * the component re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.UserComponents;

public partial class UpdateUserComponent : ComponentBase
{
	private EditContext? _editContext;
	private AdvancedUserDataUpdateRequestDTO? _advancedUserDataUpdateRequestDTO;
	private bool _isUpdateInProgress;
	private string? _successMessage;
	private string? _errorMessage;

	[Parameter]
	public UserDTO? User { get; set; }

	[Parameter]
	public bool IsForAdvancedUpdate { get; set; } = false;

	[Inject]
	private IStringLocalizer<UpdateUserComponent>? _localize { get; set; }

	[Inject]
	private UserService? _userService { get; set; }

	[Inject]
	private IJSRuntime? JSRuntime { get; set; }

	protected override void OnInitialized()
	{
		// User must be set before initialization. Form edits go to this request object, not to the
		// User parameter.
		_advancedUserDataUpdateRequestDTO = new AdvancedUserDataUpdateRequestDTO()
		{
			UserName = User!.UserName,
			FirstName = User.FirstName,
			LastName = User.LastName,
			PhoneNumber = User.PhoneNumber,
			CompanyName = User.CompanyName,
			ValidityEndDateTime_Utc = User.ValidityEndDateTime_Utc,
			Role = User.Role,
		};
		_isUpdateInProgress = false;
		// The EditContext wraps the same instance the inputs and onRoleChanged write to, so
		// validation checks the current edits.
		_editContext = new EditContext(_advancedUserDataUpdateRequestDTO!);
	}

	public void onRoleChanged(ChangeEventArgs args)
	{
		// The selected value is stored as its string form.
		_advancedUserDataUpdateRequestDTO!.Role = args.Value!.ToString();
	}

	public void HandleKeyDown(KeyboardEventArgs args)
	{
		// Only the Enter key submits; other keys are ignored.
		if (args.Key == "Enter") UpdateUserData();
	}

	private async void UpdateUserData()
	{
		// Messages are cleared first so an earlier result isn't shown during a new attempt.
		_successMessage = string.Empty;
		_errorMessage = string.Empty;
		// If validation fails, no request is sent.
		if (_editContext!.Validate())
		{
			_isUpdateInProgress = true;
			// Re-render now so the in-progress state appears while the request is awaited.
			StateHasChanged();

			UpdateOperationResponseDTO? updateOperationResponseDTO = null;
			if (IsForAdvancedUpdate)
			{
				updateOperationResponseDTO = await _userService!.UpdateAdvancedUserDataAPI(_advancedUserDataUpdateRequestDTO!);
			}
			else
			{
				// A basic update carries only these four fields, so edits to UserName,
				// ValidityEndDateTime_Utc and Role are not sent.
				var basicUserDataUpdateRequestDTO = new BasicUserDataUpdateRequestDTO()
				{
					FirstName = _advancedUserDataUpdateRequestDTO!.FirstName,
					LastName = _advancedUserDataUpdateRequestDTO.LastName,
					PhoneNumber = _advancedUserDataUpdateRequestDTO.PhoneNumber,
					CompanyName = _advancedUserDataUpdateRequestDTO.CompanyName,
				};
				updateOperationResponseDTO = await _userService!.UpdateBasicUserDataAPI(basicUserDataUpdateRequestDTO);
			}
			_isUpdateInProgress = false;

			// A null reply is reported as no response from the server.
			if (updateOperationResponseDTO is not null)
			{
				if (updateOperationResponseDTO.IsUpdated)
				{
					_successMessage = _localize!["User successfully updated"];
					StateHasChanged();
				}
				else
				{
					_errorMessage = updateOperationResponseDTO.ErrorMessage;
					StateHasChanged();
				}
			}
			else
			{
				_errorMessage = _localize!["No response from server"];
				StateHasChanged();
			}
		}
	}
}
