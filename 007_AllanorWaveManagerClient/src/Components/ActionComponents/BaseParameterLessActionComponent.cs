/*
 * Renders the shared form for actions that need no extra input. Until the base class has built
 * _editContext it shows only a spinner. After that it renders an EditForm bound to that context,
 * with a validation summary and a scrollable table holding one row per product view model. Each
 * row has a selection checkbox, the product's details and its current StateDetails text, and is
 * coloured by GetFrontColor. The submit button triggers the inherited HandleActionSubmit and is
 * disabled while _isInProgress is true.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ActionComponents
{
    public abstract class BaseParameterLessActionComponent : BaseActionComponent
    {

        /// <summary>
        /// Hides the base localizer for this class only, so the header texts below are looked up
        /// against this component's resources, while toasts and "In Progress" raised by base
        /// methods still use the base localizer.
        /// </summary>
        [Inject] private new IStringLocalizer<BaseParameterLessActionComponent> _localize { get; set; }


        [Inject] private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }


        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // _editContext is null until OnInitializedAsync finishes loading the settings, so the
            // first render takes the spinner branch.
            if (_editContext != null)
            {
                

                __builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.EditForm>(0);
                __builder.AddAttribute(1, "EditContext", _editContext);
                // Submit is routed to HandleActionSubmit, which runs the validation, selection and
                // online checks before any request is sent.
                __builder.AddAttribute(2, "OnSubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Forms.EditContext>(this, this.HandleActionSubmit));
                // The child content receives the form's EditContext as context, but the body reads
                // the component's own fields instead.
                __builder.AddAttribute(3, "ChildContent", new Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>((context) => (__builder2) =>
                {
                    // Enables data-annotation validation on the form's model, and the summary next
                    // to it lists any errors that Validate finds.
                    __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.DataAnnotationsValidator>(4);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(5, "\r\n        ");
                    __builder2.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationSummary>(6);
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(7, "\r\n\r\n        ");
                    __builder2.OpenElement(8, "div");
                    __builder2.AddAttribute(9, "class", "container-fluid no-gutters p-0 mb-2");
                    __builder2.OpenElement(10, "div");
                    __builder2.AddAttribute(11, "class", "row mb-3");
                    __builder2.OpenElement(12, "div");
                    __builder2.AddAttribute(13, "class", "container-fluid no-gutters");
                    __builder2.OpenElement(14, "div");
                    __builder2.AddAttribute(15, "class", "row mt-2 overflow-auto");
                    // Caps the table height so that long product lists scroll inside the form and
                    // the Start button stays in view.
                    __builder2.AddAttribute(16, "style", "max-height: 450px");
                    __builder2.OpenElement(17, "table");
                    __builder2.AddAttribute(18, "class", "table table-hover");
                    __builder2.OpenElement(19, "thead");
                    __builder2.AddAttribute(20, "class", "table-light no-wrap text-truncate");
                    __builder2.OpenElement(21, "tr");
                    // The first header cell is left empty because it sits above the selection
                    // checkboxes.
                    __builder2.AddMarkupContent(22, "<th></th>\r\n                                    ");
                    __builder2.OpenElement(23, "th");
                    __builder2.AddContent(24, _localize["Hostname"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(25, "\r\n                                    ");
                    __builder2.OpenElement(26, "th");
                    // Columns with d-none d-md-table-cell are hidden on narrow screens, leaving
                    // hostname, IP address and result visible there.
                    __builder2.AddAttribute(27, "class", "d-none d-md-table-cell align-self-center");
                    __builder2.AddContent(28, _localize["Product Id"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(29, "\r\n                                    ");
                    __builder2.OpenElement(30, "th");
                    __builder2.AddContent(31, _localize["IPV4 Address"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(32, "\r\n                                    ");
                    __builder2.OpenElement(33, "th");
                    __builder2.AddAttribute(34, "class", "d-none d-md-table-cell align-self-center");
                    __builder2.AddContent(35, _localize["Firmware"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(36, "\r\n                                    ");
                    __builder2.OpenElement(37, "th");
                    __builder2.AddAttribute(38, "class", "d-none d-md-table-cell align-self-center");
                    __builder2.AddContent(39, _localize["Description"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(40, "\r\n                                    ");
                    __builder2.OpenElement(41, "th");
                    __builder2.AddContent(42, _localize["Result"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(43, "\r\n                            ");
                    __builder2.OpenElement(44, "tbody");
                    __builder2.AddAttribute(45, "class", "text-truncate");
                    // Every view model gets a row whether or not it is selected; the sequence
                    // numbers inside the loop repeat on each pass, as the renderer diffs by
                    // position.
                    foreach (var productActionVM in _productActionVMs)
                    {
                        __builder2.OpenElement(46, "tr");
                        // With no settings or an unlisted state the style becomes "color:" with no
                        // value, so the row keeps its inherited colour.
                        __builder2.AddAttribute(47, "style", "color:" + GetFrontColor(productActionVM.State));
                        __builder2.OpenElement(48, "td");
                        __builder2.AddAttribute(49, "align", "center");
                        __builder2.OpenElement(50, "input");
                        __builder2.AddAttribute(51, "type", "checkbox");
                        // Writes the current selection into the checkbox as a formatted boolean.
                        __builder2.AddAttribute(52, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(productActionVM.IsSelected));
                        // Two-way binding: each change event writes the new checked value back
                        // into IsSelected, which HandleActionSubmit later filters on.
                        __builder2.AddAttribute(53, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => productActionVM.IsSelected = __value, productActionVM.IsSelected, null));
                        // Tells the renderer that the change event updates the checked attribute,
                        // so the rendered state and IsSelected stay in step.
                        __builder2.SetUpdatesAttributeName("checked");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(54, "\r\n                                        ");
                        __builder2.OpenElement(55, "td");
                        __builder2.AddContent(56, productActionVM.Hostname);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(57, "\r\n                                        ");
                        __builder2.OpenElement(58, "td");
                        __builder2.AddAttribute(59, "class", "d-none d-md-table-cell align-self-center");
                        __builder2.AddContent(60, productActionVM.ProductId);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(61, "\r\n                                        ");
                        __builder2.OpenElement(62, "td");
                        __builder2.AddContent(63, productActionVM.IPAddress);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(64, "\r\n                                        ");
                        __builder2.OpenElement(65, "td");
                        __builder2.AddAttribute(66, "class", "d-none d-md-table-cell align-self-center");
                        __builder2.AddContent(67, productActionVM.FirmwareVersion);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(68, "\r\n                                        ");
                        __builder2.OpenElement(69, "td");
                        __builder2.AddAttribute(70, "class", "d-none d-md-table-cell align-self-center");
                        __builder2.AddContent(71, productActionVM.Description);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(72, "\r\n                                        ");
                        __builder2.OpenElement(73, "td");
                        // Shows "In Progress" while requests run and, afterwards, whatever text
                        // HandleActionResponses stored for this product id.
                        __builder2.AddContent(74, productActionVM.StateDetails);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(75, "\r\n        ");
                    __builder2.OpenElement(76, "div");
                    __builder2.AddAttribute(77, "class", "mt-3 d-flex justify-content-center");
                    __builder2.OpenElement(78, "button");
                    __builder2.AddAttribute(79, "class", "btn btn-primary");
                    __builder2.AddAttribute(80, "type", "submit");
                    // Disabled while SendActionRequests is awaited, which prevents a second submit
                    // during a running action.
                    __builder2.AddAttribute(81, "disabled", _isInProgress);
                    // The label uses Localize rather than the _localize field declared above.
                    __builder2.AddContent(82, Localize["Start"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    
                }));
                __builder.CloseComponent();
                
            }
            else
            {
                // Placeholder shown until the EditContext exists.
                __builder.OpenComponent<Allanor.WaveManager.Client.Components.SharedComponents.SpinnerComponent>(83);
                __builder.CloseComponent();
            }
        }
    }
}
