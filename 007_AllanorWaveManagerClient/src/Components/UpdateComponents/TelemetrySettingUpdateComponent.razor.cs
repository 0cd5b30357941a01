/*
 * Form that sends the current telemetry settings to a chosen set of products, either now or at a
 * picked local date and time. Initialisation builds a TelemetrySettingUpdateVM and an EditContext
 * over it, and until that context exists the render shows a spinner instead of the form. The form
 * has a delay checkbox that enables the date and time inputs, and a table of the inherited product
 * view models, each row with a selection checkbox. SendUpdateRequests, an override of the base
 * component's hook, turns the view model's PredictedDateTime and the ticked product ids into one
 * creation request and passes the response to the inherited HandleCreationResponses.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public class TelemetrySettingUpdateComponent : BaseUpdateComponent
    {
        /// <summary>
        /// Sends the creation request built in SendUpdateRequests and is supplied by dependency
        /// injection.
        /// </summary>
        [Inject] private TelemetrySettingUpdateService _telemetrySettingUpdateService { get; set; }

        /// <summary>
        /// Backs the whole form: the EditContext wraps it, the inputs write into it, and its
        /// Validate is what fills the PredictedDateTime that SendUpdateRequests reads.
        /// </summary>
        private TelemetrySettingUpdateVM _telemetrySettingUpdateVM;

        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();
            // The view model gets the inherited localizer so its validation messages come out
            // translated, and the EditContext has to be built after it because it wraps this
            // instance.
            _telemetrySettingUpdateVM = new TelemetrySettingUpdateVM(_localize);
            _editContext = new EditContext(_telemetrySettingUpdateVM);
        }

        /// <summary>
        /// PredictedDateTime is whatever the view model's Validate last set, so validation must run
        /// after the last input change for the request to reflect it. ToUniversalTime treats the
        /// unspecified-kind value as local time, so 14:30 picked at UTC+2 goes out as 12:30 UTC,
        /// while a request that is not delayed sends null. ProductIds holds only the ticked rows,
        /// so with none ticked an empty array is sent.
        /// </summary>
        public override async Task SendUpdateRequests()
        {
            // Request Creations
            var response = await _telemetrySettingUpdateService.CreateTelemetrySettingUpdatesAPI(new()
            {
                PredictedDateTime_Utc = _telemetrySettingUpdateVM.PredictedDateTime?.ToUniversalTime(),
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray()
            });
            // Handling of the result is left to the inherited HandleCreationResponses.
            HandleCreationResponses(response);
        }

        void onDelayedButtonClicked(ChangeEventArgs args)
        {
            // For a checkbox Blazor supplies the new checked state as a bool in args.Value, and
            // the re-render then flips the disabled flag on the date and time inputs.
            _telemetrySettingUpdateVM.IsDelayed = (bool)args.Value;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.AddContent(2, _localize["Send current telemetry settings to selected products"]);
            builder.CloseElement();
            if (_editContext != null)
            {
                builder.OpenComponent<EditForm>(3);
                builder.AddAttribute(4, "EditContext", _editContext);
                // OnSubmit, unlike OnValidSubmit, calls the handler on every submit without
                // validating first, so validation, and with it the PredictedDateTime computation,
                // has to be triggered from that handler.
                builder.AddAttribute(5, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(HandleValidSubmit)));
                // The fragment ignores its EditContext argument and returns BuildFormContent,
                // which reads the component's fields directly.
                builder.AddAttribute(6, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
                builder.CloseComponent();
                return;
            }
            builder.OpenComponent<SpinnerComponent>(7);
            builder.CloseComponent();
        }

        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            // The view model's messages carry no member names, so they show up here in the summary
            // rather than beside a field.
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid p-0 mb-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "my-3 d-flex flex-column flex-md-row align-items-center");
            builder.OpenElement(6, "div");
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "type", "checkbox");
            builder.AddAttribute(9, "value", _telemetrySettingUpdateVM.IsDelayed);
            builder.AddAttribute(10, "class", "custom-checkbox");
            builder.AddAttribute(11, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, onDelayedButtonClicked));
            builder.CloseElement();
            builder.OpenElement(12, "label");
            builder.AddAttribute(13, "class", "m-0");
            builder.AddContent(14, _localize["Delayed"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "d-flex flex-column flex-md-row align-items-center");
            builder.AddMarkupContent(17, "<div class=\"mx-3\"><i class=\"fas fa-chevron-right\"></i></div>");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "d-flex flex-row align-items-center");
            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "class", "m-0");
            builder.AddContent(22, _localize["Update Date"]);
            builder.CloseElement();
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "ml-2");
            builder.OpenComponent<InputDate<DateTime>>(25);
            builder.AddAttribute(26, "class", "form-control");
            // Both inputs stay disabled until the delay box is ticked, and Validate ignores their
            // values when the update is not delayed.
            builder.AddAttribute(27, "disabled", !_telemetrySettingUpdateVM.IsDelayed);
            // PredictedDate starts at default(DateTime) because the view model never initialises
            // it.
            builder.AddAttribute(28, "Value", _telemetrySettingUpdateVM.PredictedDate);
            builder.AddAttribute(29, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, value => { _telemetrySettingUpdateVM.PredictedDate = value; }));
            // ValueExpression tells the EditContext which field is bound, so field-level
            // validation state can attach to it.
            builder.AddAttribute(30, "ValueExpression", (Expression<Func<DateTime>>)(() => _telemetrySettingUpdateVM.PredictedDate));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "d-flex flex-row ml-md-3 align-items-center");
            builder.OpenElement(33, "label");
            builder.AddAttribute(34, "class", "m-0");
            builder.AddContent(35, _localize["Update Time"]);
            builder.CloseElement();
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "ml-2");
            builder.OpenComponent<InputText>(38);
            // A time input yields text such as "14:30", which Validate turns into a 14 h 30 min
            // offset with TimeSpan.TryParse.
            builder.AddAttribute(39, "type", "time");
            builder.AddAttribute(40, "class", "form-control");
            builder.AddAttribute(41, "disabled", !_telemetrySettingUpdateVM.IsDelayed);
            builder.AddAttribute(42, "Value", _telemetrySettingUpdateVM.PredictedTime);
            builder.AddAttribute(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _telemetrySettingUpdateVM.PredictedTime = value; }));
            builder.AddAttribute(44, "ValueExpression", (Expression<Func<string>>)(() => _telemetrySettingUpdateVM.PredictedTime));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "container");
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "table-responsive");
            builder.AddAttribute(49, "style", "max-height: 400px");
            builder.OpenElement(50, "table");
            builder.AddAttribute(51, "class", "table table-bordered table-striped table-sm");
            builder.OpenElement(52, "thead");
            builder.AddAttribute(53, "class", "thead-light");
            builder.OpenElement(54, "tr");
            builder.AddMarkupContent(55, "<th></th>");
            builder.OpenElement(56, "th");
            builder.AddContent(57, _localize["Model"]);
            builder.CloseElement();
            builder.OpenElement(58, "th");
            builder.AddContent(59, _localize["Product Id"]);
            builder.CloseElement();
            builder.OpenElement(60, "th");
            builder.AddContent(61, _localize["IPV4 Address"]);
            builder.CloseElement();
            builder.OpenElement(62, "th");
            builder.AddContent(63, _localize["Firmware"]);
            builder.CloseElement();
            builder.OpenElement(64, "th");
            builder.AddContent(65, _localize["Description"]);
            builder.CloseElement();
            builder.OpenElement(66, "th");
            builder.AddContent(67, _localize["Result"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(68, "tbody");
            // One row is rendered per inherited product view model, and reusing the same sequence
            // numbers on each pass is the normal pattern for rows emitted in a loop.
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                builder.OpenElement(69, "tr");
                // The row's text colour comes from the inherited GetFrontColor for the product's
                // state.
                builder.AddAttribute(70, "style", "color:" + GetFrontColor(productUpdateVM.State));
                // Setting Unreachable products to unselected on every render keeps them out of
                // ProductIds, and ticking one triggers a re-render that clears the tick again.
                if (productUpdateVM.State == EProductState.Unreachable)
                {
                    productUpdateVM.IsSelected = false;
                }
                builder.OpenElement(71, "td");
                builder.OpenElement(72, "input");
                builder.AddAttribute(73, "type", "checkbox");
                // Together with the binder and SetUpdatesAttributeName below, this is the standard
                // two-way checkbox binding: the box shows IsSelected, and a change writes the new
                // bool back to that row's view model.
                builder.AddAttribute(74, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                builder.AddAttribute(75, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(value => productUpdateVM.IsSelected = value), productUpdateVM.IsSelected));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(76, "td");
                builder.AddContent(77, productUpdateVM.FirmwareVersion);
                builder.CloseElement();
                builder.OpenElement(78, "td");
                builder.AddContent(79, productUpdateVM.ProductId);
                builder.CloseElement();
                builder.OpenElement(80, "td");
                builder.AddContent(81, productUpdateVM.IPAddress);
                builder.CloseElement();
                builder.OpenElement(82, "td");
                builder.AddContent(83, productUpdateVM.FirmwareVersion);
                builder.CloseElement();
                builder.OpenElement(84, "td");
                builder.AddContent(85, productUpdateVM.Description);
                builder.CloseElement();
                builder.OpenElement(86, "td");
                builder.AddContent(87, productUpdateVM.StateDetails);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(90, "button");
            builder.AddAttribute(91, "class", "btn btn-primary");
            // Submitting raises EditForm's OnSubmit and so calls HandleValidSubmit.
            builder.AddAttribute(92, "type", "submit");
            builder.AddContent(93, _localize["Start"]);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
