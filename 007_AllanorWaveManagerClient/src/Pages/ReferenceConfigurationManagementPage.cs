/*
 * Editor-only Blazor page that loads every reference configuration from
 * `ReferenceConfigurationService`, sorts them newest first and shows them in a selectable
 * `SortingGrid`, one `ReferenceConfigurationLineComponent` per row. The card header holds a
 * dropdown with "Remove" for the selected rows, plus buttons for import and "Remove all". Each of
 * these opens a Blazored modal, and a delete runs only when the confirmation modal returns
 * "OKResult". The list is loaded on initialization and reloaded whenever a
 * `ReferenceConfigurationUpdatedWebAssemblySignal` reaches `Handle`; the delete handlers do not
 * reload it themselves. The markup is built by hand with `RenderTreeBuilder`, and each helper uses
 * its own range of sequence numbers.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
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
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Shared.SignalR;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// Routing needs the "IsEditor" authorization policy; the route template comes from the public
    /// `PAGE_URL` constant.
    /// </summary>
    [Authorize(Policy = "IsEditor")]
    [Route(PAGE_URL)]
    public class ReferenceConfigurationManagementPage : WMComponentBase, 
        IListener<ReferenceConfigurationUpdatedWebAssemblySignal>
    {
        public const string PAGE_URL = "/Resources/ReferenceConfigurations";
        [Inject] private ReferenceConfigurationService _referenceConfigurationService { get; set; }
        [Inject] private IStringLocalizer<ReferenceConfigurationManagementPage> _localize { get; set; }

        [Inject] private IToastService _toastService { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        /// <summary>
        /// Stays null until the first load finishes, and `BuildGrid` shows a spinner while it is
        /// null. Each refresh replaces the whole list with new view models, so row selection does
        /// not survive a reload.
        /// </summary>
        private List<ReferenceConfigurationVM> _referenceConfigurationVMs;
        /// <summary>
        /// Set by the component reference capture in `BuildGrid`, so it is null until the grid has
        /// rendered once; `onSelectAllClicked` reads its `IsAllSelected` flag.
        /// </summary>
        private SortingGrid<ReferenceConfigurationVM> _sortingGrid;
        [Inject] private IJSRuntime JSRuntime { get; set; }
        private string _researchFieldString;
        private string _researchFieldInput;
        private EReferenceConfigurationResearchField _researchFieldType;

        protected override void OnInitialized ( )
        {
            // Announces on startup that any open product detail should close, before the base
            // initialization runs.
            _signalManager.PublishWebAssemblySignal<CloseProductDetailRequestedWebAssemblySignal>(new CloseProductDetailRequestedWebAssemblySignal());
            base.OnInitialized ( );
        }

        protected override async Task OnInitializedAsync()
        {
            // The search field defaults to product id, and its display text comes from the enum
            // value's description.
            _researchFieldType = EReferenceConfigurationResearchField.ProductId;
            _researchFieldString = EReferenceConfigurationResearchField.ProductId.GetDescription();
            // The first load runs here, so the spinner shows until the service call returns.
            await RefreshReferenceConfigurations();
        }

        private async Task RefreshReferenceConfigurations()
        {
            var referenceConfigurationDTOs = await _referenceConfigurationService.GetAllItemsAsync();
            // Newest configurations come first: entries created at 10:00 and 09:00 UTC are listed
            // 10:00, then 09:00. Each DTO is wrapped in a view model that carries the row's
            // selection flag.
            _referenceConfigurationVMs = referenceConfigurationDTOs
                .OrderByDescending(d => d.CreationDateTime_Utc)
                .Select(d => new ReferenceConfigurationVM(d)).ToList();
            // An explicit re-render is needed because this method also runs from the signal
            // handler, which is outside Blazor's event pipeline.
            StateHasChanged();
        }

        private void onSelectAllClicked()
        {
            // The grid raises `OnSelectAllRequested` after toggling its header checkbox, and its
            // current state is copied onto every row. Checking it sets all rows to selected, and
            // unchecking clears them all.
            _referenceConfigurationVMs.ForEach(upd => upd.IsSelected = _sortingGrid.IsAllSelected);
            StateHasChanged();
        }

        private async void OnImportReferenceConfigurationClicked()
        {
            var modalParameters = new Blazored.Modal.ModalParameters();
            // The modal's result is awaited and then discarded, and the page does not reload the
            // list here.
            _ = await _modalService.Show<ReferenceConfigurationImportComponent>( _localize["Import reference configuration"], modalParameters).Result;
        }

        private async Task OnRemoveSelectedReferenceConfigurationsClicked()
        {
            // The selection is snapshotted before the modal opens, so the ids sent for deletion
            // are the ones selected at click time.
            List<ReferenceConfigurationVM> selectedReferenceConfigurationVMs = _referenceConfigurationVMs.Where(s => s.IsSelected).ToList();
            // With nothing selected, only a warning toast is shown and no confirmation modal
            // opens.
            if (!selectedReferenceConfigurationVMs.Any())
            {
                _toastService.ShowWarning(_localize["Please select at least one reference configuration"]);
                return;
            }

            var modalParameters = new Blazored.Modal.ModalParameters();
            modalParameters.Add("Text", _localize["Do you really want to delete these reference configurations ?"].Value);
            var result = await _modalService.Show<ConfirmationComponent>(_localize["Delete selected reference configurations"], modalParameters).Result;
            // A dismissed or cancelled modal, or one returning any data other than "OKResult",
            // leads to no deletion.
            if((result != null) && !result.Cancelled)
            {
                if(result.Data?.ToString() == "OKResult")
                {
                    // Ids are sent as strings in a single batch call.
                    await _referenceConfigurationService.DeleteMultipleItemsAPI(selectedReferenceConfigurationVMs.Select(s => s.Id.ToString()).ToArray());
                }
            }
        }

        private async Task OnRemoveAllReferenceConfigurationsClicked()
        {
            var modalParameters = new Blazored.Modal.ModalParameters();
            modalParameters.Add("Text", _localize["Do you really want to delete all reference configurations ?"].Value);
            var result = await _modalService.Show<ConfirmationComponent>(_localize["Delete all reference configurations"], modalParameters).Result;
            if ((result != null) && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    await _referenceConfigurationService.DeleteAllItemsAPI();
                }
            }
        }
        /// <summary>
        /// Subscribed through `IListener`, this reloads and re-renders the whole list each time an
        /// update signal arrives.
        /// </summary>
        public async void Handle(ReferenceConfigurationUpdatedWebAssemblySignal obj)
        {
            await RefreshReferenceConfigurations();
        }

        /// <summary>
        /// Sequence numbers must stay constant per source position for Blazor's diffing. This
        /// method uses 0–9, the actions menu 10–28, the tool buttons 30–47 and the grid 50–58.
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
            // The actions dropdown sits at the left of the header, and the tool buttons are pushed
            // to the right by their `ms-auto` class.
            BuildActionsMenu(builder);
            BuildToolButtons(builder);
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-body p-0 overflow-auto");
            BuildGrid(builder);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildActionsMenu(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "btn-group d-inline-block");

            builder.OpenElement(12, "button");
            builder.AddAttribute(13, "type", "button");
            builder.AddAttribute(14, "class", "btn border-0 dropdown-toggle");
            // Bootstrap's dropdown script toggles the menu through this data attribute;
            // `aria-expanded` only gives its initial state.
            builder.AddAttribute(15, "data-bs-toggle", "dropdown");
            builder.AddAttribute(16, "aria-expanded", "false");
            builder.AddAttribute(17, "title", _localize["Reference configuration actions"].Value);
            builder.AddMarkupContent(18, "<i class=\"fa fa-tasks\"></i>");
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "dropdown-menu");
            builder.AddAttribute(21, "x-placement", "bottom-start");
            builder.AddAttribute(22, "style", "height: auto; max-height: 60vh; overflow-x: hidden");
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            // Binding through `EventCallback` makes the page re-render after the asynchronous
            // handler completes.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemoveSelectedReferenceConfigurationsClicked));
            builder.AddAttribute(26, "class", "dropdown-item px-3 d-flex flex-row align-items-center");
            builder.AddMarkupContent(27, "<div class=\"icon-container-w25 d-flex justify-content-center me-1\"><i class=\"fa fa-trash\"></i></div>\r\n");
            builder.AddContent(28, _localize["Remove"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildToolButtons(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "card-tools ms-auto d-flex flex-row align-items-center");

            builder.OpenElement(32, "button");
            builder.AddAttribute(33, "class", "btn btn-outline-secondary");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "id", "importReferenceConfiguration");
            builder.AddAttribute(36, "title", _localize["Import reference configuration"].Value);
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnImportReferenceConfigurationClicked));
            builder.AddMarkupContent(38, "<i class=\"fas fa-file-import me-1\"></i>\r\n");
            builder.AddContent(39, _localize["Import"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(40, "\r\n&nbsp;\r\n");

            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "class", "btn btn-outline-secondary");
            builder.AddAttribute(44, "title", _localize["Remove all reference configurations"].Value);
            // The handler is wrapped in a lambda so the parameterless `Task` method fits the
            // `MouseEventArgs` callback.
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveAllReferenceConfigurationsClicked()));
            builder.AddMarkupContent(46, "<i class=\"fas fa-trash me-1\"></i>\r\n");
            builder.AddContent(47, _localize["Remove all"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildGrid(RenderTreeBuilder builder)
        {
            if (_referenceConfigurationVMs != null)
            {
                // Each row renders as a line component bound to its view model. The sequence
                // numbers inside this fragment are local to the row's builder and do not clash
                // with the page's numbers.
                RenderFragment<ReferenceConfigurationVM> lineTemplate = referenceConfigurationVM => lineBuilder =>
                {
                    lineBuilder.OpenComponent<ReferenceConfigurationLineComponent>(0);
                    lineBuilder.AddComponentParameter(1, "ReferenceConfigurationVM", referenceConfigurationVM);
                    lineBuilder.CloseComponent();
                };

                builder.OpenComponent<SortingGrid<ReferenceConfigurationVM>>(50);
                builder.AddComponentParameter(51, "Items", _referenceConfigurationVMs);
                builder.AddComponentParameter(52, "CssTableClass", "table-sm-sm table-sm-nowrap");
                builder.AddComponentParameter(53, "IsSelectionEnabled", true);
                builder.AddComponentParameter(0, "IsSelectAllEnabled", true);
                builder.AddComponentParameter(55, "OnSelectAllRequested", EventCallback.Factory.Create<bool>(this, onSelectAllClicked));
                builder.AddComponentParameter(56, "SortingGridRowRender", lineTemplate);
                // Keeps a reference to the grid instance so its select-all state can be read
                // later.
                builder.AddComponentReferenceCapture(57, grid => _sortingGrid = (SortingGrid<ReferenceConfigurationVM>)grid);
                builder.CloseComponent();
            }
            else
            {
                // The spinner shows only until the first load assigns the list.
                builder.OpenComponent<SpinnerComponent>(58);
                builder.CloseComponent();
            }
        }
    }
}
