/*
 * Shows the Wi-Fi clients associated with access points as a collapsible card that holds a search
 * bar and a sortable grid. Parameter sets, a filter change from the embedded search component and
 * the three listened signals all end in RefreshAssociatedClientsAsync. That method fetches the
 * clients, pairs each with its product, applies the active filter tags and re-renders. Clients
 * come from the interface ids passed in or, when there are none, from the licensed Wi-Fi terminal
 * products of the current group. Grid rows raise detail requests, which are forwarded as a product
 * detail signal.
 */
#nullable disable
using Allanor.WaveManager.Client.Components.FilterComponents.FilterEventArgs;  
using Allanor.WaveManager.Client.Components.WiFiViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Components.FilterComponents;
using System.Collections.Concurrent;

namespace Allanor.WaveManager.Client.Components.WiFiViewComponents;

public class AssociatedClientGridComponent : WMComponentBase , 
                                               IListener<AssociatedClientUpdatedWebAssemblySignal>,
                                               IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
                                               IListener<CurrentGroupChangedWebAssemblySignal>

{
    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    [Parameter]
    public int[] WirelessInterfaceIds { get; set; }

    /// <summary>
    /// Holds every interface id received through WirelessInterfaceIds, with each id as both key and
    /// value. Ids are only ever added, so an id missing from a later parameter value stays here and
    /// its clients are still fetched.
    /// </summary>
    private ConcurrentDictionary<int, int> _wirelessInterfaceIds = new ConcurrentDictionary<int, int>();

    [Parameter]
    public string CssClass { get; set; } = "col-12";

    [Inject]
    private ProductService _productService { get; set; }

    [Inject]
    private AssociatedClientService _associatedClientService { get; set; }

    [Inject]
    private IStringLocalizer<AssociatedClientGridComponent> _localize { get; set; }

    /// <summary>
    /// Null until the first refresh completes, and BuildRenderTree shows a spinner while it is
    /// null.
    /// </summary>
    private List<AssociatedClientVM> _associatedClientVMs = null!;

    /// <summary>
    /// Tags from the latest search change; null means no filtering is applied.
    /// </summary>
    private IEnumerable<FilterTag>? _currentFilterTags = null!;

    /// <summary>
    /// The new ids are merged before refreshing because GetAssociatedClientsAsync iterates the
    /// dictionary, not the parameter.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (WirelessInterfaceIds != null)
            foreach (var i in WirelessInterfaceIds)
                _wirelessInterfaceIds.TryAdd(i, i);

        await RefreshAssociatedClientsAsync();
    }

    private async void OnFilterChanged(FilterChangedEventArgs args)
    {
        // Stored so that later refreshes started by signals keep applying the same filter.
        _currentFilterTags = args.CurrentFilterTags;
        await RefreshAssociatedClientsAsync();
    }

    private async Task RefreshAssociatedClientsAsync()
    {
        var apDTOs = await GetAssociatedClientsAsync();

        var currentAssociationVMs = new List<AssociatedClientVM>();

        // Clients without a MAC address are dropped, and the rest are sorted by MAC string before
        // pairing.
        foreach (var associatedClientDTO in apDTOs.Where(o => o.MacAddress != null).OrderBy(o => o.MacAddress))
        {
            // Runs one product query per client, matched on the status's ProductId. FirstOrDefault
            // gives null when no product matches, and the view model accepts that. CurrentStatus
            // is non-null here because both fetch paths filter on it.
            var productDTO = (await _productService.GetFilteredItemsAsync(product => product.Id == associatedClientDTO.CurrentStatus.ProductId)).FirstOrDefault();
            currentAssociationVMs.Add(new AssociatedClientVM(associatedClientDTO, productDTO));
        }

        // Each tag narrows the list left by the previous one, so tags combine as AND: with a
        // vendor tag and a channel tag, a row must satisfy both.
        if (_currentFilterTags != null)
            foreach (var tg in _currentFilterTags)
                currentAssociationVMs = currentAssociationVMs.Where(p => tg.WhereRequest<AssociatedClientVM>(p)).ToList();

        _associatedClientVMs = currentAssociationVMs;

        // Signal handlers run outside Blazor's event dispatch, so the re-render has to be
        // requested explicitly.
        StateHasChanged();
    }


    private async Task<List<AssociatedClientDTO>> GetAssociatedClientsAsync()
    {
        // The branch tests the parameter, not the dictionary: a non-null but empty array yields an
        // empty list rather than the group-wide fallback.
        if (WirelessInterfaceIds != null)
        {
            var associatedClients = new List<AssociatedClientDTO>();

            foreach (var wirelessInterfaceId in _wirelessInterfaceIds.Values)
            {
                associatedClients.AddRange(await _associatedClientService.GetFilteredItemsAsync(ac => ac.CurrentStatus != null && ac.CurrentStatus.WirelessInterfaceId == wirelessInterfaceId));
            }

            return associatedClients;
        }
        else
        {
            // Without explicit interfaces, the clients of every product in the current group that
            // is licensed for the Wi-Fi terminal feature are listed.
            var productDTOs = await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.Wifi_Terminal);
            var productIds = productDTOs.Select(p => p.Id);
            
            return (await _associatedClientService.GetFilteredItemsAsync(ac => ac.CurrentStatus != null && productIds.Contains(ac.CurrentStatus.ProductId))).ToList();
        }
    }

    private void OnAssociatedClientDetailRequested(AssociatedClientVM associatedClientVM)
    {
        try
        {
            // A client whose access point product was not found publishes nothing.
            if (associatedClientVM.Product != null)
            {
                _signalManager.PublishWebAssemblySignal(new ProductDetailRequestedWebAssemblySignal(associatedClientVM.Product));
            }
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception.Message);
        }
    }

    /// <summary>
    /// All three signal handlers trigger a full refresh without reading the signal payload.
    /// </summary>
    public async void Handle(AssociatedClientUpdatedWebAssemblySignal obj)
    {
        await RefreshAssociatedClientsAsync();
    }

    public async void Handle(CurrentGroupChangedWebAssemblySignal obj)
    {
        await RefreshAssociatedClientsAsync();
    }

    public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
    {
        await RefreshAssociatedClientsAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);

        builder.OpenElement(2, "div");
        // The card gets the collapsed class only when it is not maximized and is in reduced mode.
        // The same condition, inverted, decides whether the search bar below is rendered.
        builder.AddAttribute(3, "class", "card p-0 m-0 " + (_isExtanded || !_isReduced ? "" : "collapsed-card"));

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-header d-flex flex-row align-items-center");

        builder.OpenElement(6, "h3");
        builder.AddAttribute(7, "class", "smallcaps");
        builder.AddContent(8, (string)_localize["List of clients"]);
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "card-tools ms-auto d-flex flex-row align-items-center");

        // The collapse button is hidden while the card is maximized.
        if (!_isExtanded)
        {
            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "btn btn-tool");
            builder.AddAttribute(15, "data-card-widget", "collapse");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReduceModeChanged));
            builder.AddMarkupContent(17, "<i class=\"fas fa-minus\"></i>");
            builder.CloseElement();
        }

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "class", "btn btn-tool");
        builder.AddAttribute(21, "data-card-widget", "maximize");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExtandModeChanged));
        builder.AddMarkupContent(23, "<i class=\"fas fa-expand\"></i>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        if (_isExtanded || !_isReduced)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "card-header d-flex flex-row align-items-center");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "d-none d-md-block");
            builder.OpenComponent<AssociatedClientSearchComponent>(28);
            builder.AddComponentParameter(29, "OnFilterChanged", EventCallback.Factory.Create<FilterChangedEventArgs>(this, OnFilterChanged));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "card-body m-0 p-0 overflow-auto");
        // A maximized card fills the available height; otherwise the body scrolls within 85% of
        // the viewport height.
        builder.AddAttribute(32, "style", _isExtanded ? "height: 100%;" : "max-height: 85vh;");

        if (_associatedClientVMs == null)
        {
            builder.OpenComponent<SpinnerComponent>(33);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<SortingGrid<AssociatedClientVM>>(34);
            builder.AddComponentParameter(35, "Items", _associatedClientVMs);
            builder.AddComponentParameter(36, "IsSelectionEnabled", false);
            builder.AddComponentParameter(37, "CssTableClass", "table-sm-sm table-sm-nowrap");
            builder.AddComponentParameter(38, "IsPagingEnabled", false);
            // Each row renders through AssociatedClientLineComponent, whose detail callback is
            // wired to OnAssociatedClientDetailRequested.
            builder.AddComponentParameter(40, "SortingGridRowRender", (RenderFragment<AssociatedClientVM>)(context => lineBuilder =>
            {
                lineBuilder.OpenComponent<AssociatedClientLineComponent>(41);
                lineBuilder.AddComponentParameter(42, "AssociatedClientVM", context);
                lineBuilder.AddComponentParameter(43, "AssociatedClientDetailRequested", EventCallback.Factory.Create<AssociatedClientVM>(this, OnAssociatedClientDetailRequested));
                lineBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
