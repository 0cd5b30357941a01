/*
 * Lets the user lock or unlock a chosen subset of the given users in one request, then shows a
 * localized outcome on each user's row. On init it builds one request object seeded from the
 * IsLocked parameter, wraps it in an EditContext, and makes one view model per user.
 * UpdateSelectedUserLockouts fills the request with the selected names, marks progress, calls the
 * user service, and matches each returned response to a row by user name.
 */
using Allanor.WaveManager.Client.Components.Component.UserComponents.ViewModel;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Users;
using BlazorDownloadFile;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.UserComponents
{
    public partial class UserLockoutComponent : ComponentBase
    {
        [Parameter]
        public bool IsLocked { get; set; }
        [Parameter]
        public UserDTO[] Users { get; set; }
        [Inject]
        private IJSRuntime? JSRuntime { get; set; }
        [Inject]
        private IStringLocalizer<UserLockoutComponent> _localize { get; set; }
        [Inject]
        private UserService _userService { get; set; }
        private List<UserLockoutVM> _userLockoutVMs;
        private EditContext _editContext;
        private UserLockoutRequestDTO _userLockoutRequestDTO;

        bool _isLockoutInProgress = false;

        protected async override Task OnInitializedAsync()
        {
            _userLockoutRequestDTO = new UserLockoutRequestDTO();
            _userLockoutRequestDTO.IsLocked = IsLocked;
            // Starts at 30; because the EditContext wraps this same object, form edits change the
            // request that is later sent.
            _userLockoutRequestDTO.LockoutTimeSpan_D = 30;
            _editContext = new EditContext(_userLockoutRequestDTO);
            // Users must be non-null here or Select throws; rows are built once, so later Users
            // changes are not reflected.
            _userLockoutVMs = Users.Select(x => new UserLockoutVM(x)).ToList();
            _isLockoutInProgress = false;
        }

        async Task UpdateSelectedUserLockouts()
        {
            // An empty selection still sends a request, with an empty name array.
            _userLockoutRequestDTO.UserNames = _userLockoutVMs.Where(x => x.IsSelected == true).Select(x => x.UserName).ToArray();
            _isLockoutInProgress = true;
            // Renders before the await so the in-progress state shows while the call is pending.
            StateHasChanged();
            var lockoutResult_O = await _userService.UpdateUserLockoutAPI(_userLockoutRequestDTO);
            _isLockoutInProgress = false;
            // A null result leaves earlier row messages as they were.
            if (lockoutResult_O != null) {
                foreach(var updateOperationResponse in lockoutResult_O.UpdateOperationResponses ) {
                    // Responses whose ItemId matches no row are skipped; with duplicate names only
                    // the first row is updated.
                    var userLockoutVM = _userLockoutVMs.FirstOrDefault(item => item.UserName == updateOperationResponse.ItemId);
                    if (userLockoutVM != null) {
                        if (updateOperationResponse.IsUpdated) {
                            userLockoutVM.Result = _userLockoutRequestDTO.IsLocked ? _localize["User locked"] : _localize["User unlocked"];
                        } else {
                            userLockoutVM.Result = _userLockoutRequestDTO.IsLocked ? _localize["Cannot lock this user"] : _localize["Cannot unlock this user"];
                        }
                    }
                }
            }
            StateHasChanged();
        }
    }
}
