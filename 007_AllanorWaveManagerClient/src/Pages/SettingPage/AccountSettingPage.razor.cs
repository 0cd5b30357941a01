/*
 * Runs the account management page. It loads users, subscribes to user-list and update-result
 * events, and turns form input into user update requests. The name, email, password and delete
 * actions switch the view back to AccountManagement and call UserService. When an update id comes
 * back, they ask SignalManager to watch it, so OnNotPlacedComponentUpdated later receives the
 * result. That handler reloads the update and its group, shows a notification for Validated or
 * Failed results, and forwards detector or alarm outcomes to child components. A password change,
 * or deleting the current user's own account, ends with LogOutAsync.
 */
using Allanor.WaveManager.Client.Components.SettingComponents.DashboardSettingComponent;
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.AuthServices;
using Allanor.WaveManager.Client.Services.HttpServices.ControlServices;
using Allanor.WaveManager.Client.Services.HttpServices.CustomerServices;
using Allanor.WaveManager.Client.Services.HttpServices.DetectorServices;
using Allanor.WaveManager.Client.Services.HttpServices.FirmwareVersionServices;
using Allanor.WaveManager.Client.Services.HttpServices.LayoutServices;
using Allanor.WaveManager.Client.Services.HttpServices.MeasurementServices;
using Allanor.WaveManager.Client.Services.HttpServices.ProjectServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.RelationServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Services.HttpServices.UserServices;
using Allanor.WaveManager.Client.Services.LocalizerServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.UsersDTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.IdentityModel.Tokens;
using System.Reflection.Metadata;
using System.Web;
using System.Data;

namespace Allanor.WaveManager.Client.Pages.SettingPage
{
    /// <summary>
    /// The page responsible for managing the accounts of the application.
    /// </summary>
    public partial class AccountSettingPage
    {
        [CascadingParameter]
        public UserDTO? CurrentUser { get; set; }

        /// <summary>
        /// Filled by ListUsersUpdated: admins get the full created list, and other users get only
        /// members of their own group. It is also used to reject duplicate names and emails.
        /// </summary>
        public List<UserDTO> Users { get; set; } = new();

        // Formdata
        public RegisterUserConfirmationDTO RegisterUserConfirmationDTO { get; set; } = new();
        public LoginConfirmationDTO LoginConfirmationDTO { get; set; } = new();
        /// <summary>
        /// Together with LogInBoolean this picks the form shown: UpdateForm(false) clears both, and
        /// ResetInputs switches to login.
        /// </summary>
        public bool RegistrationBoolean { get; set; } = true;
        public bool LogInBoolean { set; get; } = false;

        public UpdateUserNameConfirmationDTO UpdateUserDTOUserName { get; set; } = new();
        public UpdateUserEmailConfirmationDTO UpdateUserDTOEmail { get; set; } = new();
        public UpdateUserPasswordConfirmationDTO UpdateUserDTOPassword { get; set; } = new();

        public string LastSubmitMessage { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public bool IsUserFullScreen { get; set; } = false;
        /// <summary>
        /// A fraction, not a percentage; the default 0.875 renders as "height: 87.5%".
        /// </summary>
        public double UserHeightPercentage { get; set; } = 0.875;

        /// <summary>
        /// Full screen gives "width: 100%;", and otherwise a fixed pixel width taken from
        /// WAVE_MANAGER_WIDTH_360.
        /// </summary>
        public string WidthAdminUserString =>
            IsUserFullScreen ? "width: 100%;" : $"width: {WAVE_MANAGER_WIDTH_360}px";
        /// <summary>
        /// Multiplies the fraction by 100, so 0.875 becomes 87.5 and the style reads "height:
        /// 87.5%".
        /// </summary>
        public string HeightAdminUserString =>
            IsUserFullScreen ? $"height: 100%" : $"height: {UserHeightPercentage * 100}%";

        /// <summary>
        /// Each user action calls ChangeAdminOption to set this back to AccountManagement before
        /// sending its request.
        /// </summary>
        [Parameter]
        public AdminOptions AdminOption { get; set; } = AdminOptions.AccountManagement;

        #region SignalR Utils

        private async void OnNotPlacedComponentUpdated(object? sender, EventArgs e)
        {
            if (UpdateService is not null)
            {
                // A string sender is parsed as the update id (Guid.Parse throws FormatException on
                // other text); any other sender falls back to SingleUpdate. The later cases also
                // check whether the sender is a Guid.
                if (sender is string id)
                    RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(Guid.Parse(id));
                else
                    RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(
                        UpdateService.SingleUpdate.Id
                    );
            }

            if (RequestedUpdate != null)
            {
                // The group is fetched only when the update has a group id; otherwise
                // RequestedUpdateGroup keeps whatever an earlier result left in it.
                if (GroupService is not null && RequestedUpdate.Group.Id != null)
                {
                    RequestedUpdateGroup = await GroupService.RetrieveGroupByIdAsync(
                        (Guid)RequestedUpdate.Group.Id
                    );
                }

                // Dispatches on the update state; any state not listed, and Cancelled with a
                // non-Guid sender, falls to the default and only re-renders.
                switch (RequestedUpdate.Estate.Id)
                {
                    // In the Created state, both AlarmSetting branches and the default break
                    // without doing anything.
                    case Guid id when id == EState.Created.ToGuid():
                        {
                            string objectType = RequestedUpdate.ObjectType.Name;

                            switch (objectType)
                            {
                                case string _ when
                                    RequestedUpdate.ObjectType.Id == ObjectType.AlarmSetting.ToGuid()
                                    && sender is Guid:

                                    break;

                                case string _ when
                                    RequestedUpdate.ObjectType.Id == ObjectType.AlarmSetting.ToGuid()
                                    && RequestedUpdate.Group.Id == CurrentUser.Group.Id:

                                    break;

                                default:
                                    break;
                            }

                            break;
                        }
                    // In the Deploying state, the AlarmSetting branch and the default also end
                    // without action.
                    case Guid id when id == EState.Deploying.ToGuid():
                        {
                            switch (RequestedUpdate.ObjectType.Name)
                            {
                                case string _ when RequestedUpdate.ObjectType.Id == ObjectType.AlarmSetting.ToGuid():

                                    break;

                                default:
                                    break;
                            }

                            break;
                        }
                    case Guid id when id == EState.Executing.ToGuid():
                        {
                            break;
                        }
                    // Validated and Failed share one block through two case labels. For example, a
                    // validated user-name change reads "UPDATE <type> <object> : <old> ==> <new>
                    // Validated".
                    case Guid id when id == EState.Validated.ToGuid():
                    case Guid id2 when id2 == EState.Failed.ToGuid():
                        {
                            string message = $"UPDATE {RequestedUpdate.Type.Name} "
                                + $"{RequestedUpdate.ObjectType.Name} : "
                                + $"{RequestedUpdate.CurrentValue} ==> {RequestedUpdate.NewValue} "
                                + $"{RequestedUpdate.Estate.Name}";

                            // Adds the group name and IdReachedByUpdate only when the group was
                            // loaded and the update's group id is not Guid.Empty.
                            if (RequestedUpdateGroup is not null && RequestedUpdate.Group.Id != Guid.Empty)
                            {
                                message +=
                                    $" (groupe: {RequestedUpdateGroup.Name} - "
                                    + $"#{RequestedUpdate.IdReachedByUpdate})";
                            }

                            // The notification is queued and not awaited, so the object-specific
                            // steps below run without waiting for it.
                            _ = InvokeAsync(() => NotificationService.ShowMessage(message, TimeToDisplayNotif));

                            string objectType = RequestedUpdate.ObjectType.Name;

                            switch (objectType)
                            {
                                // A SLCOPOST24 result raised with a Guid sender tells the detector
                                // configuration component to refresh its state.
                                case string slcopost24_ when slcopost24_ == SLCOPOST24 && sender is Guid:

                                    await InvokeAsync(
                                        () => DetectorConfigurationComponent.DcrStateChanged()
                                    );

                                    break;

                                // An AlarmSetting failure from the current user's group puts the
                                // alarm button back to the Validated state.
                                case string _ when
                                    RequestedUpdate.ObjectType.Id == ObjectType.AlarmSetting.ToGuid()
                                    && RequestedUpdate.Estate.Id == EState.Failed.ToGuid()
                                    && CurrentUser.Group.Id == RequestedUpdate.Group.Id:
                                    await InvokeAsync(
                                        () => NotificationComponentConfigurationComponent.AlarmElement.SetButtonState(
                                            EState.Validated.Name
                                        )
                                    );

                                    break;

                                default:
                                    break;
                            }

                            break;
                        }

                    // Cancelled results are handled only when the sender is a Guid, and then only
                    // for SLCOPOST24, which tells the detector component that creation was
                    // cancelled.
                    case Guid id when id == EState.Cancelled.ToGuid() && sender is Guid:
                        {
                            string objectType = RequestedUpdate.ObjectType.Name;

                            switch (objectType)
                            {
                                case string slcopost24_ when slcopost24_ == SLCOPOST24:

                                    await InvokeAsync(
                                        () => DetectorConfigurationComponent.DcrCreationCancelled()
                                    );

                                    break;

                                default:
                                    break;
                            }

                            break;
                        }

                    default:
                        break;
                }
            }

            // Runs even when no update was found, so every event triggers a re-render.
            _ = InvokeAsync(StateHasChanged);
        }

        #endregion

        /// <summary>
        /// Subscribed before OnAfterRenderAsync calls RetrieveAllUsers, so the handler is already
        /// attached while that first load runs.
        /// </summary>
        protected override void OnInitialized()
        {
            UserService.ListUsersCreated += ListUsersUpdated;
            base.OnInitialized();
        }

        /// <summary>
        /// Event launched when the component is initialized and once every render.
        /// </summary>
        /// <param name="firstRender">Is the first render of the component.</param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);

            if (firstRender)
            {
                if (Status is not null)
                    (await Status.GetStateAsync()).User.Identity!.IsAuthenticated.PeekIsAuthenticated();

                // Starts the hub only when it is not connected; a failure throws out of this
                // method before users are loaded.
                if (HubConnection is not null && HubConnection.State is not HubConnectionState.Connected)
                    await HubConnection.StartAsync();

                // Users are loaded before RetrieveUpdateGroup, and the update-result subscription
                // comes after both.
                await RetrieveAllUsers();

                await RetrieveUpdateGroup();

                SignalManager.NotPlacedComponentUpdated += OnNotPlacedComponentUpdated;

                await InvokeAsync(StateHasChanged);
            }
        }

        /// <summary>
        /// Called to retrieve all users in the database.
        /// </summary>
        public async Task RetrieveAllUsers()
        {
            if (UserService is not null)
            {
                // Only users created in the caller's group are requested; ListUsersUpdated applies
                // the admin or group filter to the result.
                await UserService.RetrieveUsersCreatedInGroupAsync();
            }
        }

        /// <summary>
        /// Update the registration form boolean.
        /// </summary>
        public void UpdateForm(bool Boolean)
        {
            // True only sets RegistrationBoolean and leaves LogInBoolean unchanged; false clears
            // both flags.
            RegistrationBoolean = Boolean;
            if (!Boolean)
            {
                LogInBoolean = false;
                RegistrationBoolean = false;
            }
        }

        /// <summary>
        /// Update the list of users in the browser when they get updated.
        /// </summary>
        /// <param name="sender">The data passed to the event when it was launched.</param>
        /// <param name="e">The event arguments.</param>
        public void ListUsersUpdated(object? sender, EventArgs e)
        {
            if (UserService is not null)
            {
                // Non-admins see only users whose group name equals their own, so two groups
                // sharing a name would see each other's users.
                if (IsAdmin)
                    Users = UserService.ListUsersCreated;
                else
                    Users = UserService
                        .ListUsersCreated.Where(x => x.Group.Name == CurrentUser.Group.Name)
                        .ToList();
            }
            // Called directly rather than through InvokeAsync, so this relies on the event being
            // raised on the renderer's context.
            StateHasChanged();
        }

        /// <summary>
        /// Update the name and email input list for all users.
        /// </summary>
        public async Task UpdateNameListAsync(string? UserName)
        {
            // A null name or the user's current name is ignored. A name that another loaded user
            // already has is dropped without any message.
            if (UserName != null && UserName != CurrentUser.UserName)
            {
                if (!Users.Exists(x => x.UserName == UserName))
                {
                    ChangeAdminOption(AdminOptions.AccountManagement);

                    UpdateUserDTOUserName.UserName = UserName;
                    UpdateUserDTOUserName.isAdmin = IsAdmin;

                    if (UserService is not null)
                    {
                        // The { } pattern matches any non-null result; Guid.Empty is then treated
                        // as "no update created" and nothing is watched.
                        if (await UserService.UpdateUserNameAsync(UpdateUserDTOUserName) is { } id)
                        {
                            if (id != Guid.Empty)
                                _ = SignalManager.RequestedUpdateResult(
                                    id,
                                    SignalManager.NotPlacedComponentUpdated,
                                    $"{RequestedUpdateResultPath}/User/"
                                );
                        }
                    }
                    else
                        await UserService.RetrieveUsersCreatedInGroupAsync();
                }
            }
        }

        /// <summary>
        /// Update the list of email in the browser when they get updated.
        /// </summary>
        public async Task UpdateEmailListAsync(string Email)
        {
            // An unchanged email or one already used by a loaded user is ignored without sending a
            // request.
            if (CurrentUser.Email != Email)
            {
                if (!Users.Exists(x => x.Email == Email))
                {
                    ChangeAdminOption(AdminOptions.AccountManagement);

                    UpdateUserDTOEmail.Email = Email;
                    UpdateUserDTOEmail.isAdmin = IsAdmin;
                    if (UserService is not null)
                    {
                        // The current user's name is sent with the new email.
                        if (await UserService.UpdateEmailAsync(UpdateUserDTOEmail, CurrentUser.UserName) is { } id)
                        {
                            if (id != Guid.Empty)
                                _ = SignalManager.RequestedUpdateResult(
                                    id,
                                    SignalManager.NotPlacedComponentUpdated,
                                    $"{RequestedUpdateResultPath}/User/"
                                );
                        }
                    }
                    else
                        await UserService.RetrieveUsersCreatedInGroupAsync();
                }
            }
        }

        /// <summary>
        /// Update the last submit message.
        /// </summary>
        public void UpdateLastSubmitMessage(string message)
        {
            LastSubmitMessage = message;
            // Re-renders at once so the message shows without waiting for another event.
            StateHasChanged();
        }

        /// <summary>
        /// Update the account management component once modified.
        /// </summary>
        public void OnFormHasBeenModified(EventArgs e)
        {
            StateHasChanged();
        }

        /// <summary>
        /// Update the password.
        /// </summary>
        /// <param name="UserPassword">The new password of the account.</param>
        public void OnUserPasswordInput(string UserPassword)
        {
            // Only stores the typed value; nothing is sent until UpdatePasswordAsync runs.
            Password = UserPassword;
        }

        /// <summary>
        /// Update the password list in the database and deconnect the user's session.
        /// </summary>
        public async Task UpdatePasswordAsync()
        {
            ChangeAdminOption(AdminOptions.AccountManagement);

            // The change targets the signed-in user's own email.
            UpdateUserDTOPassword.Email = CurrentUser.Email;
            UpdateUserDTOPassword.Password = Password;
            UpdateUserDTOPassword.isAdmin = IsAdmin;
            if (UserService is not null)
            {
                if (await UserService.UpdatePasswordAsync(UpdateUserDTOPassword) is { } id)
                {
                    if (id != Guid.Empty)
                        _ = SignalManager.RequestedUpdateResult(
                            id,
                            SignalManager.NotPlacedComponentUpdated,
                            $"{RequestedUpdateResultPath}/User/"
                        );
                }

                // The session is restarted whatever the request returned, as long as UserService
                // exists, so the user must sign in again.
                await RestartUserSession();
            }
        }

        /// <summary>
        /// Call the logOutAsync function implemented in the AppAuthenticationStateProvider.
        /// </summary>
        public async Task RestartUserSession()
        {
            // Logging out changes the authentication state; StateHasChanged then re-renders this
            // page.
            await Status.LogOutAsync();
            StateHasChanged();
        }

        /// <summary>
        /// Delete the account of the user.
        /// </summary>
        /// <param name="RowAccountSettingAndUserEmail">The row and the email of the user.</param>
        public async Task RequestDeleteUserFromServerAsync(
            (Guid, string) RowAccountSettingAndUserEmail
        )
        {
            ChangeAdminOption(AdminOptions.AccountManagement);
            if (UserService != null)
            {
                // Leaves full-screen mode before the list shrinks.
                IsUserFullScreen = false;

                // Item2 holds the email that identifies the account to delete; Item1 is not used
                // here.
                var updateId = await UserService.DeleteUserAsync(RowAccountSettingAndUserEmail.Item2);

                if (UserService != null)
                {
                    // Removes the rows locally before the server result arrives; RemoveAll drops
                    // every entry with that email.
                    _ = UserService.ListUsers.RemoveAll(x => x.Email == RowAccountSettingAndUserEmail.Item2);

                    // Watches the result under the literal "/Updates/User/" path rather than
                    // RequestedUpdateResultPath, and awaits the call, unlike the other user
                    // actions.
                    if (updateId is not null)
                        await SignalManager.RequestedUpdateResult(updateId, SignalManager.NotPlacedComponentUpdated, "/Updates/User/");

                    // Deleting one's own account also ends the session.
                    if (RowAccountSettingAndUserEmail.Item2 == CurrentUser.Email)
                        await RestartUserSession();
                }
                else
                    await UserService.RetrieveUsersCreatedInGroupAsync();
            }
        }

        /// <summary>
        /// Update the user screen in the account management component.
        /// </summary>
        /// <param name="NewUserHeightPercentage">The new user screen percentage.</param>
        public void UpdateUserHeightPercentage(double NewUserHeightPercentage)
        {
            // Takes a fraction, as HeightAdminUserString multiplies it by 100.
            UserHeightPercentage = NewUserHeightPercentage;
        }

        /// <summary>
        /// Function that returns true when the user has an admin role.
        /// </summary>
        public bool RetrieveIsAdmin()
        {
            return IsAdmin;
        }

        /// <summary>
        /// Switch the option of the account management.
        /// </summary>
        /// <param name="NewAdminOption">The new admin option selected by the admin.</param>
        public void ChangeAdminOption(AdminOptions NewAdminOption)
        {
            // Each call re-renders at once, so callers in the middle of a request show the
            // AccountManagement view before the request finishes.
            AdminOption = NewAdminOption;
            StateHasChanged();
        }

        /// <summary>
        /// Reset the inputs while the user send a new registration request.
        /// </summary>
		public void ResetInputs()
        {
            // Switches the page to the login form and replaces both form objects, which clears
            // every bound input.
            RegistrationBoolean = false;
            LogInBoolean = true;
            RegisterUserConfirmationDTO = new();
            LoginConfirmationDTO = new();
            StateHasChanged();
        }

        /// <summary>
        /// Unsubscribe from the events.
        /// </summary>
		public new void Dispose()
        {
            // Detaches ListUsersUpdated through the service's own method and removes the
            // update-result handler added on the first render.
            UserService.UnsubscribeFromUsersUpdate(ListUsersUpdated);
            SignalManager.NotPlacedComponentUpdated -= OnNotPlacedComponentUpdated;
        }
    }
}
