/*
 * Lists pending products for editors and lets them delete either a selection or all of them.
 * OnInitializedAsync and Handle both go through RefreshPendingProductsAsync, which rebuilds
 * _pendingProductVMs from the service. BuildRenderTree then shows a spinner or a SortingGrid bound
 * to that list. Selection lives on each view model's IsSelected flag: the grid's select-all
 * callback writes it from the captured grid reference, and the remove action reads it. Both delete
 * actions confirm through a modal and call the service only on an OKResult. Neither reloads the
 * list itself; Handle does that when a PendingProductUpdatedWebAssemblySignal arrives.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;

using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.PendingProductComponents;
using Allanor.WaveManager.Client.Components.PendingProductComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;

using Microsoft.JSInterop;

using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

using Allanor.WaveManager.Shared.SignalR;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// PAGE_URL is a constant, so it can serve as the route template argument. Access requires the
    /// IsEditor authorization policy, and implementing IListener makes Handle the receiver of
    /// pending-product update signals.
    /// </summary>
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]
    public class PendingProductPage : WMComponentBase,
        IListener<PendingProductUpdatedWebAssemblySignal>
    {

        public const string PAGE_URL = "/Inventory/PendingProducts";

        [Inject]
        private IStringLocalizer<PendingProductPage> _localize { get; set; }

        [Inject]
        private IModalService _modalService { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private PendingProductService _pendingProductService { get; set; }

        /// <summary>
        /// Stays null until the first load finishes; BuildCardBody shows a spinner while it is
        /// null, so the select-all handler assumes the page has already loaded.
        /// </summary>
        private List<PendingProductVM> _pendingProductVMs = null;

        /// <summary>
        /// Set by the reference capture in BuildCardBody once the grid has rendered, and stays null
        /// while the spinner is shown.
        /// </summary>
        private SortingGrid<PendingProductVM> _sortingGrid = null;

        protected override async Task OnInitializedAsync()
        {
            await this.RefreshPendingProductsAsync();
        }

        /// <summary>
        /// Replaces the whole list with new view model objects, so selection set on the earlier
        /// objects is lost on every refresh. An empty result gives an empty list rather than null,
        /// so the grid is rendered instead of the spinner. The caller must get a re-render:
        /// OnInitializedAsync gets one from the framework lifecycle, and Handle calls
        /// StateHasChanged.
        /// </summary>
        private async Task RefreshPendingProductsAsync()
        {
            PendingProductDTO[] localPendingProducts = await this._pendingProductService.GetAllItemsAsync();
            _pendingProductVMs = localPendingProducts.
                Select((
                    PendingProductDTO dto) =>
                    {
                        return new PendingProductVM(dto);
                    }).
                ToList();
        }

        /// <summary>
        /// The bool the grid passes to OnSelectAllRequested is not used here; instead the grid's
        /// IsAllSelected value is copied onto every view model. StateHasChanged then re-renders the
        /// rows with the new flags.
        /// </summary>
        private void OnSelectAllClicked()
        {
            _pendingProductVMs.ForEach((PendingProductVM pp) =>
            {
                pp.IsSelected = _sortingGrid.IsAllSelected;
            });

            this.StateHasChanged();
        }

        private async Task OnRemoveSelectedPendingProductsClicked()
        {
            // The null fallback makes a click before the first load behave like an empty
            // selection, which leads to the warning below.
            List< PendingProductVM> selectedPendingProductVMs = 
                (_pendingProductVMs ?? new List<PendingProductVM>()).Where((PendingProductVM s) => s.IsSelected ).ToList();

            // With nothing selected, only a warning toast appears and no confirmation modal is
            // opened.
            if (!selectedPendingProductVMs.Any())
            {
                this._toastService.ShowWarning(this._localize["Please select at least one pending product"]);
                return;
            }
            var parameters = new ModalParameters();
            parameters.Add(nameof(ConfirmationComponent.Text),
                this._localize["Do you really want to delete these pending products?"].Value);
            var result = await this._modalService.Show<ConfirmationComponent>(
                this._localize["Delete selected pending products"], parameters).Result;

            // Deletion needs a non-null result, a modal that was not cancelled, and Data whose
            // string form is OKResult. Any other Data value closes the dialog without deleting
            // anything.
            if (result != null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    // Serial numbers reach the service as strings: selected rows with serials 12
                    // and 34 send ["12", "34"]. The local list is left unchanged here.
                    await this._pendingProductService.DeleteMultipleItemsAPI(
                        selectedPendingProductVMs.Select((PendingProductVM pp) => pp.SerialNumber.ToString()).ToArray());
                }
            }
        }

        /// <summary>
        /// Unlike the selected-items action, this one checks neither the list nor the selection, so
        /// it asks for confirmation even when nothing is listed.
        /// </summary>
        private async Task OnRemoveAllPendingProductsClicked()
        {
            var parameters = new ModalParameters();
            parameters.Add(nameof(ConfirmationComponent.Text),
                this._localize["Do you really want to delete all pending products?"].Value);
            var result = await this._modalService.Show<ConfirmationComponent>(
                this._localize["Delete all pending products"], parameters).Result;

            if (result != null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    await this._pendingProductService.DeleteAllItemsAPI();
                }
            }
        }
        
        /// <summary>
        /// Reloads the list and then calls StateHasChanged explicitly. Handle is invoked as a
        /// listener method, not through a Blazor event callback, so no render would follow on its
        /// own.
        /// </summary>
        public async void Handle(PendingProductUpdatedWebAssemblySignal obj)
        {
            await this.RefreshPendingProductsAsync();
            this.StateHasChanged();
        }

        /// <summary>
        /// Each helper uses its own fixed sequence range (8–27, 29–37, 39–51) so Blazor can match
        /// frames across renders, whichever branch BuildCardBody takes. The three CloseElement
        /// calls close the card, the container and the section, in that order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "p-3 m-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-header d-flex flex-row align-items-center");
            this.BuildActionsMenu(builder);
            this.BuildCardTools(builder);
            builder.CloseElement();

            this.BuildCardBody(builder);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The style block is emitted after the section has closed, as its sibling.
            builder.AddMarkupContent(53, "<style>\n    cfgelement-lastcol {\n        width: 20px;\n    }\n</style>");
        }

        /// <summary>
        /// The dropdown opens through the data-bs-toggle attribute, not through component state.
        /// Its only item triggers deletion of the selected rows.
        /// </summary>
        private void BuildActionsMenu(RenderTreeBuilder builder)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "btn-group d-inline-block");

            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "btn border-0 dropdown-toggle");
            builder.AddAttribute(13, "data-bs-toggle", "dropdown");
            builder.AddAttribute(14, "aria-expanded", "false");
            builder.AddAttribute(15, "title", this._localize["Pending product actions"].Value);
            builder.AddMarkupContent(16, "<i class=\"fa fa-tasks\"></i>");
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "dropdown-menu");
            builder.AddAttribute(20, "x-placement", "bottom-start");
            builder.AddAttribute(21, "style", "height: auto; max-height: 60vh; overflow-x: hidden");

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, this.OnRemoveSelectedPendingProductsClicked));
            builder.AddAttribute(25, "class", "dropdown-item px-3 d-flex flex-row align-items-center");
            builder.AddMarkupContent(26,
                "<div class=\"icon-container-w25 d-flex justify-content-center me-1\"><i class=\"fa fa-trash\"></i></div> ");
            builder.AddContent(27, this._localize["Remove"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// ms-auto pushes this tool area to the right of the actions menu inside the flex card
        /// header.
        /// </summary>
        private void BuildCardTools(RenderTreeBuilder builder)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "card-tools ms-auto d-flex flex-row align-items-center");

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "type", "button");
            builder.AddAttribute(33, "class", "btn btn-outline-secondary");
            builder.AddAttribute(34, "title", this._localize["Remove all pending products"].Value);
            builder.AddAttribute(35, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, this.OnRemoveAllPendingProductsClicked));
            builder.AddMarkupContent(36, "<i class=\"fas fa-trash me-1\"></i> ");
            builder.AddContent(37, this._localize["Remove all"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildCardBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "card-body p-0 overflow-auto");

            // A null list means the first load has not finished.
            if (_pendingProductVMs == null)
            {
                builder.OpenComponent<SpinnerComponent>(41);
                builder.CloseComponent();
            }
            else
            {
                // Template the grid calls for each row; it wraps that row's view model in a
                // PendingProductLineComponent.
                RenderFragment<PendingProductVM> lineTemplate = (PendingProductVM pendingProductVM) => (RenderTreeBuilder lineBuilder) =>
                {
                    lineBuilder.OpenComponent<PendingProductLineComponent>(49);
                    lineBuilder.AddComponentParameter(50, nameof(PendingProductLineComponent.PendingProductVM), pendingProductVM);
                    lineBuilder.CloseComponent();
                };

                builder.OpenComponent<SortingGrid<PendingProductVM>>(42);
                builder.AddComponentParameter(43, "Items", _pendingProductVMs);
                builder.AddComponentParameter(44, "CssTableClass", "table-sm-sm table-sm-nowrap");
                builder.AddComponentParameter(45, "IsSelectionEnabled", true);
                builder.AddComponentParameter(0, "IsSelectAllEnabled", true);
                builder.AddComponentParameter(47, "OnSelectAllRequested",
                    EventCallback.Factory.Create<bool>(this, this.OnSelectAllClicked));
                builder.AddComponentParameter(48, "SortingGridRowRender", lineTemplate);
                // Captures the grid instance so OnSelectAllClicked can read IsAllSelected from it.
                builder.AddComponentReferenceCapture(51, (object grid) =>
                {
                    _sortingGrid = (SortingGrid<PendingProductVM>)grid;
                });
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
    }
}
