/*
 * Renders a bulk license form: a spinner until the edit context exists, then an EditForm that
 * lists the passed licenses with a selection checkbox and a Result cell each. When IsForActivation
 * is true, level, duration and renewal inputs above the table write straight into the shared
 * update view model. Submitting goes to the base class HandleValidSubmit, which calls back into
 * ActivateSelectedProductLicensesAsync here for activation. That method sends one request entry
 * per selected id and hands the reply to HandleProductLicenseUpdateResponse, which fills the
 * Result cells of the matching rows.
 */
using System.Globalization;
using Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.LicenseComponents
{
    public class AwsProductLicenseUpdateComponent : BaseProductLicenseUpdateComponent
    {
        /// <summary>
        /// This property hides the base class localizer of the same name, so text rendered here
        /// comes from this component's resources, while the warning and confirmation texts built in
        /// the base class come from the base class resources.
        /// </summary>
        [Inject]
        protected IStringLocalizer<AwsProductLicenseUpdateComponent> _localize { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// The option values are the enum's integer values written in BuildLicenseSettings, so the
        /// posted string parses straight back. For example, a posted "3" becomes (ELicenseLevel)3.
        /// </summary>
        private void OnLicenseLevelChanged(ChangeEventArgs eventArgs)
        {
            _productLicenseUpdateVM.LicenseLevel = (ELicenseLevel)Convert.ToInt32(eventArgs.Value.ToString());
        }

        /// <summary>
        /// This works like the level handler, reading the integer option values written for each
        /// EState in BuildLicenseSettings.
        /// </summary>
        private void OnLicenseAutomaticRenewalStateChanged(ChangeEventArgs eventArgs)
        {
            _productLicenseUpdateVM.AutomaticRenewalState = (EState)Convert.ToInt32(eventArgs.Value.ToString());
        }

        /// <summary>
        /// Every selected id gets the same level, duration and renewal flag from the shared view
        /// model. The flag is true only when the state equals EState.Enabled, and every other state
        /// sends false. ToArray enumerates the deferred id query from the base class once, at this
        /// point.
        /// </summary>
        protected override async Task ActivateSelectedProductLicensesAsync(IEnumerable<string> selectedProductLicenseIds)
        {
            var requestDTO = new ActivateMultipleProductLicensesRequestDTO()
            {
                Requests = selectedProductLicenseIds.Select(pId => new ActivateProductLicenseRequestDTO()
                {
                    ProductId = pId,
                    LicenseLevel = _productLicenseUpdateVM.LicenseLevel,
                    DurationMonths = _productLicenseUpdateVM.DurationMonths,
                    IsAutomaticRenewalEnabled = _productLicenseUpdateVM.AutomaticRenewalState == EState.Enabled
                }).ToArray()
            };

            // The reply carries one result per item, and HandleProductLicenseUpdateResponse
            // matches each result back to its row by product id.
            var response = await _productService.ActivateMultipleProductLicensesAPI(requestDTO);
            HandleProductLicenseUpdateResponse(response);
        }

        public override Type GetProductLicenseUpdateComponentType() => typeof(AwsProductLicenseUpdateComponent);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // EditForm needs a non-null EditContext. Until the base initialization has created it,
            // only the spinner is rendered and the form is skipped.
            if (_editContext is null)
            {
                // The sequence numbers are fixed per source position so the renderer's diff can
                // match frames across renders. This branch uses its own number, distinct from
                // those of the form.
                builder.OpenComponent<SpinnerComponent>(197);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "EditContext", _editContext);
            // The callback is OnSubmit rather than OnValidSubmit, so it fires on every submit, and
            // HandleValidSubmit runs _editContext.Validate itself before doing anything.
            builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The EditContext argument of the fragment goes unused. The body reads this
            // component's fields directly.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                // The validator attaches the data annotation rules of the update view model to the
                // edit context, so the base Validate call and the summary below report them.
                formBuilder.OpenComponent<DataAnnotationsValidator>(4);
                formBuilder.CloseComponent();
                formBuilder.OpenComponent<ValidationSummary>(6);
                formBuilder.CloseComponent();

                formBuilder.OpenElement(8, "div");
                formBuilder.AddAttribute(9, "class", "container p-0 overflow-auto");

                // Deactivation needs only the selected rows, so the level, duration and renewal
                // inputs appear only when activating.
                if (IsForActivation)
                {
                    BuildLicenseSettings(formBuilder);
                }

                BuildProductLicenseTable(formBuilder);

                formBuilder.CloseElement();

                formBuilder.OpenElement(189, "div");
                formBuilder.AddAttribute(190, "class", "mt-3 d-flex justify-content-center");
                formBuilder.OpenElement(192, "button");
                formBuilder.AddAttribute(193, "class", "btn btn-primary");
                formBuilder.AddAttribute(194, "type", "submit");
                // The button label follows the same mode switch, showing update for activation and
                // deactivate otherwise.
                formBuilder.AddContent(196, IsForActivation ? _localize["Update"].Value : _localize["Deactivate"].Value);
                formBuilder.CloseElement();
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// The three inputs use raw onchange handlers instead of InputBase components, so the edit
        /// context receives no per-field change notices. Their values are validated only when the
        /// whole model is validated on submit.
        /// </summary>
        private void BuildLicenseSettings(RenderTreeBuilder builder)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "form-row m-2");

            builder.OpenElement(14, "label");
            builder.AddAttribute(15, "for", "inputLicenseLevel");
            builder.AddAttribute(16, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(18, _localize["New License Level"].Value);
            builder.CloseElement();

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "input-group");
            builder.AddAttribute(25, "data-bs-toggle", "tooltip");
            builder.AddAttribute(26, "title", _localize["Specify the product license level"].Value);
            builder.OpenElement(28, "select");
            builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnLicenseLevelChanged));
            builder.AddAttribute(30, "id", "inputLicenseLevel");
            builder.AddAttribute(31, "class", "form-select");
            // Only the levels the deployment manager reports are offered, and None is skipped so
            // it can't be chosen. If the view model holds a level that isn't offered, no option
            // carries selected and the browser shows the first one, while the model keeps its own
            // value until the user changes the select.
            foreach (ELicenseLevel licenseLevel in _deploymentManager.GetSupportedLicenseLevels())
            {
                if (licenseLevel == ELicenseLevel.None)
                {
                    continue;
                }

                builder.OpenElement(33, "option");
                builder.AddAttribute(34, "value", (int)licenseLevel);
                builder.AddAttribute(35, "selected", _productLicenseUpdateVM.LicenseLevel == licenseLevel);
                // The enum description serves as the localization key, and the localized text
                // becomes the option label.
                builder.AddContent(37, _localize[EnumExtensions.GetDescription(licenseLevel)].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(43, "label");
            builder.AddAttribute(44, "for", "inputLicenseDuration");
            builder.AddAttribute(45, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(47, _localize["New License Duration (month(s))"].Value);
            builder.CloseElement();

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "input-group");
            builder.AddAttribute(54, "data-bs-toggle", "tooltip");
            builder.AddAttribute(55, "title", _localize["Specify the duration of the product license in months. This determines how long the product license remains active before expiration"].Value);
            builder.OpenElement(57, "input");
            builder.AddAttribute(58, "type", "number");
            builder.AddAttribute(59, "id", "inputLicenseDuration");
            builder.AddAttribute(60, "class", "form-control");
            // min and step only shape the browser's number spinner. A typed value such as 0 still
            // reaches the binder and the view model.
            builder.AddAttribute(61, "min", "1");
            builder.AddAttribute(62, "step", "1");
            // Both formatting and parsing use the invariant culture, so the number round-trips the
            // same way in every UI culture. If parsing fails, the binder doesn't call the setter
            // and the old duration stays.
            builder.AddAttribute(63, "value", BindConverter.FormatValue(_productLicenseUpdateVM.DurationMonths, CultureInfo.InvariantCulture));
            builder.AddAttribute(64, "onchange", EventCallback.Factory.CreateBinder<int>(this, value => _productLicenseUpdateVM.DurationMonths = value, _productLicenseUpdateVM.DurationMonths, CultureInfo.InvariantCulture));
            // The browser changes the input's value attribute itself, and this call tells the
            // renderer so that its diff doesn't overwrite the user's edits.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(67, "label");
            builder.AddAttribute(68, "for", "inputLAutomaticRenewal");
            builder.AddAttribute(69, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(71, _localize["New Automatic License Renewal State"].Value);
            builder.CloseElement();

            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "input-group");
            builder.AddAttribute(78, "data-bs-toggle", "tooltip");
            builder.AddAttribute(79, "title", _localize["If enabled, an automatic attempt will be made at each license expiration to renew the product license using the selected license level"].Value);
            builder.OpenElement(81, "select");
            builder.AddAttribute(82, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnLicenseAutomaticRenewalStateChanged));
            builder.AddAttribute(83, "id", "inputLAutomaticRenewal");
            builder.AddAttribute(84, "class", "form-select");
            // Unlike the levels, every EState value is offered as a renewal choice, with none
            // filtered out.
            foreach (EState state in Enum.GetValues(typeof(EState)))
            {
                builder.OpenElement(86, "option");
                builder.AddAttribute(87, "value", (int)state);
                builder.AddAttribute(88, "selected", _productLicenseUpdateVM.AutomaticRenewalState == state);
                builder.AddContent(90, _localize[EnumExtensions.GetDescription(state)].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The table has one row per entry of _productLicenseVMs, in list order. The checkbox is
        /// two-way bound to IsSelected, which the base submit handler reads. The Result column
        /// stays empty until HandleProductLicenseUpdateResponse fills it.
        /// </summary>
        private void BuildProductLicenseTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "tablecontainer mt-3");
            builder.OpenElement(98, "table");
            builder.AddAttribute(99, "class", "table table-sm m-0");

            builder.OpenElement(101, "thead");
            builder.AddAttribute(102, "class", "table-light no-wrap text-truncate");
            builder.OpenElement(104, "tr");
            // This empty header sits over the checkbox column.
            builder.AddMarkupContent(106, "<th></th>");
            builder.OpenElement(107, "th");
            builder.AddContent(109, _localize["Product Id"].Value);
            builder.CloseElement();
            builder.OpenElement(111, "th");
            builder.AddContent(113, _localize["Old License Level"].Value);
            builder.CloseElement();
            builder.OpenElement(115, "th");
            // These classes hide the column below the medium breakpoint and show it as a table
            // cell from that breakpoint up. The matching body cells use the same classes.
            builder.AddAttribute(116, "class", "d-none d-md-table-cell");
            builder.AddContent(118, _localize["Old Automatic License Renewal State"].Value);
            builder.CloseElement();
            builder.OpenElement(120, "th");
            builder.AddAttribute(121, "class", "d-none d-md-table-cell");
            builder.AddContent(123, _localize["Old License Expiration Datetime"].Value);
            builder.CloseElement();
            builder.OpenElement(125, "th");
            builder.AddContent(127, _localize["Result"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(129, "tbody");
            builder.AddAttribute(130, "class", "text-truncate");
            foreach (ProductLicenseVM productLicenseVM in _productLicenseVMs)
            {
                builder.OpenElement(132, "tr");

                builder.OpenElement(134, "td");
                builder.AddAttribute(135, "align", "center");
                builder.OpenElement(137, "input");
                builder.AddAttribute(138, "type", "checkbox");
                builder.AddAttribute(139, "checked", BindConverter.FormatValue(productLicenseVM.IsSelected, (CultureInfo)null));
                // Since C# 5 each foreach iteration has its own productLicenseVM, so each row's
                // binder writes only to its own view model.
                builder.AddAttribute(140, "onchange", EventCallback.Factory.CreateBinder<bool>(this, value => productLicenseVM.IsSelected = value, productLicenseVM.IsSelected, (CultureInfo)null));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(143, "td");
                builder.AddContent(145, productLicenseVM.ProductId);
                builder.CloseElement();

                builder.OpenElement(147, "td");
                builder.OpenElement(149, "div");
                builder.AddAttribute(150, "class", "my-1 d-flex align-items-center");
                builder.OpenElement(152, "i");
                // The view model supplies the icon's class list, and " me-2" adds spacing before
                // the level text.
                builder.AddAttribute(153, "class", productLicenseVM.LevelIcon + " me-2");
                builder.AddAttribute(154, "aria-hidden", "true");
                builder.CloseElement();
                builder.AddContent(157, productLicenseVM.Level);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(159, "td");
                builder.AddAttribute(160, "class", "d-none d-md-table-cell text-center");
                builder.OpenElement(162, "div");
                builder.AddAttribute(163, "class", "my-1 d-flex align-items-center");
                builder.OpenElement(165, "i");
                builder.AddAttribute(166, "class", productLicenseVM.AutomaticRenewalStateIcon + " me-2");
                builder.AddAttribute(167, "aria-hidden", "true");
                builder.CloseElement();
                builder.AddContent(170, productLicenseVM.AutomaticRenewalState);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(172, "td");
                builder.AddAttribute(173, "class", "d-none d-md-table-cell text-center");
                builder.OpenElement(175, "div");
                builder.AddAttribute(176, "class", "my-1 d-flex align-items-center");
                builder.OpenElement(178, "i");
                builder.AddAttribute(179, "class", productLicenseVM.ExpirationDateTimeIcon + " me-2");
                builder.AddAttribute(180, "aria-hidden", "true");
                builder.CloseElement();
                builder.AddContent(183, productLicenseVM.ExpirationDateTime);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(185, "td");
                // The Result cell shows "Success" or an "Error : " message once a response has
                // been applied.
                builder.AddContent(187, productLicenseVM.Result);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
