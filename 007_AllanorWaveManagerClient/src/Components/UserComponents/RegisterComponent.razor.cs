using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UserComponents;

/// <summary>
/// Component <seealso cref="RegisterComponent"/> that handle the registration process of a new user.
/// </summary>
public partial class RegisterComponent
    : WMComponentBase
{
    /// <summary>
    /// Localizer.
    /// </summary>
    [Inject]
    private IStringLocalizer<RegisterComponent> _localize { get; set; } = null!;

    /// <summary>
    /// User service handle all user http request.
    /// </summary>
    [Inject]
    private UserService _userService { get; set; } = null!;

    /// <summary>
    /// Injected navigation manager.
    /// </summary>
    [Inject] private NavigationManager _navigationManager { get; set; } = null!;

    private EditContext _editContext = null!;
    private UserRegisterRequestDTO _userRegisterRequestDTO = null!;
    private bool _isRegisterInProgress;
    private string _successMessage = null!;
    private string _errorMessage = null!;

    /// <summary>
    /// Property to set if registration is for organization registration.
    /// </summary>
    [Parameter]
    public bool IsForOrganizationRegistration { get; set; }

    /// <summary>
    /// Property to set if registration is initiate by authorized administrator.
    /// </summary>
    [Parameter]
    public bool IsResgisterByAdministrator { get; set; }

    /// <summary>
    /// OnInitialized.
    /// </summary>
    protected override void OnInitialized()
    {
        InitializeData();
    }

    /// <summary>
    /// Method call when role change.
    /// </summary>
    /// <param name="args">Change event args.</param>
    public void onRoleChanged(ChangeEventArgs args)
    {
        // Role holds the role description string, the same value the radio inputs carry.
        _userRegisterRequestDTO.Role = args.Value!.ToString()!;
    }

    public void HandleKeyDown(KeyboardEventArgs args)
    {
        // Enter while a request is pending is ignored, so the form cannot be submitted twice;
        // clicks are blocked by the disabled button instead.
        if (args.Key == "Enter" && !_isRegisterInProgress)
        {
            RegisterUserAsync();
        }
    }

    /// <summary>
    /// Register a new user.
    /// </summary>
    private async void RegisterUserAsync()
    {
        // Clear earlier messages first, because the markup shows the success banner ahead of the
        // progress and error banners.
        _errorMessage = string.Empty;
        _successMessage = string.Empty;
        if (_editContext.Validate())
        {
            _isRegisterInProgress = true;
            // Show the progress banner and disable the button before the request starts. The
            // renderer does not await this void method, so every later state change needs its own
            // StateHasChanged call.
            StateHasChanged();
            var response = await _userService.RegisterUserAPI(_userRegisterRequestDTO, IsForOrganizationRegistration);
            _isRegisterInProgress = false;
            if (response.IsCreated)
            {
                if (IsResgisterByAdministrator)
                {
                    // The entered data is kept here, unlike the confirmation-email branch.
                    _successMessage = _localize["User successfully created"];
                    StateHasChanged();
                }
                else if (_deploymentManager.AreAdvancedUsedFeaturesAllowed)
                {
                    _successMessage = _localize["Your registration request has been successfully submitted.\r\nA confirmation email has been sent to validate your email address."];
                    // Reset the form for a new entry. The success message survives because
                    // InitializeData does not touch the messages.
                    InitializeData();
                    StateHasChanged();
                }
                else
                {
                    // forceLoad makes a full page reload rather than client-side routing.
                    _navigationManager.NavigateTo($"/{"Account"}/{(int)EAccountManagementOperationType.Login}", true);
                }
            }
            else
            {
                _errorMessage = response.ErrorMessage;
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Innitialize data.
    /// </summary>
    private void InitializeData()
    {
        _userRegisterRequestDTO = new UserRegisterRequestDTO();
        _userRegisterRequestDTO.Role = EUserRole.Editor.GetDescription();
        // Organisation registration always uses Administrator; the role choice is not rendered in
        // that case.
        if (IsForOrganizationRegistration)
        {
            _userRegisterRequestDTO.Role = EUserRole.Administrator.GetDescription();
        }

        // The EditContext has to be rebuilt whenever the model instance is replaced, or validation
        // would track the old object.
        _editContext = new EditContext(_userRegisterRequestDTO);
    }
}
