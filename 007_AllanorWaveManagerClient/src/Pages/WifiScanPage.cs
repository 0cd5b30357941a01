/*
 * Page under the IsEditor authorization policy that lists the wifi networks recorded for one
 * product, at /wifiscan/{ProductId}. On initialization it first publishes a signal asking any open
 * product detail to close. It then loads the scan list from the product service and shows the
 * network count in a toast. Until the list arrives, only a spinner is rendered. After that it
 * shows a header with a product summary, a card with 2.4G and 5G tabs whose panes get the list
 * through a cascading value, and a table of every network.
 */
using Allanor.WaveManager.Client.Components.WiFiScanComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.WifiScanComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Pages;

[Authorize(Policy = "IsEditor")]
[Route("/wifiscan/{ProductId}")]
public class WifiScanPage : WMComponentBase
{
    /// <summary>
    /// Tab state is kept only as pane CSS classes: the 2.4G pane starts visible, and the click
    /// handlers keep "show active" on one pane at a time.
    /// </summary>
    private string _24GTabCssClass = "show active";
    private string _5GTabCssClass = "";
    /// <summary>
    /// Stays null until OnInitializedAsync has loaded the data; BuildRenderTree shows the spinner
    /// while it is null.
    /// </summary>
    private List<WifiScanDTO> _wifiScanDTOs;
    private bool _hasDataToDisplay;

    [Inject]
    private IStringLocalizer<WifiScanPage> _localize { get; set; }

    [Parameter]
    public string ProductId { get; set; }

    [Inject]
    public ProductService _productService { get; set; }

    [Inject]
    public IToastService _toastService { get; set; }

    #region Cycle de vie
    /// <summary>
    /// The close request is published synchronously, before the asynchronous data load starts.
    /// </summary>
    protected override void OnInitialized()
    {
        _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());

        base.OnInitialized();
    }

    protected override async Task OnInitializedAsync()
    {
        // The product id from the route is sent as is; the returned array is copied into a list so
        // it can be cascaded as List<WifiScanDTO>.
        WifiScanDTO[] dtos = await _productService.GetWifiScanDataAPI(ProductId);
        _wifiScanDTOs = new List<WifiScanDTO>(dtos);

        if (_wifiScanDTOs == null)
            _hasDataToDisplay = false;
        else
            _hasDataToDisplay = true;

        // Count() here is the LINQ extension; for an empty result the toast reads "Networks found
        // : 0".
        _toastService.ShowInfo($"Networks found : {_wifiScanDTOs?.Count() ?? 0}");

        StateHasChanged();
    }
    #endregion

    #region Event 
    #region 2.4G
    /// <summary>
    /// Only the pane classes change. The tab links themselves get constant classes and
    /// aria-selected values from RenderTabs.
    /// </summary>
    public void On24GTabClicked()
    {
        _24GTabCssClass = "show active";
        _5GTabCssClass = "";

        // The re-render rebuilds the pane class strings in RenderTabContents from these fields.
        StateHasChanged();
    }

    public void On5GTabClicked()
    {
        _24GTabCssClass = "";
        _5GTabCssClass = "show active";

        StateHasChanged();
    }
    #endregion
    #endregion

    #region Rendu
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_wifiScanDTOs == null)
        {
            builder.OpenComponent<SpinnerComponent>(0);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "d-flex flex-column fullscreen");
        builder.AddAttribute(3, "style", "width:100%");

        builder.OpenElement(4, "p");
        builder.AddAttribute(5, "class", "my-2 d-flex flex-row align-items-center");
        builder.OpenElement(6, "h1");
        builder.AddAttribute(7, "class", "m-3");
        builder.AddAttribute(8, "style", "font-variant:small-caps");
        builder.AddContent(9, _localize["Wifi Scan"].Value);
        builder.CloseElement();
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "ml-auto mr-2 d-none d-md-block");
        // The product summary is rendered twice: this copy shows from the md breakpoint up (d-none
        // d-md-block), and the copy below shows only under it (d-md-none).
        RenderProductSummary(builder);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "container-fluid overflow-auto");
        builder.AddAttribute(14, "style", "flex:1 1 auto;");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-12 d-flex flex-column");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "mb-2 d-md-none");
        RenderProductSummary(builder);
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "card mb-0");
        builder.AddAttribute(23, "style", "height: 98%");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "card-header ui-sortable-handle");
        builder.AddAttribute(26, "style", "cursor: move;");
        builder.OpenElement(27, "h3");
        builder.AddAttribute(28, "class", "card-title");
        builder.AddMarkupContent(29, "<i class=\"fas fa-chart-line mr-2\"></i>");
        // The count is formatted into the localized "{0} networks" text, so translations must keep
        // the {0} placeholder.
        builder.AddContent(30, _wifiScanDTOs != null
            ? string.Format(_localize["{0} networks"].Value, _wifiScanDTOs.Count)
            : _localize["No networks"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "card-body");
        // _hasDataToDisplay is set once in OnInitializedAsync and decides between the tabs and
        // table and a plain message.
        if (_hasDataToDisplay)
        {
            RenderTabs(builder);
            RenderTabContents(builder);
            RenderTable(builder);
        }
        else
        {
            builder.OpenElement(33, "h4");
            builder.AddContent(34, _localize["No wifi scan data to display"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // These five closes match, in reverse order, the card, the column, the row, the container
        // and the outer div.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderProductSummary(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ProductSumarryCardComponent>(0);
        builder.AddComponentParameter(1, "ProductId", ProductId);
        builder.CloseComponent();
    }

    private void RenderTabs(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "nav nav-tabs");
        builder.AddAttribute(2, "id", "le-tab");
        builder.AddAttribute(3, "role", "tablist");
        RenderTabLink(builder, "nav-link active", "24GTab", On24GTabClicked, "true", "2.4G");
        RenderTabLink(builder, "nav-link", "5GTab", On5GTabClicked, "false", "5G");
        builder.CloseElement();
    }

    private void RenderTabLink(RenderTreeBuilder builder, string cssClass, string id, Action onClick, string selected, string label)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item");
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "class", cssClass);
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddAttribute(6, "data-toggle", "tab");
        builder.AddAttribute(7, "href", "#");
        builder.AddAttribute(8, "role", "tab");
        builder.AddAttribute(9, "aria-selected", selected);
        builder.AddContent(10, label);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTabContents(RenderTreeBuilder builder)
    {
        // Any descendant with a [CascadingParameter] of type List<WifiScanDTO>, such as
        // WifiScan24G.Resultat, receives this list. Both panes are always rendered; the fade, show
        // and active classes only control which one is visible.
        builder.OpenComponent<CascadingValue<List<WifiScanDTO>>>(0);
        builder.AddComponentParameter(1, "Value", _wifiScanDTOs);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "div");
            content.AddAttribute(4, "class", "tab-content");
            content.AddAttribute(5, "id", "le-contenu");

            content.OpenElement(6, "div");
            // Only the class string changes between tabs, so the pane and its chart component stay
            // in the tree when switching.
            content.AddAttribute(7, "class", "tab-pane fade " + _24GTabCssClass + " ");
            content.AddAttribute(8, "id", "tab24G");
            content.AddAttribute(9, "role", "tabpanel");
            content.AddAttribute(10, "aria-labelledby", "24GTab");
            content.OpenComponent<WifiScan24G>(11);
            content.CloseComponent();
            content.CloseElement();

            content.OpenElement(12, "div");
            content.AddAttribute(13, "class", "tab-pane fade " + _5GTabCssClass);
            content.AddAttribute(14, "id", "tab5G");
            content.AddAttribute(15, "role", "tabpanel");
            content.AddAttribute(16, "aria-labelledby", "5GTab");
            content.OpenComponent<WiFiScan5G>(17);
            content.CloseComponent();
            content.CloseElement();

            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Columns marked hiddenOnSmall use the Bootstrap classes d-none d-md-table-cell, so below the
    /// md breakpoint only SSID, RSSI and channel are shown.
    /// </summary>
    private void RenderTable(RenderTreeBuilder builder)
    {
        const string alwaysVisible = "d-table-cell";
        const string hiddenOnSmall = "d-none d-md-table-cell";

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-3");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "table table-striped");

        builder.OpenElement(4, "thead");
        builder.OpenElement(5, "tr");
        AddCell(builder, "th", alwaysVisible, _localize["Ssid"].Value);
        AddCell(builder, "th", hiddenOnSmall, _localize["BSsid"].Value);
        AddCell(builder, "th", hiddenOnSmall, _localize["Role"].Value);
        AddCell(builder, "th", alwaysVisible, _localize["Rssi"].Value);
        AddCell(builder, "th", alwaysVisible, _localize["Channel"].Value);
        AddCell(builder, "th", hiddenOnSmall, _localize["Security"].Value);
        AddCell(builder, "th", hiddenOnSmall, _localize["Found by"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(6, "tbody");
        // Rows appear in the order the service returned them.
        foreach (WifiScanDTO scan in _wifiScanDTOs)
        {
            builder.OpenElement(7, "tr");
            AddCell(builder, "td", alwaysVisible, scan.Ssid);
            AddCell(builder, "td", hiddenOnSmall, scan.BSsid);
            AddCell(builder, "td", hiddenOnSmall, scan.Mode);
            // Signal and Channel are passed as objects, and AddContent renders them as text.
            AddCell(builder, "td", alwaysVisible, scan.Signal);
            AddCell(builder, "td", alwaysVisible, scan.Channel);
            AddCell(builder, "td", hiddenOnSmall, scan.Security);
            // The "Found by" column shows PhysicalLabel.
            AddCell(builder, "td", hiddenOnSmall, scan.PhysicalLabel);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes one th or td cell with the given class. The sequence numbers 0 to 2 are reused on
    /// every call because each call builds the same shape.
    /// </summary>
    private static void AddCell(RenderTreeBuilder builder, string element, string cssClass, object content)
    {
        builder.OpenElement(0, element);
        builder.AddAttribute(1, "class", cssClass);
        builder.AddContent(2, content);
        builder.CloseElement();
    }
    #endregion
}
