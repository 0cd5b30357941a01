/*
 * Shows a product element's cellular data in a collapsible panel. Whenever parameters are set, and
 * on every product status signal, it fetches the cellular element for `ElementVM.Id`. A non-null
 * result replaces the `CellularElementVM` and triggers a re-render. The collapse component
 * receives the title and body as render fragments. The body is a one-row table whose header titles
 * and cell values are matched by array position.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Threading.Tasks;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Shared.DTO.NetworkItems;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public class ProductCellularElementDetailsComponent : WMComponentBase, IListener<ProductStatusUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// The order here must match the `values` array in `BuildContent`, because headers and
        /// cells are paired by index.
        /// </summary>
        private static readonly string[] _columnTitles =
        {
            "IMEI", "Model", "MacAddress", "Registration state", "Used SIM", "Operator", "Sim switch mode"
        };

        /// <summary>
        /// Stays null until the first fetch that returns data, and while it is null the panel body
        /// renders no table.
        /// </summary>
        private CellularElementVM _cellularElementVM = null;

        [Parameter]
        public ElementVM ElementVM { get; set; }

        [Inject]
        private IStringLocalizer<ProductCellularElementDetailsComponent> _localize { get; set; }

        [Inject]
        private CellularElementService _cellularElementService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            await RefreshCellularElementAsync();
        }

        private async Task RefreshCellularElementAsync()
        {
            CellularElementDTO cellularElementDTO = await _cellularElementService.GetProductItemAPI(ElementVM.Id);
            // A null DTO leaves the previous view model in place, so the table keeps the last data
            // fetched rather than being cleared.
            if (cellularElementDTO != null)
            {
                _cellularElementVM = new CellularElementVM(cellularElementDTO);
            }
            StateHasChanged();
        }

        /// <summary>
        /// Every status-update signal triggers a new fetch. Nothing here checks which product the
        /// signal concerns.
        /// </summary>
        public async void Handle(ProductStatusUpdatedWebAssemblySignal obj)
        {
            await RefreshCellularElementAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "m-2");
            builder.OpenComponent<CollapseIconComponent>(2);
            builder.AddComponentParameter(3, "BeginOpen", true);
            // Title and body are passed as `RenderFragment` delegates, so `CollapseIconComponent`
            // decides when to invoke them. `BeginOpen` set to true makes the panel start expanded.
            builder.AddAttribute(4, "Title", (RenderFragment)BuildTitle);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildTitle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "m-0 prd-detail-title");
            builder.AddContent(2, _localize["Advanced Cellular Data"].Value);
            builder.CloseElement();
        }

        private void BuildContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2 d-flex");
            if (_cellularElementVM != null)
            {
                // Holds seven entries, one per title in `_columnTitles`. Adding a column means
                // adding an entry in both places at the same position.
                object[] values =
                {
                    _cellularElementVM.IMEI,
                    _cellularElementVM.Model,
                    _cellularElementVM.MacAddress,
                    _cellularElementVM.RegisterStateDescription,
                    _cellularElementVM.CurrentSimDescription,
                    _cellularElementVM.Operator,
                    _cellularElementVM.SimSwitchModeDescription
                };

                builder.OpenElement(2, "table");
                builder.AddAttribute(3, "class", "m-2 table-sm table-hover flex-grow-1 table-responsive");
                builder.AddAttribute(4, "style", "font-size:0.8em;");

                builder.OpenElement(5, "thead");
                builder.OpenElement(6, "tr");
                // Reusing sequence numbers 7 to 9 on every pass of the loop is normal in Blazor:
                // sibling elements from the same source location share a number and are diffed by
                // their order.
                foreach (string columnTitle in _columnTitles)
                {
                    builder.OpenElement(7, "th");
                    builder.AddAttribute(8, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(9, _localize[columnTitle].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(10, "tbody");
                builder.AddAttribute(11, "style", "background-color:#f8f9fa;");
                builder.OpenElement(12, "tr");
                // Each value is written as text content of its cell in the single data row.
                foreach (object value in values)
                {
                    builder.OpenElement(13, "td");
                    builder.AddAttribute(14, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(15, value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
