/*
 * Renders a form for pushing an HTTPS certificate to chosen products, then sends one update
 * request built from that form. OnInitializedAsync creates the view model and wraps it in the edit
 * context. BuildRenderTree shows a spinner until that context exists, then an EditForm whose
 * content comes from BuildFormContent. File selection, the port box, the checkbox and the row
 * checkboxes all write into the same view model and product list. SendUpdateRequests reads them
 * back, calls the certificate update service and passes its result to HandleCreationResponses.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    /// <summary>
    /// Reuses the product list, edit context, localizer and response handling of
    /// BaseUpdateComponent, and adds the certificate file, port and HTTP-server settings.
    /// </summary>
    public class HttpsUpdateComponent : BaseUpdateComponent
    {
        /// <summary>
        /// Filled by Blazor dependency injection before initialization, and used only in
        /// SendUpdateRequests.
        /// </summary>
        [Inject]
        private HttpsCertificateUpdateService _httpsCertificateUpdateService { get; set; }

        private HttpsUpdateVM _httpsUpdateVM { get; set; }
        /// <summary>
        /// Text for the file picker label; it stays null until the first selection, so the label
        /// starts out empty.
        /// </summary>
        private string _selectedFileName;

        /// <inheritdoc />
        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();
            // The localizer is passed in so the view model can use translated text, and the edit
            // context wraps this same instance so validation and bindings act on the values that
            // are later sent.
            _httpsUpdateVM = new HttpsUpdateVM(_localize);
            // Once this is non-null, the next render shows the form instead of the spinner.
            _editContext = new(_httpsUpdateVM);
        }

        /// <summary>
        /// Called when files are selected by the user file explorer.
        /// </summary>
        private void OnFileSelection(InputFileChangeEventArgs e)
        {
            // Reads at most 10 files; InputFileChangeEventArgs throws if the user picked more than
            // that.
            _httpsUpdateVM.Files = e.GetMultipleFiles(10);
            // One file shows its own name, for example "cert.pem". Three files show "3 files", and
            // an empty selection shows "0 files".
            _selectedFileName = _httpsUpdateVM.Files.Count == 1 ? _httpsUpdateVM.Files[0].Name : _httpsUpdateVM.Files.Count.ToString() + " files";
        }

        /// <summary>
        /// Sends a single request for every ticked product, using the first chosen file and the
        /// current port and HTTP-server setting.
        /// </summary>
        public override async Task SendUpdateRequests()
        {
            // Only the first file is sent even when several were picked; the null-conditional
            // covers the case where no file has been chosen yet.
            IBrowserFile firmware = _httpsUpdateVM.Files?.FirstOrDefault();
            // With no file nothing is sent, and HandleCreationResponses is not called.
            if (firmware != null)
            {
                // Product ids come from the rows whose checkbox is ticked. Rows in the Unreachable
                // state were unticked during rendering, so their ids are never part of the array.
                var result = await _httpsCertificateUpdateService.CreateHttpsCertificateUpdatesAPI(firmware, new UpdateHttpsCertificateRequestDTO()
                {
                    DisableHttpServer = _httpsUpdateVM.IsHttpServerDisabled,
                    Port = _httpsUpdateVM.Port,
                    ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
                });
                HandleCreationResponses(result);
            }
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.AddContent(2, (string)_localize["Change the HTTPS certificate for the selected products"]);
            builder.CloseElement();

            // OnInitializedAsync sets the edit context, so until it runs only the heading and a
            // spinner are drawn. The spinner uses its own sequence number, which keeps it from
            // being diffed against the form.
            if (_editContext == null)
            {
                builder.OpenComponent<SpinnerComponent>(3);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<EditForm>(4);
            builder.AddComponentParameter(5, "EditContext", _editContext);
            // Submitting the form goes to HandleValidSubmit from the base class, whatever the
            // validation result.
            builder.AddComponentParameter(6, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            builder.AddComponentParameter(7, "class", "my-4 ");
            // The fragment ignores the EditContext it receives and draws BuildFormContent. That
            // method reads the component's own fields, which hold the same context.
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders the certificate settings, the product table and the start button.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // The validator checks data annotations on the view model, and the summary lists their
            // messages above the form.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid p-0 mb-3");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row mb-2 d-flex align-items-center");

            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", "col-3 m-0");
            builder.AddContent(8, (string)_localize["Upload a certificate (.pem)"]);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "col-3");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "custom-file");
            // With "multiple" set, the user can pick several files at once; OnFileSelection then
            // caps the count at 10.
            builder.OpenComponent<InputFile>(13);
            builder.AddComponentParameter(14, "class", "custom-file-input");
            builder.AddComponentParameter(15, "aria-describedby", "inputGroupFileAddon01");
            builder.AddComponentParameter(16, "multiple", true);
            builder.AddComponentParameter(17, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnFileSelection));
            builder.CloseComponent();
            builder.OpenElement(18, "label");
            builder.AddAttribute(19, "class", "custom-file-label");
            builder.AddAttribute(20, "style", "overflow: hidden;");
            // This shows the name or count worked out in OnFileSelection; it changes once the
            // component renders again after the change event.
            builder.AddContent(21, _selectedFileName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "label");
            builder.AddAttribute(23, "class", "col-3 m-0");
            builder.AddContent(24, (string)_localize["Tcp port for HTTPS server"]);
            builder.CloseElement();

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "col-3");
            // Value, ValueChanged and ValueExpression together make a two-way binding. The
            // expression lets the edit context match validation messages to the Port property.
            builder.OpenComponent<InputNumber<int>>(27);
            builder.AddComponentParameter(28, "class", "form-control input-nostep");
            builder.AddComponentParameter(29, "Value", _httpsUpdateVM.Port);
            builder.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => _httpsUpdateVM.Port = value));
            builder.AddComponentParameter(31, "ValueExpression", (Expression<Func<int>>)(() => _httpsUpdateVM.Port));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "row d-flex align-items-center");

            builder.OpenElement(34, "label");
            builder.AddAttribute(35, "class", "col-3 m-0");
            builder.AddContent(36, (string)_localize["Disable internal HTTP server"]);
            builder.CloseElement();

            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "col-3");
            // Bound in the same way as the port box, writing straight into IsHttpServerDisabled.
            builder.OpenComponent<InputCheckbox>(39);
            builder.AddComponentParameter(40, "type", "checkbox");
            builder.AddComponentParameter(41, "class", "custom-checkbox");
            builder.AddComponentParameter(42, "Value", _httpsUpdateVM.IsHttpServerDisabled);
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _httpsUpdateVM.IsHttpServerDisabled = value));
            builder.AddComponentParameter(44, "ValueExpression", (Expression<Func<bool>>)(() => _httpsUpdateVM.IsHttpServerDisabled));
            builder.CloseComponent();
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
            builder.AddContent(57, (string)_localize["Model"]);
            builder.CloseElement();
            builder.OpenElement(58, "th");
            builder.AddContent(59, (string)_localize["Product Id"]);
            builder.CloseElement();
            builder.OpenElement(60, "th");
            builder.AddContent(61, (string)_localize["IPV4 Address"]);
            builder.CloseElement();
            builder.OpenElement(62, "th");
            builder.AddContent(63, (string)_localize["Firmware"]);
            builder.CloseElement();
            builder.OpenElement(64, "th");
            builder.AddContent(65, (string)_localize["Description"]);
            builder.CloseElement();
            builder.OpenElement(66, "th");
            builder.AddContent(67, (string)_localize["Result"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(68, "tbody");
            // Each row reuses sequence numbers 69 to 87. Blazor allows this inside a loop, because
            // sequence numbers mark a place in the code, not a single element.
            foreach (ProductUpdateVM productUpdateVM in _productUpdateVMs)
            {
                builder.OpenElement(69, "tr");
                // The row color depends on the product state through GetFrontColor.
                builder.AddAttribute(70, "style", "color:" + GetFrontColor(productUpdateVM.State));
                // Done on every render, so a product that becomes Unreachable is unticked even if
                // the user had ticked it, and it is left out of the next request.
                if (productUpdateVM.State == EProductState.Unreachable)
                {
                    productUpdateVM.IsSelected = false;
                }

                builder.OpenElement(71, "td");
                builder.OpenElement(72, "input");
                builder.AddAttribute(73, "type", "checkbox");
                // This is a hand-written checkbox binding. The checked value is formatted from
                // IsSelected, and the onchange binder writes the browser's value back into that
                // row's view model.
                builder.AddAttribute(74, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                builder.AddAttribute(75, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => productUpdateVM.IsSelected = value, productUpdateVM.IsSelected));
                // Tells the renderer that the browser itself changes "checked", so later diffs
                // compare against the value the user set.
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
                // The Result column shows StateDetails for the product.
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
            // A submit button inside the EditForm triggers its OnSubmit callback, so no click
            // handler is needed here.
            builder.AddAttribute(92, "type", "submit");
            builder.AddContent(93, (string)_localize["Start"]);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
