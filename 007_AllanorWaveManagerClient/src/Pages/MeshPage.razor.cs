/*
 * Displays the mesh links of one wireless interface in a sortable grid, next to a summary card for
 * the product; both ids come from the route. On initialization it publishes a signal asking any
 * open product detail to close, then loads the links from the wireless interface service. The
 * refresh button in the card header reruns the same load. Until the first load returns,
 * _currentMeshLinks is null and a spinner stands in for the grid. Each render wraps every link DTO
 * in a new MeshLinkVM, and MeshLinkLineComponent draws each row.
 */
using Allanor.WaveManager.Client.Components.MeshLinkComponents;
using Allanor.WaveManager.Client.Components.MeshLinkComponents.ViewModels;
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// ProductId is only passed on to the summary cards. WirelessInterfaceId selects which links to
    /// load, and its int constraint means paths with a non-numeric segment there do not match this
    /// route.
    /// </summary>
    [Route("/Mesh/{ProductId}/{WirelessInterfaceId:int}")]
    [Authorize]
    public class MeshPage : WMComponentBase
    {
        [Parameter] public int WirelessInterfaceId { get; set; }
        [Parameter] public string ProductId { get; set; }
        [Inject] private IStringLocalizer<MeshPage> _localize { get; set; }
        [Inject] private WirelessInterfaceService _wirelessInterfaceService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Null means not loaded yet. A later refresh keeps the old array on screen until the new
        /// one replaces it, so the spinner only appears before the first load.
        /// </summary>
        private MeshLinkStatusDTO[] _currentMeshLinks;

        protected override void OnInitialized()
        {
            // Published in the synchronous OnInitialized, which Blazor runs before
            // OnInitializedAsync, so the close request goes out before the links are fetched.
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            base.OnInitialized();
        }
        protected override async Task OnInitializedAsync()
        {
            await RefreshDataAsync();
        }

        public async Task RefreshDataAsync()
        {
            _currentMeshLinks = await _wirelessInterfaceService.GetMeshWirelessInterfacesAPI(this.WirelessInterfaceId);
            // Requests a render as soon as the data arrives. When the button triggers the reload,
            // Blazor also re-renders after the awaited callback finishes, so that path renders
            // twice.
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column fullscreen p-3 m-0");
            builder.AddAttribute(2, "style", "width:100%");

            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "my-2 d-flex flex-row align-items-center");
            builder.OpenElement(5, "h1");
            builder.AddAttribute(6, "style", "font-variant:small-caps");
            builder.AddContent(7, _localize["Mesh Survey"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n        ");
            // This card is shown only from the md breakpoint up; the copy inside the body below
            // covers smaller screens, so only one of the two is visible at a time.
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "ms-auto me-2 d-none d-md-block");
            builder.OpenComponent<ProductSumarryCardComponent>(11);
            builder.AddComponentParameter(12, "ProductId", ProductId);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(13, "\r\n\r\n    ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "container-fluid overflow-auto");
            builder.AddAttribute(16, "style", "flex:1 1 auto;");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "row");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "col-12 d-flex flex-column");

            // This is the small-screen copy of the summary card; it is hidden from the md
            // breakpoint up, where the header copy takes over.
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "mb-2 d-md-none");
            builder.OpenComponent<ProductSumarryCardComponent>(23);
            builder.AddComponentParameter(24, "ProductId", ProductId);
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(25, "\r\n\r\n                ");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "card flex-grow-1");
            builder.AddAttribute(28, "style", "min-height: 75vh;");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "card-header ");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "d-flex flex-column");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "d-flex flex-row align-items-center");
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "type", "button");
            builder.AddAttribute(37, "class", "btn border-0 me-md-2");
            // The method group binds to the Task-returning overload, so a click awaits the whole
            // reload.
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshDataAsync));
            builder.AddMarkupContent(39, "<i class=\"fas fa-sync-alt\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(40, "\r\n                    ");

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "card-body table-responsive p-0");
            if (_currentMeshLinks != null)
            {
                builder.OpenComponent<SortingGrid<MeshLinkVM>>(43);
                // Select is lazy and is rebuilt on every render, so the grid receives new
                // MeshLinkVM objects each time rather than earlier ones.
                builder.AddComponentParameter(44, "Items", _currentMeshLinks.Select(link => new MeshLinkVM(link)));
                builder.AddComponentParameter(46, "CssTableClass", "table-sm-sm table-sm-nowrap");
                builder.AddComponentParameter(47, "IsPagingEnabled", false);
                builder.AddComponentParameter(48, "IsSelectionEnabled", false);
                // The grid invokes this template once per row, passing that row's MeshLinkVM as
                // the context.
                builder.AddComponentParameter(49, "SortingGridRowRender", (RenderFragment<MeshLinkVM>)(context => rowBuilder =>
                {
                    rowBuilder.OpenComponent<MeshLinkLineComponent>(50);
                    rowBuilder.AddComponentParameter(51, "MeshLinkVM", context);
                    rowBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Shown only while the first load is pending; after that, the refresh button
                // leaves the existing grid in place.
                builder.OpenComponent<SpinnerComponent>(52);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
