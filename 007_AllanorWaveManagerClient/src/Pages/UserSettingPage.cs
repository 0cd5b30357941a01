/*
 * Administrator page that loads every user from UserService, lists them in a sortable grid, and
 * opens modal dialogs to create, update, lock, unlock or reset the password of users. RefreshUsers
 * fills _userDTOs with the full server list and rebuilds _userVMs from it. _userVMs is what the
 * grid shows and what search filtering and selection work on, while single-user actions look users
 * up in _userDTOs. Each modal is awaited but its result is not read, and no action method reloads
 * the list itself; Handle reloads it when a UserUpdatedWebAssemblySignal arrives. BuildRenderTree
 * writes the markup by hand rather than from a Razor template.
 */
namespace Allanor.WaveManager.Client.Pages
{
    using Blazored.Modal;
    using Blazored.Modal.Services;
    using Allanor.WaveManager.Client.Components.SharedComponents;
    using Allanor.WaveManager.Client.Components.UserComponents;
    using Allanor.WaveManager.Client.Components.UserComponents.ViewModel;
    using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
    using Allanor.WaveManager.Shared.DTO.Users;
    using Allanor.WaveManager.Shared.Extensions;
    using Allanor.WaveManager.Shared.SignalR;
    using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;
    using Microsoft.JSInterop;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// The page is served at PAGE_URL and requires the "IsAdministrator" authorization policy.
    /// </summary>
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsAdministrator")]
    public class UserSettingPage : WMComponentBase, IListener<UserUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Route template for this page; as a public constant it can also be used by other code as
        /// a link target.
        /// </summary>
        public const string PAGE_URL = "/Settings/Users";

        //Injections
        [Inject] private IStringLocalizer<UserSettingPage> _localize { get; set; }
        /// <summary>
        /// Every action on the page shows its dialog through this service.
        /// </summary>
        [Inject] private IModalService _modalService { get; set; }
        /// <summary>
        /// Supplies the user list through GetAllItemsAsync.
        /// </summary>
        [Inject] private UserService _userService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Full, unfiltered result of the last refresh. UpdateUser, LockUser and UnlockUser look
        /// users up here, so they still find a user while a search filter hides that user from the
        /// grid.
        /// </summary>
        private List<UserDTO> _userDTOs;
        /// <summary>
        /// Rows shown in the grid. It stays null until the first load finishes, which makes
        /// BuildRenderTree show a spinner. A search replaces it with a filtered subset. Selection
        /// flags are set on these objects, and each refresh replaces them with new ones.
        /// </summary>
        private List<UserVM> _userVMs;

        /// <summary>
        /// Text shown on the search-field dropdown button, taken from the description of
        /// _researchFieldType.
        /// </summary>
        private string _researchFieldString;
        /// <summary>
        /// Search text bound to the input's onchange event, so it updates when the browser commits
        /// the change, not on each keystroke. A null or empty value means no filter.
        /// </summary>
        private string _researchFieldInput;
        /// <summary>
        /// Property that OnSearchUserClicked filters on.
        /// </summary>
        private EUserResearchField _researchFieldType;

        /// <summary>
        /// Blazor renders once when the first await here yields. At that point _userVMs is still
        /// null, so the spinner shows until RefreshUsers completes.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            _researchFieldType = EUserResearchField.UserName;
            _researchFieldString = EnumExtensions.GetDescription(EUserResearchField.UserName);

            await RefreshUsers();
        }

        /// <summary>
        /// Awaits the full list from the service, copies it into a List, and wraps each DTO in a
        /// new UserVM. It does not request a render; callers such as Handle and OnSearchUserClicked
        /// call StateHasChanged themselves.
        /// </summary>
        private async Task RefreshUsers()
        {
            var userlislt = await _userService.GetAllItemsAsync();
            _userDTOs = userlislt.ToList();
            _userVMs = _userDTOs.Select(x => new UserVM(x)).ToList();
        }

        /// <summary>
        /// Listener callback for user-update signals. Because RefreshUsers rebuilds _userVMs from
        /// the full list, any active search filter is dropped here. StateHasChanged is needed
        /// because this call comes from outside the normal event pipeline.
        /// </summary>
        public async void Handle(UserUpdatedWebAssemblySignal obj)
        {
            await RefreshUsers();
            StateHasChanged();
        }

        /// <summary>
        /// Opens RegisterComponent with flags marking a registration by an administrator and not
        /// for an organization.
        /// </summary>
        private async void CreateNewUser()
        {
            var param = new ModalParameters();
            param.Add(nameof(RegisterComponent.IsForOrganizationRegistration), false);
            param.Add(nameof(RegisterComponent.IsResgisterByAdministrator), true);
            var modal = _modalService.Show<RegisterComponent>(_localize["New user"], param);
            await modal.Result;
        }

        /// <summary>
        /// Collects the Model of each selected row among the rows currently shown. For example, if
        /// a filter shows 3 rows and 2 are ticked, the dialog gets an array of those 2 DTOs. With
        /// none ticked, it still opens with an empty array.
        /// </summary>
        private async void LockSelectedUsers()
        {
            var param = new ModalParameters();
            param.Add("IsLocked", true);
            param.Add("Users", _userVMs.Where(user => user.IsSelected).Select(user => user.Model).ToArray());
            var modal = _modalService.Show<UserLockoutComponent>(_localize["Lock users"], param);
            await modal.Result;
        }

        /// <summary>
        /// Mirrors LockSelectedUsers with IsLocked set to false, using the same
        /// UserLockoutComponent.
        /// </summary>
        private async void UnlockSelectedUsers()
        {
            var param = new ModalParameters();
            param.Add("IsLocked", false);
            param.Add("Users", _userVMs.Where(user => user.IsSelected).Select(user => user.Model).ToArray());
            var modal = _modalService.Show<UserLockoutComponent>(_localize["Unlock users"], param);
            await modal.Result;
        }

        /// <summary>
        /// The row passes back a username, which is matched by exact, case-sensitive equality
        /// against the full list, taking the first match. If no user matches, nothing is shown.
        /// </summary>
        private async void UpdateUser(string username)
        {
            var dto = _userDTOs.FirstOrDefault(user => user.UserName == username);
            if (dto != null)
            {
                var param = new ModalParameters();
                param.Add("User", dto);
                param.Add("IsForAdvancedUpdate", true);
                var modal = _modalService.Show<UpdateUserComponent>(_localize["Update user data"], param);
                await modal.Result;
            }
        }

        /// <summary>
        /// Unlike the other row actions, this one passes the username straight to the dialog
        /// without looking it up first.
        /// </summary>
        private async void ResetUserPassword(string username)
        {
            var param = new ModalParameters();
            param.Add(nameof(ResetPasswordComponent.Username), username);
            param.Add(nameof(ResetPasswordComponent.IsResetByAdministrator), true);
            var modal = _modalService.Show<ResetPasswordComponent>(_localize["Reset user password"], param);
            await modal.Result;
        }

        /// <summary>
        /// Reuses the bulk UserLockoutComponent by wrapping the single found DTO in a one-element
        /// array.
        /// </summary>
        private async void LockUser(string username)
        {
            var dto = _userDTOs.FirstOrDefault(user => user.UserName == username);
            if (dto != null)
            {
                var param = new ModalParameters();
                param.Add("IsLocked", true);
                param.Add("Users", new UserDTO[] { dto });
                var modal = _modalService.Show<UserLockoutComponent>(_localize["Lock user"], param);
                await modal.Result;
            }
        }

        /// <summary>
        /// Same lookup as LockUser, opening the lockout dialog with IsLocked set to false.
        /// </summary>
        private async void UnlockUser(string username)
        {
            var dto = _userDTOs.FirstOrDefault(user => user.UserName == username);
            if (dto != null)
            {
                var param = new ModalParameters();
                param.Add("IsLocked", false);
                param.Add("Users", new UserDTO[] { dto });
                var modal = _modalService.Show<UserLockoutComponent>(_localize["Unlock user"], param);
                await modal.Result;
            }
        }

        /// <summary>
        /// Sets the flag on every row in _userVMs, which means only the rows the current filter
        /// shows.
        /// </summary>
        private async void SelectAllUsers(bool isAllSelected)
        {
            foreach (var User in _userVMs)
            {
                User.IsSelected = isAllSelected;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Changes only the field and its label. The list is not filtered again until the search
        /// button is clicked.
        /// </summary>
        private void SetResearchField(EUserResearchField field)
        {
            _researchFieldType = field;
            _researchFieldString = EnumExtensions.GetDescription(field);
            StateHasChanged();
        }

        /// <summary>
        /// Each search first reloads the full list from the server and then filters it, so filters
        /// never stack on an earlier result. Matching is a case-insensitive substring test after
        /// ToUpper on both sides. For example, input "an" on FirstName keeps "Anna" ("ANNA"
        /// contains "AN") and drops a user whose FirstName is null. An empty input keeps every
        /// user.
        /// </summary>
        private async void OnSearchUserClicked()
        {
            await RefreshUsers();
            switch (_researchFieldType)
            {
                case EUserResearchField.UserName:
                    _userVMs = _userVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.UserName) && a.UserName.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                case EUserResearchField.FirstName:
                    _userVMs = _userVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.FirstName) && a.FirstName.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                case EUserResearchField.LastName:
                    _userVMs = _userVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.LastName) && a.LastName.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                case EUserResearchField.PhoneNumber:
                    _userVMs = _userVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.PhoneNumber) && a.PhoneNumber.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                case EUserResearchField.CompanyName:
                    _userVMs = _userVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.CompanyName) && a.CompanyName.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                case EUserResearchField.Role:
                    _userVMs = _userVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.Role) && a.Role.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                // Any other field value leaves the reloaded list unfiltered.
                default:
                    break;
            }
            // Because this handler is async void, the EventCallback's automatic render runs when
            // the first await yields, before the filtered list exists. This explicit call renders
            // the final result.
            StateHasChanged();
        }

        private async void UpdateAccountSettings()
        {
            var modal = _modalService.Show<AdvancedAccountSettingComponent>(_localize["Advanced account settings"]);
            await modal.Result;
        }

        /// <summary>
        /// Sequence numbers are fixed literals, so the diffing algorithm can match frames across
        /// renders. Loop bodies repeat the same numbers on each iteration.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "p-3 m-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");

            //User List
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card");
            // Only a null list shows the spinner. An empty list still renders the header and an
            // empty grid.
            if (_userVMs == null)
            {
                builder.OpenComponent<SpinnerComponent>(6);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "d-flex align-items-center");

                //Overall actions for user management
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "btn-group d-inline-block");
                builder.AddAttribute(13, "style", "margin-right:5px;");
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "type", "button");
                builder.AddAttribute(16, "class", "btn border-0 dropdown-toggle");
                builder.AddAttribute(17, "data-bs-toggle", "dropdown");
                builder.AddAttribute(18, "aria-expanded", "false");
                // LocalizedString is unwrapped with .Value so the attribute receives a plain
                // string.
                builder.AddAttribute(19, "title", _localize["Multi-user actions"].Value);
                builder.AddMarkupContent(20, "<i class=\"fas fa-wrench\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(21, " ");
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "dropdown-menu");
                builder.AddAttribute(24, "x-placement", "bottom-start");
                builder.AddAttribute(25, "style", "height: auto; max-height: 60vh; overflow-x: hidden");
                builder.OpenElement(26, "button");
                builder.AddAttribute(27, "type", "button");
                // Creating the callback with this as receiver ties the handler to this component's
                // render cycle.
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LockSelectedUsers));
                builder.AddAttribute(29, "class", "dropdown-item px-3 d-flex flex-row align-items-center");
                builder.AddMarkupContent(30, "<div class=\"icon-container-w25 d-flex justify-content-center me-1\"><i class=\"fa fa-lock\"></i></div> ");
                builder.AddContent(31, _localize["Lock selected users"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(32, " ");
                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "type", "button");
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UnlockSelectedUsers));
                builder.AddAttribute(36, "class", "dropdown-item px-3 d-flex flex-row align-items-center");
                builder.AddMarkupContent(37, "<div class=\"icon-container-w25 d-flex justify-content-center me-1\"><i class=\"fa fa-unlock\"></i></div> ");
                builder.AddContent(38, _localize["Unlock selected users"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(39, " ");

                //Search by keyword user
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "btn-group d-none d-md-inline-block");
                builder.OpenElement(42, "div");
                builder.AddAttribute(43, "class", "input-group");
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "input-group-prepend");
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "type", "button");
                builder.AddAttribute(48, "class", "btn border-0 dropdown-toggle");
                builder.AddAttribute(49, "data-bs-toggle", "dropdown");
                builder.AddAttribute(50, "aria-expanded", "false");
                builder.AddContent(51, _researchFieldString);
                builder.CloseElement();
                builder.AddMarkupContent(52, " ");
                builder.OpenElement(53, "ul");
                builder.AddAttribute(54, "class", "dropdown-menu");
                builder.AddAttribute(55, "style");
                // Sets the order in which the searchable fields appear in the dropdown.
                var researchFields = new[]
                {
                    EUserResearchField.UserName,
                    EUserResearchField.FirstName,
                    EUserResearchField.LastName,
                    EUserResearchField.PhoneNumber,
                    EUserResearchField.CompanyName,
                    EUserResearchField.Role
                };
                foreach (var researchField in researchFields)
                {
                    builder.OpenElement(56, "li");
                    builder.AddAttribute(57, "class", "dropdown-item");
                    // foreach gives each iteration its own researchField variable, so every item's
                    // lambda captures its own field value.
                    builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetResearchField(researchField)));
                    // The item text is the field's description passed through the localizer.
                    builder.AddContent(59, _localize[researchField.GetDescription()].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(60, " ");
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(61, " ");
                builder.OpenElement(62, "input");
                builder.AddAttribute(63, "class", "form-control");
                builder.AddAttribute(64, "type", "text");
                builder.AddAttribute(65, "placeholder", "Search by keywords...");
                // This line, the onchange binder below and SetUpdatesAttributeName together form a
                // two-way binding. The value is formatted for display, the binder writes committed
                // text back into _researchFieldInput, and the renderer treats "value" as an
                // attribute that the browser can change.
                builder.AddAttribute(66, "value", BindConverter.FormatValue(_researchFieldInput));
                builder.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, new Action<string>(value => _researchFieldInput = value), _researchFieldInput));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(68, " ");
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "input-group-append");
                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "type", "button");
                builder.AddAttribute(73, "class", "btn btn-sm border-0");
                // Only this click applies the search. Editing the text alone leaves the grid as it
                // is.
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchUserClicked));
                builder.AddMarkupContent(75, "<i class=\"fas fa-search\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(76, " ");

                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", " card-tools ms-auto");
                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "class", "btn btn-outline-secondary");
                builder.AddAttribute(81, "type", "button");
                builder.AddAttribute(82, "id", "addUser");
                builder.AddAttribute(83, "title", _localize["Create new user"].Value);
                // Opens the registration dialog for a new user.
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewUser));
                builder.AddMarkupContent(85, "<i class=\"fas fa-user-plus me-1\"></i> ");
                builder.AddContent(86, _localize["Create User"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(87, " ");

                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "card-body p-0 overflow-auto");
                // The grid receives _userVMs as Items. After a search, it is a new list instance
                // holding only the matching rows.
                builder.OpenComponent<SortingGrid<UserVM>>(90);
                builder.AddComponentParameter(91, "Items", _userVMs);
                builder.AddComponentParameter(92, "CssTableClass", "table-sm-sm table-sm-nowrap text-center");
                builder.AddComponentParameter(0, "IsSelectAllEnabled", true);
                // The grid's select-all toggle calls SelectAllUsers with the requested state.
                builder.AddComponentParameter(95, "OnSelectAllRequested", EventCallback.Factory.Create<bool>(this, SelectAllUsers));
                // Each grid row is a UserLineComponent that receives its UserVM and four
                // callbacks. Each callback passes a username string back to the matching page
                // method.
                builder.AddComponentParameter(96, "SortingGridRowRender", (RenderFragment<UserVM>)(user => lineBuilder =>
                {
                    lineBuilder.OpenComponent<UserLineComponent>(97);
                    lineBuilder.AddComponentParameter(98, "UserVM", user);
                    lineBuilder.AddComponentParameter(99, "UpdateUser", EventCallback.Factory.Create<string>(this, UpdateUser));
                    lineBuilder.AddComponentParameter(100, "ResetUserPassword", EventCallback.Factory.Create<string>(this, ResetUserPassword));
                    lineBuilder.AddComponentParameter(101, "LockUser", EventCallback.Factory.Create<string>(this, LockUser));
                    lineBuilder.AddComponentParameter(102, "UnlockUser", EventCallback.Factory.Create<string>(this, UnlockUser));
                    lineBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // Extra markup and a style block are added after the section closes, outside the card.
            builder.AddMarkupContent(103, "\r\n\r\n");
            builder.AddMarkupContent(104, "<style>\r\n    cfguser-lastcol {\r\n        width: 20px;\r\n    }\r\n</style>");
        }
    }
}
