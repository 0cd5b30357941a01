/*
 * Renders and submits a form that sends one status-setting update request for the products the
 * user ticks. OnInitializedAsync builds the status-setting view model and wraps it in an
 * EditContext. Until that context exists, BuildRenderTree shows only a spinner. The form holds a
 * date/time picker that writes into the view model, a table with one checkbox row per product in
 * the inherited _productUpdateVMs list, and a submit button that triggers the inherited
 * HandleValidSubmit. SendUpdateRequests builds the request from the ticked rows and the view
 * model, posts it through StatusSettingUpdateService, and passes the responses to the inherited
 * HandleCreationResponses.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using static Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels.ProductUpdateVM;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    /// <summary>
    /// Supplies the status-setting view model, request body and markup; the edit context, product
    /// list, localizer and the submit and response handlers come from BaseUpdateComponent.
    /// </summary>
    public class StatusSettingUpdateComponent : BaseUpdateComponent
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        [Inject]
        private StatusSettingUpdateService _statusSettingUpdateService { get; set; } = null!;

        /// <summary>
        /// Assigned in OnInitializedAsync before _editContext, so whenever the form is rendered
        /// this view model is already set.
        /// </summary>
        private StatusSettingUpdateVM _statusSettingUpdateVM = null!;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();

            // The view model must exist first because the EditContext wraps it;
            // DataAnnotationsValidator then validates this view model's properties.
            _statusSettingUpdateVM = new StatusSettingUpdateVM(_localize);
            // Assigning _editContext last means the render guard on it also shows that the view
            // model is ready.
            _editContext = new EditContext(_statusSettingUpdateVM);
        }

        public override async Task SendUpdateRequests()
        {
            // ProductIds holds only rows whose checkbox is ticked, and is an empty array if none
            // are ticked. A null predicted time stays null. ToUniversalTime treats a Local or
            // Unspecified value as local time, so 10:00 picked on a UTC+2 machine is sent as 08:00
            // UTC.
            var UpdateRequestDTO = new SharedStatusSettingUpdateRequestDTO
            {
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
                PredictedDateTime_Utc = _statusSettingUpdateVM.PredictedDateTime?.ToUniversalTime(),
                Data = _statusSettingUpdateVM.Data.GetUpdateRequestDTO()
            };

            // The whole selection goes out in one call; the per-product outcome is handled by the
            // base through HandleCreationResponses.
            var responses = await _statusSettingUpdateService.CreateStatusSettingUpdatesAPI(UpdateRequestDTO);
            HandleCreationResponses(responses);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Before initialization has assigned the edit context, only a spinner is rendered.
            // EditForm needs a non-null EditContext, so the form cannot be built yet.
            if (_editContext == null)
            {
                builder.OpenComponent<SpinnerComponent>(99);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "EditContext", _editContext);
            // OnSubmit is used rather than OnValidSubmit, so EditForm calls HandleValidSubmit on
            // every submit without validating first; any validation is left to that handler.
            builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The child content ignores the EditContext argument and returns BuildFormContent as
            // the fragment.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // The validator applies the view model's data-annotation rules to the edit context,
            // and the summary lists any resulting messages.
            builder.OpenComponent<DataAnnotationsValidator>(4);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(6);
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container p-0 overflow-auto");

            builder.OpenElement(10, "fieldset");
            builder.AddAttribute(11, "class", "form-fieldset");
            builder.OpenElement(12, "legend");
            builder.AddAttribute(13, "class", "w-auto h4");
            builder.AddContent(14, (string)_localize["Application mode"]);
            builder.CloseElement();
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "form-row m-2");
            builder.OpenComponent<UpdateDateTimeComponent>(18);
            // The picker reports changes through this callback, which stores the value in the view
            // model. Because the callback's receiver is this component, it re-renders afterwards.
            builder.AddComponentParameter(19, "OnPredictedDateTimeChanged",
                EventCallback.Factory.Create<DateTime?>(this, (DateTime? dateTime) =>
                {
                    _statusSettingUpdateVM.PredictedDateTime = dateTime;
                }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "mt-2");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "overflow-auto");
            builder.AddAttribute(25, "style", "max-height: 450px");
            builder.OpenElement(26, "table");
            builder.AddAttribute(27, "class", "table table-hover");

            builder.OpenElement(28, "thead");
            builder.AddAttribute(29, "class", "table-light no-wrap text-truncate");
            builder.OpenElement(30, "tr");
            builder.AddMarkupContent(31, "<th></th>");
            builder.OpenElement(32, "th");
            builder.AddContent(33, (string)_localize["Hostname"]);
            builder.CloseElement();
            builder.OpenElement(35, "th");
            builder.AddAttribute(36, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(37, (string)_localize["Product Id"]);
            builder.CloseElement();
            builder.OpenElement(39, "th");
            builder.AddAttribute(40, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(41, (string)_localize["Serial Number"]);
            builder.CloseElement();
            builder.OpenElement(43, "th");
            builder.AddContent(44, (string)_localize["IPV4 Address"]);
            builder.CloseElement();
            builder.OpenElement(46, "th");
            builder.AddAttribute(47, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(48, (string)_localize["Firmware"]);
            builder.CloseElement();
            builder.OpenElement(50, "th");
            builder.AddAttribute(51, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(52, (string)_localize["Description"]);
            builder.CloseElement();
            builder.OpenElement(54, "th");
            builder.AddContent(55, (string)_localize["Result"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(57, "tbody");
            builder.AddAttribute(58, "class", "text-truncate");
            // Every product gets a row, ticked or not, so the user can change the selection before
            // pressing Start.
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                BuildProductRow(builder, productUpdateVM);
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(95, "button");
            builder.AddAttribute(96, "class", "btn btn-primary");
            builder.AddAttribute(97, "type", "submit");
            builder.AddContent(98, (string)_localize["Start"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildProductRow(RenderTreeBuilder builder, ProductUpdateVM productUpdateVM)
        {
            builder.OpenElement(59, "tr");
            // The row's text colour is chosen by GetFrontColor from the row's current update
            // state.
            builder.AddAttribute(60, "style", "color:" + GetFrontColor(productUpdateVM.State));

            builder.OpenElement(61, "td");
            builder.AddAttribute(62, "align", "center");
            builder.OpenElement(63, "input");
            builder.AddAttribute(64, "type", "checkbox");
            // FormatValue turns the bool into the attribute value, so a false value leaves the box
            // unchecked.
            builder.AddAttribute(65, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
            // The binder parses the change event's value back to bool and writes it to IsSelected,
            // which is what SendUpdateRequests later filters on.
            builder.AddAttribute(66, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) =>
            {
                productUpdateVM.IsSelected = value;
            }, productUpdateVM.IsSelected));
            // Tells the renderer that the browser itself updates "checked", so later diffs compare
            // against the value the user set.
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(68, "td");
            builder.AddContent(69, productUpdateVM.Hostname);
            builder.CloseElement();
            builder.OpenElement(71, "td");
            builder.AddAttribute(72, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(73, productUpdateVM.ProductId);
            builder.CloseElement();
            builder.OpenElement(75, "td");
            builder.AddAttribute(76, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(77, productUpdateVM.SerialNumber);
            builder.CloseElement();
            builder.OpenElement(79, "td");
            builder.AddContent(80, productUpdateVM.IPAddress);
            builder.CloseElement();
            builder.OpenElement(82, "td");
            builder.AddAttribute(83, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(84, productUpdateVM.FirmwareVersion);
            builder.CloseElement();
            builder.OpenElement(86, "td");
            builder.AddAttribute(87, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(88, productUpdateVM.Description);
            builder.CloseElement();
            builder.OpenElement(90, "td");
            // The Result column shows each product's StateDetails text.
            builder.AddContent(91, productUpdateVM.StateDetails);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
