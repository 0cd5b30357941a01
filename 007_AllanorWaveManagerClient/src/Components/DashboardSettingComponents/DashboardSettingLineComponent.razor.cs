/*
 * Renders one table row for a dashboard setting, showing its type, chart type and title, a
 * displayed checkbox, and update and delete buttons. Each control acts on the DashboardSettingVM
 * passed in by the parent. The checkbox saves IsDisplayed at once through the setting service. The
 * edit button opens DashboardSettingUpdateComponent in a modal with the same view model. The
 * delete button asks for confirmation in a ConfirmationComponent before calling the delete API,
 * and every server call reports its outcome through a toast.
 */
using Allanor.WaveManager.Client.Components.DashboardSettingComponents.ViewModel;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.DashboardSettingComponents
{
    public class DashboardSettingLineComponent : ComponentBase
    {
        #region Parameters
        /// <summary>
        /// Must be set: BuildRenderTree reads it without a null check, and the handlers change and
        /// send this same instance owned by the parent.
        /// </summary>
        [Parameter] public DashboardSettingVM DashboardSettingVM { get; set; }
        #endregion

        #region Properties
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private IStringLocalizer<DashboardSettingLineComponent> _localize { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private DashboardSettingService _dashboardSettingService { get; set; }
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "tr");

            builder.OpenElement(1, "td");
            // Enums are added as content through ToString, so the row shows member names rather
            // than localized descriptions.
            builder.AddContent(2, DashboardSettingVM.Type);
            builder.CloseElement();

            builder.OpenElement(3, "td");
            builder.AddContent(4, DashboardSettingVM.ChartType);
            builder.CloseElement();

            builder.OpenElement(5, "td");
            builder.AddContent(6, DashboardSettingVM.Title);
            builder.CloseElement();

            builder.OpenElement(7, "td");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "checkbox");
            builder.AddAttribute(10, "class", "custom-checkbox");
            // Reflects the stored flag on each render; Blazor omits checked when the value is
            // false.
            builder.AddAttribute(11, "checked", DashboardSettingVM.IsDisplayed);
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onDashboardSettingStatusChange));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(13, "td");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex align-items-center");

            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "btn btn-light btn-sm me-2");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "title", _localize["Update"].Value);
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onUpdateDashboardSettingClicked));
            // AddMarkupContent inserts the icon HTML as is, so this string must stay well-formed
            // markup.
            builder.AddMarkupContent(21, "<i class=\"fas fa-edit\"></i>");
            builder.CloseElement();

            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "class", "btn btn-light btn-sm me-2");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "title", _localize["Delete"].Value);
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onDeleteDashboardSettingClicked));
            builder.AddMarkupContent(27, "<i class=\"fas fa-trash\"></i>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Passes the view model under the name DashboardSettingVM, which must match a parameter on
        /// DashboardSettingUpdateComponent, then waits for the modal to close; the returned result
        /// is not inspected.
        /// </summary>
        private async Task onUpdateDashboardSettingClicked()
        {
            string title = _localize["Update the selected dashboard setting"];
            ModalParameters modalParameters = new();
            modalParameters.Add(nameof(DashboardSettingVM), DashboardSettingVM);

            await _modalService.Show<DashboardSettingUpdateComponent>(title, modalParameters).Result;
        }
        /// <summary>
        /// Deletion goes ahead only when the confirmation modal returns a non-null, non-cancelled
        /// result whose Data text is exactly OKResult; any other outcome ends the method without a
        /// message.
        /// </summary>
        private async void onDeleteDashboardSettingClicked()
        {
            LocalizedString text = _localize["Do you really want to delete this dashboard setting ?"];
            ModalParameters modalParameters = new();
            modalParameters.Add("Text", text.Value);
            string title = _localize["Delete the selected dashboard setting"];
            ModalResult modalResult = await _modalService.Show<ConfirmationComponent>(title, modalParameters).Result;

            if (modalResult is not null && !modalResult.Cancelled)
            {
                if (modalResult.Data?.ToString() == "OKResult")
                {
                    // Deletes by Id alone; a null response means no answer reached the client.
                    DeleteOperationResponseDTO response = await _dashboardSettingService.DeleteItemAPI(DashboardSettingVM.Id);

                    if (response != null)
                    {
                        if (response.IsDeleted)
                        {
                            _toastService.ShowSuccess(_localize["The selected dashboard setting has been successfully deleted."]);
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured, error " + response.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// For a checkbox, Blazor delivers ChangeEventArgs.Value as a bool, which the cast relies
        /// on.
        /// </summary>
        private async void onDashboardSettingStatusChange(ChangeEventArgs eventArgs)
        {
            // The flag is assigned before the API call, so the view model keeps the new value
            // whatever the server answers.
            DashboardSettingVM.IsDisplayed = (bool)eventArgs.Value;

            // Sends the whole view model, so any other changes held on it go out with the new
            // status.
            UpdateOperationResponseDTO response = await _dashboardSettingService.UpdateItemAPI(DashboardSettingVM);

            if (response != null)
            {
                if (response.IsUpdated)
                {
                    _toastService.ShowSuccess(_localize["The selected dashboard setting status is updated."]);
                }
                else
                {
                    _toastService.ShowError(_localize["An error has occured, error " + response.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"]);
            }
        }
        #endregion
    }
}
