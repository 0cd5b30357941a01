/*
 * Builds and submits a system settings update for the products in the inherited _productUpdateVMs
 * list. Initialization creates a SystemUpdateVM, wraps it in the EditContext that the form binds
 * to, and prefills its settings when exactly one product is listed. The rendered form edits those
 * settings through SystemDataComponent and takes an optional predicted date from
 * UpdateDateTimeComponent. It also lists every product with a checkbox bound to that product's
 * IsSelected flag. SendUpdateRequests then combines the selections, the date and the settings into
 * one request for SystemUpdateService, and passes the reply to the inherited
 * HandleCreationResponses.
 */
#pragma warning disable 1591

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
	using System;
	using System.Linq;
	using System.Net.Http;
	using System.Net.Http.Json;
	using System.Threading.Tasks;
	using Microsoft.AspNetCore.Components;
	using Microsoft.AspNetCore.Components.Authorization;
	using Microsoft.AspNetCore.Components.Forms;
	using Microsoft.AspNetCore.Components.Rendering;
	using Microsoft.AspNetCore.Components.Routing;
	using Microsoft.AspNetCore.Components.Web;
	using Microsoft.Extensions.Localization;
	using Microsoft.JSInterop;
	using Allanor.WaveManager.Client;
	using Allanor.WaveManager.Client.Components.UpdateComponents;
	using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
	using Components;
    using Allanor.WaveManager.Client.Components.SharedComponents;
    using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
    using Allanor.WaveManager.Shared.DTO.Updates;
    using Allanor.WaveManager.Client.Components.SharedProductDataComponents;

    /// <summary>
    /// Uses members inherited from BaseUpdateComponent (_productUpdateVMs, _localize, _editContext,
    /// HandleValidSubmit, HandleCreationResponses, GetFrontColor); the form appears only after
    /// _editContext has been assigned.
    /// </summary>
    public class SystemUpdateComponent : BaseUpdateComponent
    {
        #region Fields
        /// <summary>
        /// Shared by the form, the date callback and SendUpdateRequests; it is created in
        /// OnInitializedAsync, so it is null before then.
        /// </summary>
        private SystemUpdateVM _systemUpdateVM;

        /// <summary>
        /// Receives the single request that SendUpdateRequests builds for all selected products.
        /// </summary>
        [Inject] private SystemUpdateService _systemUpdateService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        #endregion

        #region Initialization
        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();
            // The view model must exist before the EditContext, because EditContext rejects a null
            // model; until _editContext is set, the render tree shows a spinner.
            _systemUpdateVM = new SystemUpdateVM(_localize);
            _editContext = new EditContext(_systemUpdateVM);
            // The prefill runs after the model exists, because InitializeData writes into
            // _systemUpdateVM.Data.
            await InitializeData();
        }
        #endregion

        #region Actions
        /// <summary>
        /// Collects only the checked products: with three listed and only the second checked,
        /// ProductIds holds just that product's id; with none checked, the array is empty and is
        /// still sent.
        /// </summary>
        public override async Task SendUpdateRequests()
        {
            // A null PredictedDateTime, when no date was chosen, stays null; otherwise it is
            // converted to UTC, so a local or unspecified 14:00 on a UTC+2 machine becomes 12:00.
            SharedSystemUpdateRequestDTO request = new()
            {
                ProductIds = _productUpdateVMs
                    .Where(p => p.IsSelected)
                    .Select(pr => pr.ProductId)
                    .ToArray(),
                PredictedDateTime_Utc = _systemUpdateVM.PredictedDateTime?.ToUniversalTime(),
                Data = _systemUpdateVM.Data.GetUpdateRequestDTO()
            };
            // The awaited service result is passed unchanged to the inherited
            // HandleCreationResponses.
            HandleCreationResponses(await _systemUpdateService.CreateSystemUpdatesAPI(request));
        }

        /// <summary>
        /// Prefills the settings only when exactly one product is listed; with zero or several
        /// products, the Data fields keep the values SystemUpdateVM gave them. It contains no
        /// awaits, so it completes synchronously.
        /// </summary>
        private async Task InitializeData()
        {
            if (_productUpdateVMs.Count == 1)
            {
                ProductUpdateVM productUpdateVM = _productUpdateVMs.First();

                _systemUpdateVM.Data.Hostname = productUpdateVM.Hostname;
                _systemUpdateVM.Data.Description = productUpdateVM.Description;
                // Only the first NTP server name is copied; if the collection is empty,
                // FirstOrDefault yields the element type's default.
                _systemUpdateVM.Data.NTPServerName = productUpdateVM.NTPServerNames.FirstOrDefault();
                _systemUpdateVM.Data.NTPServerPort = productUpdateVM.NTPServerPort;
            }
        }
        #endregion

        #region Render
        /// <summary>
        /// Renders a SpinnerComponent until OnInitializedAsync has assigned _editContext, then
        /// renders the EditForm. The numeric arguments are Blazor sequence numbers that identify
        /// each source position for diffing and must stay fixed per position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if (_editContext != null)
            {
                __builder.OpenComponent<EditForm>(0);
                __builder.AddComponentParameter(1, "EditContext", _editContext);
                // OnSubmit, unlike OnValidSubmit, makes EditForm call HandleValidSubmit without
                // validating first, so any validity check belongs to that handler.
                __builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                __builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)((context) => (__builder2) => {
                    // Enables data-annotation validation of the fields of _systemUpdateVM, whose
                    // messages the ValidationSummary below lists.
                    __builder2.OpenComponent<DataAnnotationsValidator>(4);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(5, "\r\n        ");
                    __builder2.OpenComponent<ValidationSummary>(6);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(7, "\r\n\r\n        ");
                    __builder2.OpenElement(8, "div");
                    __builder2.AddAttribute(9, "class", "container p-0 overflow-auto");
                    __builder2.OpenElement(10, "fieldset");
                    __builder2.AddAttribute(11, "class", "form-fieldset");
                    __builder2.OpenElement(12, "legend");
                    __builder2.AddAttribute(13, "class", "w-auto h4");
                    __builder2.AddContent(14, _localize["New settings"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(15, "\r\n                ");
                    __builder2.OpenComponent<SystemDataComponent>(16);
                    // Passes _systemUpdateVM.Data, the same object that SendUpdateRequests later
                    // converts with GetUpdateRequestDTO.
                    __builder2.AddComponentParameter(17, "Data", _systemUpdateVM.Data);
                    __builder2.AddComponentParameter(18, "IsEditionActivated", true);
                    __builder2.AddComponentParameter(19, "IsSelectionActivated", true);
                    // Increment mode is on only when more than one product is listed: a count of 3
                    // gives true and a count of 1 gives false.
                    __builder2.AddComponentParameter(20, "IsIncrementActivated", _productUpdateVMs.Count > 1);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(21, "\r\n\r\n            ");
                    __builder2.OpenElement(22, "fieldset");
                    __builder2.AddAttribute(23, "class", "form-fieldset");
                    __builder2.OpenElement(24, "legend");
                    __builder2.AddAttribute(25, "class", "w-auto h4");
                    __builder2.AddContent(26, _localize["Application mode"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(27, "\r\n                ");
                    __builder2.OpenElement(28, "div");
                    __builder2.AddAttribute(29, "class", "form-row m-2");
                    __builder2.OpenComponent<UpdateDateTimeComponent>(30);
                    // Stores the chosen date, or null, in the view model; it is converted to UTC
                    // only when the request is built.
                    __builder2.AddComponentParameter(31, "OnPredictedDateTimeChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? dateTime) => _systemUpdateVM.PredictedDateTime = dateTime));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(32, "\r\n\r\n            ");
                    __builder2.OpenElement(33, "div");
                    __builder2.AddAttribute(34, "class", "mt-2");
                    __builder2.OpenElement(35, "div");
                    __builder2.AddAttribute(36, "class", "overflow-auto");
                    __builder2.AddAttribute(37, "style", "max-height: 450px");
                    __builder2.OpenElement(38, "table");
                    __builder2.AddAttribute(39, "class", "table table-hover");
                    __builder2.OpenElement(40, "thead");
                    __builder2.AddAttribute(41, "class", "table-light no-wrap text-truncate");
                    __builder2.OpenElement(42, "tr");
                    // The first header cell is left empty so that it sits above the column of
                    // selection checkboxes.
                    __builder2.AddMarkupContent(43, "<th></th>\r\n                                ");
                    __builder2.OpenElement(44, "th");
                    __builder2.AddContent(45, _localize["Hostname"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(46, "\r\n                                ");
                    __builder2.OpenElement(47, "th");
                    __builder2.AddAttribute(48, "class", "d-none d-md-table-cell align-self-center");
                    __builder2.AddContent(49, _localize["Product Id"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(50, "\r\n                                ");
                    __builder2.OpenElement(51, "th");
                    __builder2.AddAttribute(52, "class", "d-none d-md-table-cell align-self-center");
                    __builder2.AddContent(53, _localize["Serial Number"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(54, "\r\n                                ");
                    __builder2.OpenElement(55, "th");
                    __builder2.AddContent(56, _localize["IPV4 Address"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(57, "\r\n                                ");
                    __builder2.OpenElement(58, "th");
                    __builder2.AddAttribute(59, "class", "d-none d-md-table-cell align-self-center");
                    __builder2.AddContent(60, _localize["Firmware"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(61, "\r\n                                ");
                    __builder2.OpenElement(62, "th");
                    __builder2.AddAttribute(63, "class", "d-none d-md-table-cell align-self-center");
                    __builder2.AddContent(64, _localize["Description"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(65, "\r\n                                ");
                    __builder2.OpenElement(66, "th");
                    __builder2.AddContent(67, _localize["Result"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(68, "\r\n                        ");
                    __builder2.OpenElement(69, "tbody");
                    __builder2.AddAttribute(70, "class", "text-truncate");

                    // Renders one row for each listed product, selected or not; the sequence
                    // numbers inside the loop repeat for every row, which Blazor accepts because
                    // they mark a source position rather than an instance.
                    foreach(ProductUpdateVM productUpdateVM in _productUpdateVMs)
                    {
                        __builder2.OpenElement(71, "tr");
                        // The text colour of the whole row comes from the inherited GetFrontColor
                        // for the product's current State.
                        __builder2.AddAttribute(72, "style", "color:" + GetFrontColor(productUpdateVM.State));
                        __builder2.OpenElement(73, "td");
                        __builder2.AddAttribute(74, "align", "center");
                        __builder2.OpenElement(75, "input");
                        __builder2.AddAttribute(76, "type", "checkbox");
                        __builder2.AddAttribute(77, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                        // Two-way binding: the checkbox shows IsSelected and writes the new value
                        // back to it, and that value is what SendUpdateRequests filters on.
                        __builder2.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder<bool>(this, __value => productUpdateVM.IsSelected = __value, productUpdateVM.IsSelected));
                        // Tells the renderer that the onchange binder updates the checked
                        // attribute, which keeps the rendered checkbox in step with IsSelected.
                        __builder2.SetUpdatesAttributeName("checked");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(79, "\r\n                                    ");
                        __builder2.OpenElement(80, "td");
                        __builder2.AddContent(81, productUpdateVM.Hostname);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(82, "\r\n                                    ");
                        __builder2.OpenElement(83, "td");
                        __builder2.AddAttribute(84, "class", "d-none d-md-table-cell align-self-center");
                        __builder2.AddContent(85, productUpdateVM.ProductId);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(86, "\r\n                                    ");
                        __builder2.OpenElement(87, "td");
                        __builder2.AddAttribute(88, "class", "d-none d-md-table-cell align-self-center");
                        __builder2.AddContent(89, productUpdateVM.SerialNumber);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(90, "\r\n                                    ");
                        __builder2.OpenElement(91, "td");
                        __builder2.AddContent(92, productUpdateVM.IPAddress);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(93, "\r\n                                    ");
                        __builder2.OpenElement(94, "td");
                        __builder2.AddAttribute(95, "class", "d-none d-md-table-cell align-self-center");
                        __builder2.AddContent(96, productUpdateVM.FirmwareVersion);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(97, "\r\n                                    ");
                        __builder2.OpenElement(98, "td");
                        __builder2.AddAttribute(99, "class", "d-none d-md-table-cell align-self-center");
                        __builder2.AddContent(100, productUpdateVM.Description);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(101, "\r\n                                    ");
                        __builder2.OpenElement(102, "td");
                        // The Result column is filled from the product's StateDetails.
                        __builder2.AddContent(103, productUpdateVM.StateDetails);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }

                    // Closes, in order, the tbody, the table, the scrolling div, the mt-2 div and
                    // the outer container, so the submit button below sits outside the scrolling
                    // area.
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(104, "    \r\n\r\n        ");
                    __builder2.OpenElement(105, "div");
                    __builder2.AddAttribute(106, "class", "mt-3 d-flex justify-content-center");
                    __builder2.OpenElement(107, "button");
                    __builder2.AddAttribute(108, "class", "btn btn-primary");
                    // A submit-type button raises the EditForm's OnSubmit, which leads to
                    // HandleValidSubmit.
                    __builder2.AddAttribute(109, "type", "submit");
                    __builder2.AddContent(110, _localize["Start"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<SpinnerComponent>(111);
                __builder.CloseComponent();
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
