/*
 * Blazor page for editors that shows a list of setting tabs next to the editor component for the
 * selected tab. The tab comes from the integer route segment, and a missing segment is treated as
 * Preference. Clicking a tab navigates to the matching /setting/{n} URL, which sets SettingTab
 * again and re-renders. The current client setting is fetched on initialization and fetched again
 * whenever Handle receives an update signal; until it is loaded, only a spinner renders. Tabs that
 * apply only to on-premise deployments, or only to administrators, are left out of the list unless
 * those conditions hold.
 */
using Allanor.WaveManager.Client.Components.LicenseComponents;
using Allanor.WaveManager.Client.Components.SettingComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// Under the plain /setting route, SettingTab keeps its default of 0, which OnInitializedAsync
    /// maps to Preference.
    /// </summary>
    [Authorize(Policy = "IsEditor")]
    [Route("/setting")]
    [Route("/setting/{SettingTab:int}")]
    public class SettingPage : WMComponentBase, IListener<ClientSettingUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Backing store for the SettingTab route parameter, which reads and writes it as an int.
        /// </summary>
        private ESettingTab _currentSettingTab;
        /// <summary>
        /// Stays null until the first fetch completes, and BuildRenderTree shows only the spinner
        /// while it is null.
        /// </summary>
        private ClientSettingDTO? _currentClientSetting;

        [Parameter]
        public int SettingTab
        {
            get { return (int)_currentSettingTab; }
            set
            {
                // Re-renders only when the value actually changes, so navigating to the tab
                // already shown does nothing. Any int is accepted; a value that matches no enum
                // case falls to the default branch in BuildRenderTree and shows
                // ClientSettingComponent.
                if (value != (int)_currentSettingTab)
                {
                    _currentSettingTab = (ESettingTab)value;
                    StateHasChanged();
                }
            }
        }

        [Inject] IStringLocalizer<SettingPage> _localize { get; set; } = null!;
        [Inject] IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] NavigationManager _navigationManager { get; set; } = null!;
        [Inject] private ClientSettingService _clientSettingService { get; set; } = null!;
        [Inject] SignalManager _signalManager { get; set; } = null!;

        protected override void OnInitialized()
        {
            // Publishes a close-product-detail request once, before the page's first render.
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            base.OnInitialized();
        }

        protected override async Task OnInitializedAsync()
        {
            // A value of 0, as under /setting, becomes Preference, and any other value is cast
            // unchecked.
            _currentSettingTab = SettingTab == 0 ? ESettingTab.Preference : (ESettingTab)SettingTab;
            // While this fetch is awaited, Blazor renders once with _currentClientSetting still
            // null, so the spinner appears first.
            await RefreshClientSettings();

            await base.OnInitializedAsync();
        }

        private async Task RefreshClientSettings()
        {
            _currentClientSetting = await _clientSettingService.GetCurrentItemAsync();
        }

        private void OnSettingTabSelected(ESettingTab settingTab)
        {
            // The tab changes through navigation rather than by setting the field directly, so the
            // URL always matches the tab. Because replace is false, each selection adds a browser
            // history entry, and the router then passes the new segment into the SettingTab
            // setter.
            _navigationManager.NavigateTo($"/setting/{(int)settingTab}", false, false);
        }

        /// <summary>
        /// The fetch is awaited before StateHasChanged, so the re-render uses the refreshed
        /// settings.
        /// </summary>
        public async void Handle(ClientSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshClientSettings();
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_currentClientSetting == null)
            {
                builder.OpenComponent<SpinnerComponent>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "d-flex flex-column p-3 m-0");
            builder.AddAttribute(3, "style", "width:100%");

            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "d-flex flex-row align-items-center");
            builder.OpenElement(6, "h1");
            builder.AddAttribute(7, "style", "font-variant:small-caps");
            builder.AddContent(8, (string)_localize["Settings"]);
            builder.CloseElement();
            // Bootstrap hamburger that toggles the #navconfig collapse holding the tab list;
            // d-md-none hides it on medium and wider screens.
            builder.AddMarkupContent(9, "<button type=\"button\" data-bs-toggle=\"collapse\" data-target=\"#navconfig\" class=\"btn ms-auto d-md-none me-3\"><i class=\"fas fa-bars\"></i></button>");
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "container-fluid overflow-auto");
            builder.AddAttribute(12, "style", "flex:1 1 auto;");

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "row");

            builder.OpenElement(15, "nav");
            builder.AddAttribute(16, "class", "navbar navbar-expand-md p-0 col-lg-4 col-xl-2");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "collapse navbar-collapse mb-auto");
            builder.AddAttribute(19, "id", "navconfig");
            // Cascades the current tab to everything inside BuildSettingTabs.
            builder.OpenComponent<CascadingValue<ESettingTab>>(20);
            builder.AddComponentParameter(21, "Value", _currentSettingTab);
            builder.AddComponentParameter(22, "ChildContent", (RenderFragment)BuildSettingTabs);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "col-lg-8 col-xl-10 p-sm-3 p-md-0");
            // Each case uses its own sequence number (25 to 35, with 36 for the default), so
            // switching tabs makes the diff replace the component instead of reusing it.
            switch (_currentSettingTab)
            {
                case ESettingTab.Preference:
                    builder.OpenComponent<ClientSettingComponent>(25);
                    builder.CloseComponent();
                    break;
                case ESettingTab.Collect:
                    builder.OpenComponent<CollectSettingComponent>(26);
                    builder.CloseComponent();
                    break;
                case ESettingTab.Discovery:
                    builder.OpenComponent<DiscoverySettingComponent>(27);
                    builder.CloseComponent();
                    break;
                case ESettingTab.Command:
                    builder.OpenComponent<CommandSettingComponent>(28);
                    builder.CloseComponent();
                    break;
                case ESettingTab.Group:
                    builder.OpenComponent<GroupSettingComponent>(29);
                    builder.CloseComponent();
                    break;
                case ESettingTab.Dashboard:
                    builder.OpenComponent<DashboardSettingComponent>(30);
                    builder.CloseComponent();
                    break;
                case ESettingTab.Alarm:
                    builder.OpenComponent<AlarmSettingComponent>(31);
                    builder.CloseComponent();
                    break;
                case ESettingTab.Notification:
                    builder.OpenComponent<NotificationSettingComponent>(32);
                    builder.CloseComponent();
                    break;
                case ESettingTab.User:
                    builder.OpenComponent<UserSettingComponent>(33);
                    builder.CloseComponent();
                    break;
                case ESettingTab.License:
                    builder.OpenComponent<LocalLicenseManagementComponent>(34);
                    builder.CloseComponent();
                    break;
                case ESettingTab.Database:
                    builder.OpenComponent<DatabaseSettingComponent>(35);
                    builder.CloseComponent();
                    break;
                default:
                    builder.OpenComponent<ClientSettingComponent>(36);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildSettingTabs(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "style", "list-style:none");
            builder.AddAttribute(2, "class", "mx-lg-auto p-lg-0");

            AddSettingTab(builder, 3, ESettingTab.Preference, "Preferences");
            // Collect and Discovery are listed only when on-premise is activated. Their sequence
            // numbers stay fixed whether or not they render, which keeps the diff stable.
            if (_deploymentManager.IsOnPremiseActivated)
            {
                AddSettingTab(builder, 4, ESettingTab.Collect, "Collect");
                AddSettingTab(builder, 5, ESettingTab.Discovery, "Discovery");
            }
            AddSettingTab(builder, 6, ESettingTab.Command, "Command");
            AddSettingTab(builder, 7, ESettingTab.Group, "Zones/Groups");
            AddSettingTab(builder, 8, ESettingTab.Dashboard, "Dashboards");
            AddSettingTab(builder, 9, ESettingTab.Alarm, "Alarms");
            AddSettingTab(builder, 10, ESettingTab.Notification, "Notifications");

            builder.OpenComponent<AuthorizeView>(11);
            builder.AddComponentParameter(12, "Policy", "IsAdministrator");
            // AuthorizeView renders this fragment only when the user passes IsAdministrator. The
            // fragment has its own builder, so its sequence numbers start again at 0.
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment<AuthenticationState>)(context => adminBuilder =>
            {
                AddSettingTab(adminBuilder, 0, ESettingTab.User, "Users");
                AddSettingTab(adminBuilder, 1, ESettingTab.License, "Licenses");
                // Database needs both the administrator policy and on-premise activation.
                if (_deploymentManager.IsOnPremiseActivated)
                {
                    AddSettingTab(adminBuilder, 2, ESettingTab.Database, "Database");
                }
            }));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void AddSettingTab(RenderTreeBuilder builder, int sequence, ESettingTab settingTab, string label)
        {
            // The region scopes the helper's fixed sequence numbers 0 to 4, so repeated calls do
            // not collide. Only the outer sequence argument must be unique within the caller's
            // builder, for example 3 to 10 in the main list and 0 to 2 in the admin fragment.
            builder.OpenRegion(sequence);
            builder.OpenComponent<SettingTabTemplate>(0);
            builder.AddComponentParameter(1, "TabLink", settingTab);
            // The callback is bound to this page, so invoking it reaches OnSettingTabSelected with
            // the clicked tab and lets Blazor re-render this component.
            builder.AddComponentParameter(2, "SetPageCallback", EventCallback.Factory.Create<ESettingTab>(this, OnSettingTabSelected));
            builder.AddComponentParameter(3, "Class", "config-nav mb-md-2 mt-0");
            // The label is a localization key, looked up each time the tab content renders.
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(contentBuilder => contentBuilder.AddContent(0, (string)_localize[label])));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
