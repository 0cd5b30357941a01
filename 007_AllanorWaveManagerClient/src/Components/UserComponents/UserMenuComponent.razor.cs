using Allanor.WaveManager.Client.Handlers;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.UserComponents
{
    /// <summary>
    /// Display the current user menu
    /// </summary>
    public partial class UserMenuComponent : WMComponentBase, IListener<UserUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Obtains the javascript runtime
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// localization for current page
        /// </summary>
        [Inject]
        private IStringLocalizer<UserMenuComponent> _localize { get; set; }
        /// <summary>
        /// Manages local storage
        /// </summary>
        [Inject]
        private LocalStoreService _localStoreService { get; set; }
        /// <summary>
        /// Service manages modal displaying
        /// </summary>
        [Inject]
        private IModalService _modalService { get; set; }
        /// <summary>
        /// Manages a user session
        /// </summary>
        [Inject]
        private SessionHandler _sessionHandler { get; set; }
        /// <summary>
        /// Service manages user requests
        /// </summary>
        [Inject]
        private UserService _userService { get; set; }

        /// <summary>
        /// User name of current user
        /// </summary>
        private string _currentUserName = string.Empty;
        /// <summary>
        /// Name to display of current user
        /// </summary>
        private string _currentUserDisplay = "---";
        /// <summary>
        /// Current user
        /// </summary>
        private UserDTO _userDTO;

        /// <summary>
        /// Init dynamic information for the current component
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The stored user name is read once here; an empty value leaves the display at "---"
            // and disables both edit actions, since _userDTO stays null.
            _currentUserName = await _localStoreService.GetCurrentUserNameAsync();
            await UpdateDisplayedUserData();
        }
        /// <summary>
        /// Retrieves user information and refreshes the display
        /// </summary>
        private async Task UpdateDisplayedUserData()
        {
            if (!String.IsNullOrEmpty(_currentUserName))
            {
                _userDTO = await _userService.GetUserByUserNameAPI(_currentUserName);
                if (_userDTO != null)
                {
                    // The full name is shown as last name then first name, so "Doe" and "John"
                    // display as "Doe John"; only when both are empty does the user name stand in.
                    if (String.IsNullOrEmpty(_userDTO.LastName) && String.IsNullOrEmpty(_userDTO.FirstName))
                    {
                        _currentUserDisplay = _userDTO.UserName;
                    }
                    else
                    {
                        _currentUserDisplay = _userDTO.LastName + " " + _userDTO.FirstName;
                    }
                }
                // Runs even when the lookup returned null, so the previous display text stays on
                // screen rather than being cleared.
                StateHasChanged();
            }
        }
        /// <summary>
        /// Display the form for updating the user's information.
        /// </summary>
        public async void UpdateUserData()
        {
            if(_userDTO != null)
            {
                ModalParameters parameters = new ModalParameters();
                parameters.Add("User", _userDTO);
                parameters.Add("IsForAdvancedUpdate", false);
                ModalResult result = await _modalService.Show<UpdateUserComponent>(_localize["Update user data"], parameters).Result;
                // The display is refreshed whatever the modal result, so a cancelled edit still
                // costs one user lookup request.
                await UpdateDisplayedUserData();
            }
        }
        /// <summary>
        /// Display the form for updating the user's password
        /// </summary>
        public async void UpdateUserPassword()
        {
            if (_userDTO != null)
            {
                ModalParameters parameters = new ModalParameters();
                parameters.Add("Username", _userDTO.UserName);
                // Unlike the data form, this passes the administrator flag as true even though the
                // user is editing their own password.
                parameters.Add("IsUpdateByAdministrator", true);
                ModalResult result = await _modalService.Show<UpdatePasswordComponent>(_localize["Update user password"], parameters).Result;
                await UpdateDisplayedUserData();
            }

        }
        /// <summary>
        /// Logout user
        /// </summary>
        public async void LogoutAsync()
        {
            await _sessionHandler.LogoutAsync(false, "");
        }
        /// <summary>
        /// Acts when the user data is updated
        /// </summary>
        /// <param name="obj">Signal of the user update</param>
        public async void Handle(UserUpdatedWebAssemblySignal obj)
        {
            // The signal arrives outside the normal render cycle, so the display is refreshed here
            // and rendering is requested again.
            await UpdateDisplayedUserData();
            StateHasChanged();
        }
    }
}
