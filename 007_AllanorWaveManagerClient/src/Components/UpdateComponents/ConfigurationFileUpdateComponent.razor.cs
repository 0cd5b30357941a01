/*
 * Blazor component that lets a user send a reference configuration file to a chosen set of
 * products. On initialization it loads all reference configurations and keeps those with no
 * ProductId. It then creates the view model and the EditContext the form is built on, and until
 * that EditContext exists, rendering shows only a spinner. The form is written directly with
 * RenderTreeBuilder. It stores the picked configuration id and the scheduled time in the view
 * model, and each checkbox state in the inherited product list. SendUpdateRequests reads all three
 * to build one request for every selected product.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public class ConfigurationFileUpdateComponent : BaseUpdateComponent
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject]
        private ReferenceConfigurationService _referenceConfigurationService { get; set; } = null!;
        [Inject]
        private ConfigurationFileUpdateService _configurationFileUpdateService { get; set; } = null!;

        /// <summary>
        /// Holds the chosen configuration data and scheduled time; it is also the model of
        /// _editContext, so the DataAnnotations validation in the form runs against it.
        /// </summary>
        private ConfigurationFileUpdateVM _configurationFileUpdateVM = null!;
        /// <summary>
        /// Only reference configurations whose ProductId is null; it stays null until
        /// OnInitializedAsync assigns it, and the form that reads it is only built once
        /// _editContext is set, which happens after this assignment.
        /// </summary>
        private List<ReferenceConfigurationDTO> _currentModelReferenceConfigurationDTOs = null!;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();

            // Get all model reference configuration files
            ReferenceConfigurationDTO[] referenceConfigurationDTOs = await _referenceConfigurationService.GetAllItemsAsync();

            // Keep only the reference configurations that are not bound to a product
            _currentModelReferenceConfigurationDTOs = referenceConfigurationDTOs.Where(config => config.ProductId == null).ToList() ?? new List<ReferenceConfigurationDTO>();

            // Init the configuration file ViewModel
            _configurationFileUpdateVM = new(_localize);
            // Assigned last, after the list and view model exist, because BuildRenderTree treats a
            // non-null _editContext as the sign that all form state is ready.
            _editContext = new(_configurationFileUpdateVM);
        }

        private void OnReferenceConfigurationChanged(ChangeEventArgs e)
        {
            // The option value is a reference configuration Id rendered as text, so it is parsed
            // back to int here; the placeholder option is disabled and cannot be picked, so its
            // non-numeric value does not reach this handler.
            _configurationFileUpdateVM.Data.ReferenceConfigurationId = int.Parse((string)e.Value!);
        }

        /// <summary>
        /// Takes the ids of checked rows, converts the optional schedule time to UTC (null stays
        /// null) and turns the view model data into a request DTO. For example, with four products
        /// listed and rows 1 and 3 checked, ProductIds holds those two ids. The whole batch goes to
        /// the service in one call and its result is passed to HandleCreationResponses.
        /// </summary>
        public override async Task SendUpdateRequests()
        {
            // Get the list of the product ids that have been selected to be updated
            var currentUpdateRequestDTO = new SharedConfigurationFileUpdateRequestDTO()
            {
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
                PredictedDateTime_Utc = _configurationFileUpdateVM.PredictedDateTime?.ToUniversalTime(),
                Data = _configurationFileUpdateVM.Data.GetUpdateRequestDTO()
            };

            HandleCreationResponses(await _configurationFileUpdateService.CreateConfigurationFileUpdatesAPI(currentUpdateRequestDTO));
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // _editContext is null until OnInitializedAsync finishes its await, so the first
            // render shows a spinner instead of a form with no model.
            if (_editContext == null)
            {
                builder.OpenComponent<SpinnerComponent>(0);
                builder.CloseComponent();
                return;
            }

            // Sequence numbers are fixed per source line so Blazor's diffing can match frames
            // between renders; BuildFormContent is a separate fragment, so its numbering restarts
            // at 0.
            builder.OpenComponent<EditForm>(1);
            builder.AddComponentParameter(2, "EditContext", _editContext);
            // EditForm calls OnSubmit on every submit without validating by itself, so any
            // validation check is left to the handler.
            builder.AddComponentParameter(3, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext passed to ChildContent is ignored; BuildFormContent reads this
            // component's fields directly.
            builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container p-0 overflow-auto");

            // Reference configuration selection
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "form-row m-2");
            // With no unbound configurations, a message replaces the select, so no
            // ReferenceConfigurationId is set from this form.
            if (!_currentModelReferenceConfigurationDTOs.Any())
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "v-center col-12");
                builder.OpenElement(8, "h4");
                builder.AddContent(9, _localize["No model reference configuration found"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(10, "div");
                builder.OpenElement(11, "label");
                builder.AddContent(12, _localize["Select a model reference configuration file"].Value);
                builder.CloseElement();

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "custom-file");
                builder.OpenElement(15, "select");
                builder.AddAttribute(16, "class", "form-select form-select");
                builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnReferenceConfigurationChanged));
                builder.AddAttribute(18, "title", "A reference configuration file is required ");

                // The placeholder starts selected and is disabled, so no real configuration is
                // chosen at first and onchange fires only when an Id option is picked.
                builder.OpenElement(19, "option");
                builder.AddAttribute(20, "value", "Select");
                builder.AddAttribute(21, "selected");
                builder.AddAttribute(22, "disabled", "disabled");
                builder.AddContent(23, "(Choose a reference configuration file)");
                builder.CloseElement();

                foreach (ReferenceConfigurationDTO referenceConfiguration in _currentModelReferenceConfigurationDTOs)
                {
                    builder.OpenElement(24, "option");
                    // This Id is what OnReferenceConfigurationChanged parses; the visible text
                    // reads as ProductModel followed by Description in parentheses.
                    builder.AddAttribute(25, "value", referenceConfiguration.Id);
                    builder.AddContent(26, referenceConfiguration.ProductModel);
                    builder.AddContent(27, " (");
                    builder.AddContent(28, referenceConfiguration.Description);
                    builder.AddContent(29, ")");
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Scheduling
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "form-row m-2");
            builder.OpenComponent<UpdateDateTimeComponent>(32);
            // The picked time is only stored here; it is converted to UTC when SendUpdateRequests
            // builds the request.
            builder.AddComponentParameter(33, "OnPredictedDateTimeChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? dateTime) =>
            {
                _configurationFileUpdateVM.PredictedDateTime = dateTime;
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // Products table
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "m-2");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "overflow-auto");
            builder.AddAttribute(38, "style", "max-height: 450px");
            builder.OpenElement(39, "table");
            builder.AddAttribute(40, "class", "table table-hover");

            builder.OpenElement(41, "thead");
            builder.AddAttribute(42, "class", "table-light no-wrap text-truncate");
            builder.OpenElement(43, "tr");
            builder.OpenElement(44, "th");
            builder.CloseElement();
            builder.OpenElement(45, "th");
            builder.AddContent(46, _localize["Hostname"].Value);
            builder.CloseElement();
            builder.OpenElement(47, "th");
            builder.AddAttribute(48, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(49, _localize["Product Id"].Value);
            builder.CloseElement();
            builder.OpenElement(50, "th");
            builder.AddContent(51, _localize["IPV4 Address"].Value);
            builder.CloseElement();
            builder.OpenElement(52, "th");
            builder.AddAttribute(53, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(54, _localize["Firmware"].Value);
            builder.CloseElement();
            builder.OpenElement(55, "th");
            builder.AddAttribute(56, "class", "d-none d-md-table-cell align-self-center");
            builder.AddContent(57, _localize["Description"].Value);
            builder.CloseElement();
            builder.OpenElement(58, "th");
            builder.AddContent(59, _localize["Result"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(60, "tbody");
            builder.AddAttribute(61, "class", "text-truncate");
            // One row per entry of the inherited _productUpdateVMs list; the same sequence numbers
            // are reused in each iteration, as Blazor expects inside loops.
            foreach (ProductUpdateVM productUpdateVM in _productUpdateVMs)
            {
                builder.OpenElement(62, "tr");
                // The row text colour is whatever GetFrontColor returns for the product's State,
                // so the colour follows the state on each re-render.
                builder.AddAttribute(63, "style", "color:" + GetFrontColor(productUpdateVM.State));

                builder.OpenElement(64, "td");
                builder.AddAttribute(65, "align", "center");
                builder.OpenElement(66, "input");
                builder.AddAttribute(67, "type", "checkbox");
                builder.AddAttribute(68, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                // CreateBinder converts the checkbox change to a bool and writes it to IsSelected,
                // which SendUpdateRequests uses to pick the product ids.
                builder.AddAttribute(69, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) =>
                {
                    productUpdateVM.IsSelected = value;
                }, productUpdateVM.IsSelected));
                // Tells the renderer that this onchange updates the checked attribute, so diffing
                // keeps the DOM checkbox and IsSelected in agreement.
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(70, "td");
                builder.AddContent(71, productUpdateVM.Hostname);
                builder.CloseElement();
                builder.OpenElement(72, "td");
                builder.AddAttribute(73, "class", "d-none d-md-table-cell align-self-center");
                builder.AddContent(74, productUpdateVM.ProductId);
                builder.CloseElement();
                builder.OpenElement(75, "td");
                builder.AddContent(76, productUpdateVM.IPAddress);
                builder.CloseElement();
                builder.OpenElement(77, "td");
                builder.AddAttribute(78, "class", "d-none d-md-table-cell align-self-center");
                builder.AddContent(79, productUpdateVM.FirmwareVersion);
                builder.CloseElement();
                builder.OpenElement(80, "td");
                builder.AddAttribute(81, "class", "d-none d-md-table-cell align-self-center");
                builder.AddContent(82, productUpdateVM.Description);
                builder.CloseElement();
                builder.OpenElement(83, "td");
                builder.AddContent(84, productUpdateVM.StateDetails);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Submit
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(87, "button");
            builder.AddAttribute(88, "class", "btn btn-primary");
            // A submit-type button raises the EditForm's OnSubmit instead of handling a click
            // itself.
            builder.AddAttribute(89, "type", "submit");
            builder.AddContent(90, _localize["Start"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
