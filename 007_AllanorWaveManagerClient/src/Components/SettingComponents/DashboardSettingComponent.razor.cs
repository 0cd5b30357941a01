/*
 * Lists all dashboard settings in a card, using a sorting grid with one
 * DashboardSettingLineComponent per row. The list is loaded from DashboardSettingService at init
 * and again whenever a DashboardSettingUpdatedWebAssemblySignal arrives, with each DTO wrapped in
 * a DashboardSettingVM. Create opens a creation modal. Reset asks for confirmation, deletes all
 * items through DeleteAllItemsAPI and reports the outcome with toasts. Neither button reloads the
 * list itself.
 */
using Allanor.WaveManager.Client.Components.DashboardSettingComponents;
using Allanor.WaveManager.Client.Components.DashboardSettingComponents.ViewModel;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    public class DashboardSettingComponent : WMComponentBase, IListener<DashboardSettingUpdatedWebAssemblySignal>
    {

        #region Injections

        [Inject]
        private IStringLocalizer<DashboardSettingComponent> _localize { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        [Inject]
        private IModalService _modalService { get; set; }

        [Inject]
        private DashboardSettingService _dashboardSettingService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        #endregion


        #region Fields

        /// <summary>
        /// Null until the first load completes, which keeps the spinner on screen; an empty list
        /// renders the grid with no rows instead.
        /// </summary>
        private List<DashboardSettingVM> _dashboardSettingVMs;
        #endregion

        #region Initializers

        protected override async Task OnInitializedAsync()
        {
            await this.RefreshDashboardSettings();
        }


        #endregion

        #region UI events
        /// <summary>
        /// Maps each DTO to a view model, keeping the order. This method does not re-render: after
        /// init the framework renders, and Handle calls StateHasChanged itself.
        /// </summary>
        private async Task RefreshDashboardSettings()
        {
            DashboardSettingDTO[] dashboardSetting = await _dashboardSettingService.GetAllItemsAsync();
            _dashboardSettingVMs = dashboardSetting.Select(x => new DashboardSettingVM(x)).ToList();
        }

        /// <summary>
        /// Opens DashboardSettingCreationComponent with no parameters and waits for it to close;
        /// nothing else happens here.
        /// </summary>
        private async void OnCreateClicked()
        {
            ModalParameters parameters = new ModalParameters();

            ModalResult modalResult = await _modalService.Show<DashboardSettingCreationComponent>(_localize["Create a new dashboard setting"], parameters).Result;
        }

        private async void OnResetClicked()
        {
            ModalParameters parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to reset dashboard settings?"].Value);

            ModalResult modalResult = await _modalService.Show<ConfirmationComponent>(_localize["Reset dashboard settings"], parameters).Result;

            // Continues only when the modal result is present, not cancelled, and its Data reads
            // as OKResult; any other close skips the delete.
            if (modalResult != null && !modalResult.Cancelled && modalResult.Data?.ToString() == nameof(ConfirmationComponent.ModalResult.OKResult))
            {
                DeleteMultipleOperationResponseDTO? response = await _dashboardSettingService.DeleteAllItemsAPI();

                if (response != null)
                {
                    // Only the first delete response decides success or failure; an empty response
                    // list means there was nothing to delete, and the server has put the defaults back.
                    if (!response.DeleteOperationResponses.Any() || response.DeleteOperationResponses[0].IsDeleted)
                    {
                        _toastService.ShowSuccess(_localize["Dashboard settings have been reset successfully."]);
                    }
                    else
                    {
                        // This branch runs only when the list has at least one entry and the first
                        // one is not deleted, so index 0 is always in range here.
                        _toastService.ShowError(_localize["An error has occured, error : " + response.DeleteOperationResponses[0].ErrorMessage]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"]);
                }
            }
        }

        #endregion

        #region IListener

        /// <summary>
        /// Reloads and re-renders on each update signal. Because it is async void, the sender does
        /// not await it.
        /// </summary>
        public async void Handle(DashboardSettingUpdatedWebAssemblySignal obj)
        {
            await this.RefreshDashboardSettings();
            this.StateHasChanged();
        }

        #endregion

        #region Rendering

        /// <summary>
        /// The header with Create and Reset renders even before the list has loaded; only the body
        /// switches between the spinner and the grid.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card me-md-2");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header d-flex flex-row align-items-center");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", " card-tools ms-auto");

            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "btn btn-outline-secondary");
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateClicked));
            builder.AddContent(9, _localize["Create"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(10, " &nbsp; ");

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "btn btn-outline-secondary");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClicked));
            builder.AddContent(14, _localize["Reset"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "card-body p-0 overflow-auto");

            if (_dashboardSettingVMs == null)
            {
                builder.OpenComponent<SpinnerComponent>(17);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SortingGrid<DashboardSettingVM>>(18);
                builder.AddAttribute(19, "Items", _dashboardSettingVMs);
                builder.AddAttribute(20, "DoesEndWithActions", true);
                builder.AddAttribute(21, "CssActionsClass", "cfgelement-lastcol");
                // Row template that the grid calls for each item; every row passes its view model
                // to DashboardSettingLineComponent.
                builder.AddAttribute(22, "SortingGridRowRender", (RenderFragment<DashboardSettingVM>)(dashboardSettingVM => lineBuilder =>
                {
                    lineBuilder.OpenComponent<DashboardSettingLineComponent>(0);
                    lineBuilder.AddAttribute(1, "DashboardSettingVM", dashboardSettingVM);
                    lineBuilder.CloseComponent();
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();

            // Added after the card has been closed, so this style block sits beside the card
            // rather than inside it.
            builder.AddMarkupContent(23, "<style>\n    cfgelement-lastcol {\n        width: 20px;\n    }\n</style>");
        }

        #endregion
    }
}
