/*
 * Builds and renders the collapsible left navigation menu, showing only the sections and links the
 * current user is authorized for. A fixed catalogue of sections is built once into _allSections
 * and then filtered through the authorization service into _visibleSections, which is the list the
 * render tree walks. Navigation events re-sync which sections are open and which parent is
 * highlighted, and authentication-state changes re-run the filter and then the sync.
 * Initialization must build, filter, then sync before the first render, and Dispose detaches both
 * event handlers.
 */
using Allanor.WaveManager.Client.Components.SettingComponents;
using Allanor.WaveManager.Shared.DeploymentManagers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.MainLayoutComponents;

public class LeftSideBar : ComponentBase, IDisposable
{
    // Sets to true when the component is disposed to prevent race conditions with async auth updates
    private bool _isDisposed;

    [Inject]
    private IStringLocalizer<LeftSideBar> _localize { get; set; } = null!;

    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;

    [Inject]
    private AuthenticationStateProvider _authStateProvider { get; set; } = null!;

    [Inject]
    private IAuthorizationService _authorizationService { get; set; } = null!;

    [Inject]
    private IDeploymentManager _deploymentManager { get; set; } = null!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    /// <summary>
    /// Normalized path with a leading slash and no query string. SyncOpenState writes it and
    /// BuildRenderTree reads it to pick the highlighted parent; it is "/" until the first sync.
    /// </summary>
    private string _currentPath = "/";

    /// <summary>
    /// _allSections holds every section and item this deployment offers. _visibleSections holds
    /// filtered copies and is replaced wholesale on each filter run, so it is the only list that
    /// rendering and open-state changes touch.
    /// </summary>
    private List<Section> _allSections = new List<Section>();
    private List<Section> _visibleSections = new List<Section>();

    protected override async Task OnInitializedAsync()
    {
        // Filtering needs the full catalogue, and syncing needs the filtered list, because
        // SyncOpenState walks only _visibleSections.
        InitializeSections();
        await FilterSectionsAsync();
        
        // This ensures the first render has the correct expanded folders
        SyncOpenState(); 
        
        // Handlers are attached only after the initial filter completes; Dispose removes both.
        _navigationManager.LocationChanged += OnLocationChanged;
        _authStateProvider.AuthenticationStateChanged += OnAuthStateChanged;
    }

    private void InitializeSections()
    {
        // Items are added in display order. With on-premise mode on, the list is Preferences,
        // Dashboards, Discovery, Collect, Command, Alarms, Notifications, Users, Licenses,
        // Database (10 entries); with it off, the three on-premise entries are left out, giving 7.
        var settingsItems = new List<NavItem>
        {
            new() { Title = "Preferences", Href = "/Settings/Preferences", Icon = "fa-sliders-h", PolicyName = "IsEditor" },
            new() { Title = "Dashboards", Href = "/Settings/Dashboards", Icon = "fa-chart-pie", PolicyName = "IsEditor" }
        };

        // IsOpremiseActivated is read only here, when the catalogue is built during
        // initialization, so a later change of that flag is not picked up by this component
        // instance.
        if (_deploymentManager.IsOnPremiseActivated)
        {
            settingsItems.Add(new NavItem { Title = "Discovery", Href = "/Settings/Discovery", Icon = "fa-search", PolicyName = "IsEditor" });
            settingsItems.Add(new NavItem { Title = "Collect", Href = "/Settings/Collect", Icon = "fa-sync", PolicyName = "IsEditor" });
        }
        
        settingsItems.AddRange(new List<NavItem>
        {
            new() { Title = "Command", Href = "/Settings/Command", Icon = "fa-stopwatch", PolicyName = "IsEditor" },
            new() { Title = "Alarms", Href = "/Settings/Alarms", Icon = "fa-bell", PolicyName = "IsEditor" },
            new() { Title = "Notifications", Href = "/Settings/Notifications", Icon = "fa-envelope", PolicyName = "IsEditor" },
            new() { Title = "Users", Href = "/Settings/Users", Icon = "fa-users", PolicyName = "IsAdministrator" },
            new() { Title = "Licenses", Href = $"/setting/{(int)ESettingTab.License}", Icon = "fa-key", PolicyName = "IsAdministrator" }
        });

        if (_deploymentManager.IsOnPremiseActivated)
        {
            settingsItems.Add(new NavItem { Title = "Database", Href = "/Settings/Database", Icon = "fa-database", PolicyName = "IsAdministrator" });
        }

        // Every section starts opened. Titles are localization keys looked up in BuildRenderTree.
        // IsActive decides, by a case-sensitive prefix test on the normalized path, whether a
        // section is highlighted and force-opened. INVENTORY also matches exactly "/" because its
        // Product view link lives at the root.
        _allSections = new List<Section>
        {
            new()
            {
                Title = "INVENTORY",
                Icon = "fas fa-cubes",
                IsOpened = true,
                IsActive = p => p == "/" || p.StartsWith("/Inventory"),
                PolicyName = "IsViewer",
                Items = new List<NavItem>
                {
                    new() { Title = "Product view", Href = "/", Icon = "fa-network-wired", Match = NavLinkMatch.All },
                    new() { Title = "WiFi AP view", Href = "/Inventory/WiFiView", Icon = "fa-wifi" },
                    new() { Title = "Pending products", Href = "/Inventory/PendingProducts", Icon = "fa-clock", PolicyName = "IsEditor" }
                }
            },
            new()
            {
                Title = "RESOURCES",
                Icon = "fa-database",
                IsOpened = true,
                IsActive = p => p.StartsWith("/Resources"),
                PolicyName = "IsEditor",
                Items = new List<NavItem>
                {
                    new() { Title = "Firmware", Href = "/Resources/Firmware", Icon = "fa-microchip", PolicyName = "IsEditor" },
                    new() { Title = "Reference configurations", Href = "/Resources/ReferenceConfigurations", Icon = "fa-file-code", PolicyName = "IsEditor" },
                    new() { Title = "Groups", Href = "/Resources/Groups", Icon = "fa-layer-group", PolicyName = "IsEditor" }
                }
            },
            new()
            {
                Title = "SETTINGS",
                Icon = "fa-cog",
                IsOpened = true,
                IsActive = p => p.StartsWith("/Settings"),
                PolicyName = "IsEditor",
                Items = settingsItems
            }
        };
    }

    /// <summary>
    /// Runs a two-level check. A section whose PolicyName fails is skipped along with all its
    /// items. Otherwise, an item without a policy is kept, and an item with a policy is kept only
    /// if that policy passes. A section left with no items is dropped. Example: if IsViewer
    /// succeeds and IsEditor fails, only INVENTORY survives, holding Product view and WiFi AP view.
    /// </summary>
    private async Task FilterSectionsAsync()
    {
        var authState = await _authStateProvider.GetAuthenticationStateAsync();
        var user = authState.User;
        var filteredList = new List<Section>();

        foreach (var section in _allSections)
        {
            if (!string.IsNullOrEmpty(section.PolicyName))
            {
                var result = await _authorizationService.AuthorizeAsync(user, section.PolicyName);
                if (!result.Succeeded) continue;
            }

            var authorizedItems = new List<NavItem>();
            foreach (var item in section.Items)
            {
                if (string.IsNullOrEmpty(item.PolicyName))
                {
                    authorizedItems.Add(item);
                }
                else
                {
                    var result = await _authorizationService.AuthorizeAsync(user, item.PolicyName);
                    if (result.Succeeded) authorizedItems.Add(item);
                }
            }

            // Surviving sections are new Section instances carrying the filtered item list, so
            // _allSections keeps its full item lists for the next run. IsOpened is copied from
            // _allSections, so each run restarts open state from those values.
            if (authorizedItems.Any())
            {
                filteredList.Add(new Section
                {
                    Title = section.Title,
                    Icon = section.Icon,
                    IsOpened = section.IsOpened,
                    PolicyName = section.PolicyName,
                    IsActive = section.IsActive,
                    Items = authorizedItems
                });
            }
        }
        // Assigned only after every await has completed, so a render that happens during the
        // awaits still sees the previous complete list.
        _visibleSections = filteredList;
    }

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's synchronization context, because
    /// LocationChanged is raised by the navigation manager rather than from inside a render cycle.
    /// The returned task is not awaited.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        if (_isDisposed) return;

        SyncOpenState();
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Uses async void to match the AuthenticationStateChanged delegate signature. The supplied
    /// task is not used, because FilterSectionsAsync fetches the state again. Refiltering resets
    /// open state, and SyncOpenState then reopens the section for the current route.
    /// </summary>
    private async void OnAuthStateChanged(Task<AuthenticationState> task)
    {
        if (_isDisposed) return;

        await FilterSectionsAsync();
        SyncOpenState();
        await InvokeAsync(StateHasChanged);
    }

    private void SyncOpenState()
    {
        // Get the exact current URL
        var uri = _navigationManager.Uri;
        // ToBaseRelativePath yields the path without the base prefix or leading slash, e.g.
        // "Inventory/WiFiView?id=4". Splitting on '?' drops the query to give
        // "Inventory/WiFiView", and the next line prefixes it to "/Inventory/WiFiView". At the app
        // root the result is "", which becomes "/".
        var path = _navigationManager.ToBaseRelativePath(uri).Split('?')[0];
        _currentPath = path.StartsWith("/") ? path : "/" + path;
        
        // Force open ANY section that contains the current route.
        // Notice: No `else { section.IsOpened = false; }` block here. 
        // This means if you manually expand a different folder, it will NEVER be auto-collapsed!
        foreach (var section in _visibleSections)
        {
            // BuildRenderTree evaluates IsActive against the same normalized path, so a section
            // opened here is also the one drawn as highlighted.
            if (section.IsActive(_currentPath))
            {
                section.IsOpened = true;
            }
        }
    }

    /// <summary>
    /// Flips only the entry in _visibleSections that was rendered. No explicit re-render call is
    /// needed because this runs from an EventCallback, which re-renders the component after the
    /// handler returns.
    /// </summary>
    private void Toggle(Section section)
    {
        section.IsOpened = !section.IsOpened;
    }

    public void Dispose()
    {
        _isDisposed = true;
        // Unsubscribing drops the references that the navigation manager and the state provider
        // hold to this component's handlers.
        _navigationManager.LocationChanged -= OnLocationChanged;
        _authStateProvider.AuthenticationStateChanged -= OnAuthStateChanged;
    }

    /// <summary>
    /// Sequence numbers are fixed per code position, not per loop iteration, so every section and
    /// every item reuses the same numbers; Blazor's diff relies on this constancy to match frames
    /// between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "main-sidebar sidebar-dark-primary elevation-4 d-flex flex-column");
        builder.AddMarkupContent(2, "<a href class=\"brand-link d-flex justify-content-center align-items-center\"><img src=\"/icons/logo-allanor-light.png\" style=\"width: 150px;\" alt=\"Logo\"></a>\r\n\r\n    ");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "sidebar flex-grow-1");
        builder.OpenElement(5, "nav");
        builder.AddAttribute(6, "class", "mt-2");
        builder.OpenElement(7, "ul");
        builder.AddAttribute(8, "class", "nav nav-pills nav-sidebar flex-column");
        builder.AddAttribute(9, "role", "menu");

        foreach (var menuSection in _visibleSections)
        {
            // Highlight (active-parent) and expansion are independent: a section can be open
            // without being active, and an active section that was collapsed by hand stays
            // highlighted.
            var isSectionActive = menuSection.IsActive(_currentPath);

            builder.OpenElement(10, "li");
            builder.AddAttribute(11, "class", "nav-item " + (menuSection.IsOpened ? "menu-is-opening menu-open" : ""));

            builder.OpenElement(12, "a");
            // The empty href keeps anchor styling, and the prevent-default flag below stops the
            // browser from following it, so a click only toggles IsOpened.
            builder.AddAttribute(13, "href", "");
            builder.AddAttribute(14, "class", "nav-link parent-section " + (isSectionActive ? "active-parent" : ""));
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(menuSection)));
            builder.AddEventPreventDefaultAttribute(16, "onclick", true);
            builder.OpenElement(17, "i");
            builder.AddAttribute(18, "class", "nav-icon fas " + menuSection.Icon);
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n                            ");
            builder.OpenElement(20, "p");
            builder.AddContent(21, _localize[menuSection.Title].Value);
            builder.AddMarkupContent(22, "\r\n                                ");
            builder.OpenElement(23, "i");
            builder.AddAttribute(24, "class", "right fas fa-angle-right " + (menuSection.IsOpened ? "rotate-90" : ""));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n\r\n                        ");

            builder.OpenElement(26, "ul");
            builder.AddAttribute(27, "class", "nav nav-treeview");
            // Collapsed sections are hidden with an inline display style rather than being left
            // out, so their NavLinks stay in the tree.
            builder.AddAttribute(28, "style", "display: " + (menuSection.IsOpened ? "block" : "none"));

            foreach (var item in menuSection.Items)
            {
                builder.OpenElement(29, "li");
                builder.AddAttribute(30, "class", "nav-item");
                builder.OpenComponent<NavLink>(31);
                builder.AddComponentParameter(32, "class", "nav-link child-link");
                builder.AddComponentParameter(33, "href", item.Href);
                // NavLink adds the active class when the current URL matches Href. Product view
                // sets NavLinkMatch.All so its root Href matches only "/" exactly, instead of
                // acting as a prefix of every path.
                builder.AddComponentParameter(34, "Match", item.Match);
                builder.AddAttribute(35, "ChildContent", (RenderFragment)(linkBuilder =>
                {
                    linkBuilder.OpenElement(36, "i");
                    linkBuilder.AddAttribute(37, "class", "fas " + item.Icon + " nav-icon");
                    linkBuilder.CloseElement();
                    linkBuilder.AddMarkupContent(38, "\r\n                                        ");
                    linkBuilder.OpenElement(39, "p");
                    linkBuilder.AddContent(40, _localize[item.Title].Value);
                    linkBuilder.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(41, "\r\n\r\n");
        // The inline stylesheet is emitted with the component. .active-parent styles the section
        // highlight, .nav-treeview .nav-link.active styles the child that NavLink marks, and
        // .rotate-90 turns the chevron of open sections.
        builder.AddMarkupContent(42, """
<style>
    /* --- Base Layout Styles --- */
    .nav-sidebar .nav-link {
        transition: all 0.2s ease-in-out;
        display: flex;
        align-items: center;
        padding: 0.65rem 1rem;
        border-radius: 0.375rem;
        margin-bottom: 0.25rem;
        color: #c2c7d0;
    }

    /* --- Parent Section Styling --- */
    .parent-section {
        font-weight: 500;
        letter-spacing: 0.5px;
    }

    .active-parent {
        background: var(--secondary) !important;
        color: #ffffff !important;
        font-weight: 600;
        box-shadow: 0 2px 6px rgba(0, 0, 0, 0.15);
    }

    .active-parent .nav-icon,
    .active-parent .right {
        color: #ffffff !important;
    }

    /* --- Child Item Styling --- */
    .nav-treeview {
        padding-left: 0.5rem;
        margin-bottom: 0.5rem;
        border-left: 1px solid rgba(255, 255, 255, 0.1);
        margin-left: 0.25rem;
    }

    .nav-treeview .nav-link {
        padding-left: 1rem;
        font-size: 0.875rem;
        border-radius: 0 0.375rem 0.375rem 0;
    }

    .nav-treeview .nav-link.active {
        background: var(--primary) !important;
        color: #ffffff !important;
        font-weight: 600;
        border-left: 3px solid #ffffff;
    }

    .nav-treeview .nav-link.active .nav-icon {
        color: #ffffff !important;
    }

    .nav-sidebar .nav-link:hover:not(.active-parent):not(.active) {
        background: rgba(255, 255, 255, 0.08) !important;
        color: #ffffff;
    }

    .right {
        margin-left: auto;
        transition: transform 0.2s cubic-bezier(0.4, 0, 0.2, 1);
        transform: rotate(0deg);
    }

    .rotate-90 {
        transform: rotate(90deg);
    }
</style>
""");
    }
}
