/*
 * Backs an administrator-only user management page. It loads every user through the user service
 * and wraps each DTO in a view model that carries a selection flag. From there it opens modal
 * dialogs to create, update, lock, unlock or reset the password of users, and it filters the list
 * by a chosen field. Single-user actions look users up in the DTO list, while selection, bulk
 * locking and search work on the view model list. Dialog results are discarded; both lists are
 * reloaded only on search or when a user-updated signal arrives.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UserComponents;
using Allanor.WaveManager.Client.Components.UserComponents.ViewModel;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    [Authorize(Policy = "IsAdministrator")]
    public partial class UserSettingComponent : WMComponentBase, IListener<UserUpdatedWebAssemblySignal>
    {
        #region Injected members

        [Inject] private IStringLocalizer<UserSettingComponent> _localize { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private UserService _userService { get; set; }

        #endregion

        /// <summary>
        /// Users from the last refresh, replaced wholesale each time; single-user actions look up
        /// entries here by exact user name.
        /// </summary>
        private List<UserDTO> _userDTOs;
        /// <summary>
        /// One view model per DTO, rebuilt on every refresh, so selection flags do not survive a
        /// refresh; a search narrows it to the matching subset.
        /// </summary>
        private List<UserVM> _userVMs;

        #region Search bar

        /// <summary>
        /// Label for the current search field, kept in step with the field type by
        /// SetResearchField.
        /// </summary>
        private string _researchFieldString;
        /// <summary>
        /// Text typed into the search bar; null or empty matches every user.
        /// </summary>
        private string _researchFieldInput;
        private EUserResearchField _researchFieldType;

        #endregion

#region Lifecycle methods

        protected override async Task OnInitializedAsync()
        {
            // Defaults the search field to user name before the first load so the label and filter
            // agree.
            _researchFieldType = EUserResearchField.UserName;
            _researchFieldString = EUserResearchField.UserName.GetDescription();

            await RefreshUsers();
        }

        #endregion

#region Utility methods

        /// <summary>
        /// Reloads both lists from the service, which clears any selection and any search filter.
        /// </summary>
        private async Task RefreshUsers()
        {
            var users = await _userService.GetAllItemsAsync();
            _userDTOs = users.ToList();
            _userVMs = _userDTOs.Select(x => new UserVM(x)).ToList();
        }

#endregion

        #region Websocket handlers

        /// <summary>
        /// The signal handler is not a UI event, so StateHasChanged is called explicitly after the
        /// reload to rerender.
        /// </summary>
        public async void Handle(UserUpdatedWebAssemblySignal obj)
        {
            await RefreshUsers();
            StateHasChanged();
        }

        #endregion

        #region Button click events

        private async void CreateNewUser()
        {
            var modalParameters = new ModalParameters();
            // Tells the shared registration dialog to register a single user rather than an
            // organization.
            modalParameters.Add("IsForOrganizationRegistration", false);
            var _ = await _modalService.Show<RegisterComponent>(title: _localize["New user"], modalParameters).Result;
        }

        private async void LockSelectedUsers()
        {
            var modalParameters = new ModalParameters();
            modalParameters.Add("IsLocked", true);
            // Only view models with IsSelected set are passed; with none selected the dialog
            // receives an empty array.
            modalParameters.Add("Users", _userVMs.Where(user => user.IsSelected).Select(user => user.Model).ToArray());
            var _ = await _modalService.Show<UserLockoutComponent>(title: _localize["Lock users"], modalParameters).Result;
        }

        private async void UnlockSelectedUsers()
        {
            var modalParameters = new ModalParameters();
            modalParameters.Add("IsLocked", false);
            modalParameters.Add("Users", _userVMs.Where(user => user.IsSelected).Select(user => user.Model).ToArray());
            var _ = await _modalService.Show<UserLockoutComponent>(title: _localize["Unlock users"], modalParameters).Result;
        }

        private async void UpdateUser(string username)
        {
            // Exact, case-sensitive match on user name; if no user matches, no dialog opens.
            var currentUser = _userDTOs.FirstOrDefault(user => user.UserName == username);
            if (currentUser != null)
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("User", currentUser);
                modalParameters.Add("IsForAdvancedUpdate", true);
                var _ = await _modalService.Show<UpdateUserComponent>(title: _localize["Update user data"], modalParameters).Result;
            }
        }

        private async void ResetUserPassword(string username)
        {

            // Only the name is passed, with no lookup, so this dialog opens even for a name not in
            // the list.
            var modalParameters = new ModalParameters();
            modalParameters.Add("Username", username);
            modalParameters.Add("IsResetByAdministrator", true);
            var _ = await _modalService.Show<ResetPasswordComponent>(title: _localize["Reset user password"], modalParameters).Result;
        }

        private async void LockUser(string username)
        {
            var currentUser = _userDTOs.FirstOrDefault(user => user.UserName == username);
            if (currentUser != null)
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("IsLocked", true);
                // A one-element array lets the same lockout dialog serve both single and bulk
                // locking.
                modalParameters.Add("Users", new[] { currentUser });
                var _ = await _modalService.Show<UserLockoutComponent>(title: _localize["Lock user"], modalParameters).Result;

            }
        }

        private async void UnlockUser(string username)
        {
            var currentUser = _userDTOs.FirstOrDefault(user => user.UserName == username);
            if (currentUser != null)
            {
                var modalParameters = new ModalParameters();
                modalParameters.Add("IsLocked", false);
                modalParameters.Add("Users", new[] { currentUser });
                var _ = await _modalService.Show<UserLockoutComponent>(title: _localize["Unlock user"], modalParameters).Result;
            }
        }

        /// <summary>
        /// Sets the flag on every view model currently shown, so after a search only the filtered
        /// users are selected.
        /// </summary>
        private async void SelectAllUsers(bool isAllSelected)
        {
            foreach (var model in _userVMs)
                model.IsSelected = isAllSelected;

            StateHasChanged();
        }

        /// <summary>
        /// Updates the type and its display text together, then rerenders to show the new label.
        /// </summary>
        private void SetResearchField(EUserResearchField field)
        {
            _researchFieldType = field;
            _researchFieldString = field.GetDescription();

            StateHasChanged();
        }

        private async void OnSearchUserClicked()
        {
            // Reloads first so each search filters the full list rather than the previous result;
            // searching "an" and then "bo" yields users matching "bo" among all users.
            await RefreshUsers();
            switch (_researchFieldType)
            {
                case EUserResearchField.UserName:
                    // Case-insensitive containment via ToUpper on both sides; the inner
                    // conditional turns empty into null, which IsNullOrEmpty treats the same, so
                    // the value just has to be non-empty. Input "jo" matches "JOHN", and users
                    // with no user name are dropped unless the input is empty.
                    _userVMs = _userVMs.Where(a =>
                            string.IsNullOrEmpty(_researchFieldInput) ||
                            (string.IsNullOrEmpty(string.IsNullOrEmpty(a.UserName)
                                ? null
                                : a.UserName) == false && a.UserName.ToUpper().Contains(_researchFieldInput.ToUpper()))
                    ).ToList();
                    break;
                case EUserResearchField.FirstName:
                    // Same rule applied to the first name.
                    _userVMs = _userVMs.Where(a =>
                            string.IsNullOrEmpty(_researchFieldInput) ||
                            (string.IsNullOrEmpty(string.IsNullOrEmpty(a.FirstName)
                                ? null
                                : a.FirstName) == false && a.FirstName.ToUpper().Contains(_researchFieldInput.ToUpper()))
                    ).ToList();
                    break;
                case EUserResearchField.LastName:
                    // Same rule applied to the last name.
                    _userVMs = _userVMs.Where(a =>
                            string.IsNullOrEmpty(_researchFieldInput) ||
                            (string.IsNullOrEmpty(string.IsNullOrEmpty(a.LastName) ? null : a.LastName) == false &&
                             a.LastName.ToUpper().Contains(_researchFieldInput.ToUpper()))
                    ).ToList();
                    break;
                case EUserResearchField.PhoneNumber:
                    // Same rule applied to the phone number, compared as text.
                    _userVMs = _userVMs.Where(a =>
                            string.IsNullOrEmpty(_researchFieldInput) ||
                            (string.IsNullOrEmpty(string.IsNullOrEmpty(a.PhoneNumber)
                                ? null
                                : a.PhoneNumber) == false && a.PhoneNumber.ToUpper().Contains(_researchFieldInput.ToUpper()))
                    ).ToList();
                    break;
                // Same rule applied to the company name.
                case EUserResearchField.CompanyName:
                    _userVMs = _userVMs.Where(a =>
                            string.IsNullOrEmpty(_researchFieldInput) ||
                            (string.IsNullOrEmpty(string.IsNullOrEmpty(a.CompanyName)
                                ? null
                                : a.CompanyName) == false && a.CompanyName.ToUpper().Contains(_researchFieldInput.ToUpper()))
                    ).ToList();
                    break;
                // Same rule applied to the role name.
                case EUserResearchField.Role:
                    _userVMs = _userVMs.Where(a =>
                            string.IsNullOrEmpty(_researchFieldInput) ||
                            (string.IsNullOrEmpty(string.IsNullOrEmpty(a.Role) ? null : a.Role) == false
                             && a.Role.ToUpper().Contains(_researchFieldInput.ToUpper()))
                    ).ToList();
                    break;
            }
            // A field type with no case here leaves the freshly reloaded full list in place before
            // rerendering.
            StateHasChanged();
        }

        private async void UpdateAccountSettings()
        {
            // Opens the advanced account settings dialog with no parameters; its result is
            // discarded.
            var _ = await _modalService.Show<AdvancedAccountSettingComponent>(title: _localize["Advanced account settings"]).Result;
        }

        #endregion
    }
}
