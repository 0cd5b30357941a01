/*
 * Renders a Blazor form that sends web server setting updates to a chosen set of products and
 * submits them through the update service. Initialization builds a view model and an edit context
 * over it, and only a spinner is drawn until the edit context exists. The form has a settings
 * fieldset (mode, HTTP port, HTTPS port and certificate, each with its own selection checkbox), a
 * scheduling fieldset and a product table with a checkbox on each row, all reading and writing the
 * one shared view model. Selection flags are kept in step: choosing a port or HTTPS field also
 * selects the mode field, and changing the mode recomputes which port fields are selected.
 * SendUpdateRequests packs the selected product IDs, the optional UTC schedule, the field data and
 * an optional certificate file into one call.
 */
using Allanor.WaveManager.Client.Components.SharedEditableComponents;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public class WebServerUpdateComponent : BaseUpdateComponent
    {
        #region Attributes

        /// <summary>
        /// Holds both the scheduled time and the settings data the form edits. It is null until
        /// OnInitializedAsync assigns it, so the render code relies on the edit context check in
        /// BuildRenderTree, which is set only after this field.
        /// </summary>
        private WebServerUpdateVM? _webServerUpdateVM;

        #endregion

        #region Injected properties

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Declared nullable but dereferenced with ! when sending, so it must be registered for
        /// injection before SendUpdateRequests runs.
        /// </summary>
        [Inject]
        private WebServerUpdateService? _webServerUpdateService { get; set; }

        #endregion

        #region Protected methods

        protected override async Task OnInitializedAsync()
        {
            // The base task is awaited, so its work has finished before the view model and edit
            // context below are set.
            await base.OnInitializedAsync();
            // The view model is created before the edit context because EditContext takes it as
            // its model. Fields changed through the inputs are then tracked against this instance.
            _webServerUpdateVM = new WebServerUpdateVM(_localize);
            _editContext = new EditContext(_webServerUpdateVM);
        }

        /// <summary>
        /// Builds one request covering every selected product. For example, with three products of
        /// which two are checked, ProductIds holds those two IDs in list order.
        /// </summary>
        public override async Task SendUpdateRequests()
        {
            SharedWebServerUpdateRequestDTO requestDTO = new()
            {
                ProductIds = _productUpdateVMs!.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
                PredictedDateTime_Utc = _webServerUpdateVM!.PredictedDateTime?.ToUniversalTime(),
                Data = _webServerUpdateVM!.Data!.GetUpdateRequestDTO()
            };

            // The certificate file is only attached when the HTTPS fields are selected. A file
            // picked earlier and then deselected is left out of the upload.
            IBrowserFile? pemCertificateFile = _webServerUpdateVM!.Data!.AreHttpsFieldsSelected ? _webServerUpdateVM!.Data!.PemCertificationFile : null;

            HandleCreationResponses(await _webServerUpdateService!.CreateWebServerUpdatesAPI(requestDTO, pemCertificateFile));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Recomputes the port selections from the mode selection and what the current data
        /// enables. For example, with the mode field selected, HTTP enabled and HTTPS not enabled,
        /// the HTTP port becomes selected and the HTTPS port and certificate become unselected.
        /// With the mode field unselected, all three are cleared.
        /// </summary>
        private void HandleWebServerModeChanges()
        {
            _webServerUpdateVM!.Data!.IsHttpPortFieldSelected = _webServerUpdateVM!.Data!.IsHttpEnabled && _webServerUpdateVM!.Data!.IsWebServerModeFieldSelected;
            _webServerUpdateVM!.Data!.AreHttpsFieldsSelected = _webServerUpdateVM!.Data!.IsHttpsEnabled && _webServerUpdateVM!.Data!.IsWebServerModeFieldSelected;
        }

        /// <summary>
        /// Selecting any dependent field forces the mode field on, so a port is never sent without
        /// a mode. Deselecting a field leaves the mode selection as it is.
        /// </summary>
        private void HandleWebServerSettingChanges(bool isSelected)
        {
            if (isSelected)
            {
                _webServerUpdateVM!.Data!.IsWebServerModeFieldSelected = true;
                StateHasChanged();
            }
        }

        #endregion

        #region Rendering

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Blazor renders once while OnInitializedAsync is still awaiting the base task, so
            // this branch shows a spinner until the edit context is assigned.
            if (_editContext == null)
            {
                builder.OpenComponent<SpinnerComponent>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<EditForm>(1);
            builder.AddComponentParameter(2, nameof(EditForm.EditContext), _editContext);
            // EditForm's OnSubmit fires on every submit without running validation itself, so any
            // validation step is up to HandleValidSubmit.
            builder.AddComponentParameter(3, nameof(EditForm.OnSubmit), EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
            // The child content ignores the passed context and returns BuildFormContent as a
            // RenderFragment, because the edit context is already held in a field.
            builder.AddComponentParameter(4, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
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

            // Each region gives the called builder its own sequence number scope. This lets every
            // helper start numbering at 0 without clashing with the numbers used here.
            builder.OpenRegion(4);
            BuildNewSettingsFieldset(builder);
            builder.CloseRegion();

            builder.OpenRegion(5);
            BuildApplicationModeFieldset(builder);
            builder.CloseRegion();

            builder.OpenRegion(6);
            BuildProductsTable(builder);
            builder.CloseRegion();

            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "btn btn-primary");
            builder.AddAttribute(11, "type", "submit");
            builder.AddContent(12, _localize["Start"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildNewSettingsFieldset(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.AddAttribute(1, "class", "form-fieldset");
            builder.OpenElement(2, "legend");
            builder.AddAttribute(3, "class", "w-auto h4");
            builder.AddContent(4, _localize["New settings"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "form-row m-2");

            // Web server mode
            builder.OpenComponent<TSelectFieldComponent<EWebServerMode>>(7);
            builder.AddComponentParameter(8, "InputId", "WebServerMode");
            builder.AddComponentParameter(9, "InputLabel", _localize["Web server mode"].Value);
            builder.AddComponentParameter(10, "IsSelectionActivated", true);
            builder.AddComponentParameter(11, "IsSelected", _webServerUpdateVM!.Data!.IsWebServerModeFieldSelected);
            builder.AddComponentParameter(12, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, (bool isSelected) =>
            {
                _webServerUpdateVM!.Data!.IsWebServerModeFieldSelected = isSelected;
                HandleWebServerModeChanges();
            }));
            builder.AddComponentParameter(13, "Value", _webServerUpdateVM!.Data!.WebServerMode);
            builder.AddComponentParameter(14, "OnValueChanged", EventCallback.Factory.Create<object>(this, (object value) =>
            {
                // If parsing fails, webServerMode is left at the default, which is the value the
                // option list omits.
                Enum.TryParse(value.ToString(), out EWebServerMode webServerMode);
                _webServerUpdateVM!.Data!.WebServerMode = webServerMode;
                HandleWebServerModeChanges();
            }));
            builder.AddComponentParameter(15, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // The default enum value is skipped, so it never appears as a choice even though
                // it is what the field holds before a choice is made.
                foreach (EWebServerMode mode in Enum.GetValues<EWebServerMode>())
                {
                    if (mode != default)
                    {
                        optionsBuilder.OpenElement(0, "option");
                        // The option value is rendered from the enum, so OnValueChanged receives
                        // it as text and must parse it back.
                        optionsBuilder.AddAttribute(1, "value", (object)mode);
                        optionsBuilder.AddContent(2, mode.GetDescription());
                        optionsBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();

            // HTTP port
            builder.OpenComponent<TInputFieldComponent<int>>(16);
            builder.AddComponentParameter(17, "InputType", "number");
            builder.AddComponentParameter(18, "InputId", "WebServerHttpPort");
            builder.AddComponentParameter(19, "InputLabel", _localize["HTTP port"].Value);
            // The range 1 to 65535 matches valid TCP port numbers and is passed to the input
            // component as nullable bounds.
            builder.AddComponentParameter(20, "MinIntInput", (int?)1);
            builder.AddComponentParameter(21, "MaxIntInput", (int?)65535);
            builder.AddComponentParameter(22, "IsSelectionActivated", true);
            builder.AddComponentParameter(23, "IsSelected", _webServerUpdateVM!.Data!.IsHttpPortFieldSelected);
            builder.AddComponentParameter(24, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, (bool isSelected) =>
            {
                _webServerUpdateVM!.Data!.IsHttpPortFieldSelected = isSelected;
                HandleWebServerSettingChanges(isSelected);
            }));
            builder.AddComponentParameter(25, "Value", _webServerUpdateVM!.Data!.HttpPort);
            builder.AddComponentParameter(26, "OnValueChanged", EventCallback.Factory.Create<object>(this, (object value) =>
            {
                // Text that does not parse as an int stores 0, which lies outside the allowed port
                // range.
                int.TryParse(value.ToString(), out int httpPort);
                _webServerUpdateVM!.Data!.HttpPort = httpPort;
            }));
            // The HTTP port can only be edited when the current data has HTTP enabled.
            builder.AddComponentParameter(27, "IsDisabled", !_webServerUpdateVM!.Data!.IsHttpEnabled);
            builder.CloseComponent();

            // HTTPS port
            builder.OpenComponent<TInputFieldComponent<int>>(28);
            builder.AddComponentParameter(29, "InputType", "number");
            builder.AddComponentParameter(30, "InputId", "WebServerHttpsPort");
            builder.AddComponentParameter(31, "InputLabel", _localize["HTTPS port"].Value);
            builder.AddComponentParameter(32, "MinIntInput", (int?)1);
            builder.AddComponentParameter(33, "MaxIntInput", (int?)65535);
            builder.AddComponentParameter(34, "IsSelectionActivated", true);
            // The HTTPS port and the certificate share AreHttpsFieldsSelected. Ticking or clearing
            // either one therefore changes both checkboxes together.
            builder.AddComponentParameter(35, "IsSelected", _webServerUpdateVM!.Data!.AreHttpsFieldsSelected);
            builder.AddComponentParameter(36, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, (bool isSelected) =>
            {
                _webServerUpdateVM!.Data!.AreHttpsFieldsSelected = isSelected;
                HandleWebServerSettingChanges(isSelected);
            }));
            builder.AddComponentParameter(37, "Value", _webServerUpdateVM!.Data!.HttpsPort);
            builder.AddComponentParameter(38, "OnValueChanged", EventCallback.Factory.Create<object>(this, (object value) =>
            {
                int.TryParse(value.ToString(), out int httpsPort);
                _webServerUpdateVM!.Data!.HttpsPort = httpsPort;
            }));
            builder.AddComponentParameter(39, "IsDisabled", !_webServerUpdateVM!.Data!.IsHttpsEnabled);
            builder.CloseComponent();

            // HTTPS certificate
            builder.OpenComponent<TFileSelectionFieldComponent<IBrowserFile>>(40);
            builder.AddComponentParameter(41, "InputId", "WebServerHttpsCertificate");
            builder.AddComponentParameter(42, "InputLabel", _localize["Select a certificate file (.pem)"].Value);
            builder.AddComponentParameter(43, "IsSelectionActivated", true);
            builder.AddComponentParameter(44, "IsSelected", _webServerUpdateVM!.Data!.AreHttpsFieldsSelected);
            builder.AddComponentParameter(45, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, (bool isSelected) =>
            {
                _webServerUpdateVM!.Data!.AreHttpsFieldsSelected = isSelected;
                HandleWebServerSettingChanges(isSelected);
            }));
            builder.AddComponentParameter(46, "Value", _webServerUpdateVM!.Data!.PemCertificationFile);
            builder.AddComponentParameter(47, "OnValueChanged", EventCallback.Factory.Create<object>(this, (object value) =>
            {
                // The picked value is cast to IBrowserFile. It is only read again when
                // SendUpdateRequests attaches it to the upload.
                _webServerUpdateVM!.Data!.PemCertificationFile = (IBrowserFile)value;
            }));
            builder.AddComponentParameter(48, "IsDisabled", !_webServerUpdateVM!.Data!.IsHttpsEnabled);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildApplicationModeFieldset(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "fieldset");
            builder.AddAttribute(1, "class", "form-fieldset");
            builder.OpenElement(2, "legend");
            builder.AddAttribute(3, "class", "w-auto h4");
            builder.AddContent(4, _localize["Application mode"].Value);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "form-row m-2");
            builder.OpenComponent<UpdateDateTimeComponent>(7);
            // Only the chosen time is stored here. The UTC conversion happens when the request is
            // built.
            builder.AddComponentParameter(8, "OnPredictedDateTimeChanged", EventCallback.Factory.Create<DateTime?>(this, (DateTime? dateTime) =>
            {
                _webServerUpdateVM!.PredictedDateTime = dateTime;
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private void BuildProductsTable(RenderTreeBuilder builder)
        {
            // Bootstrap classes that hide the cell below the md breakpoint and show it as a table
            // cell from md upward.
            const string hiddenOnSmallScreensClass = "d-none d-md-table-cell align-self-center";

            (string Title, bool IsHiddenOnSmallScreens)[] headers =
            {
                ("Hostname", false),
                ("Product Id", true),
                ("Serial Number", true),
                ("IPV4 Address", false),
                ("Firmware", true),
                ("Description", true),
                ("Result", false)
            };

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "overflow-auto");
            builder.AddAttribute(4, "style", "max-height: 450px");
            builder.OpenElement(5, "table");
            builder.AddAttribute(6, "class", "table table-hover");

            builder.OpenElement(7, "thead");
            builder.AddAttribute(8, "class", "table-light no-wrap text-truncate");
            builder.OpenElement(9, "tr");
            // The empty header sits above the selection checkbox column, so the header count is
            // one more than the data columns.
            builder.AddMarkupContent(10, "<th></th>");
            foreach ((string title, bool isHiddenOnSmallScreens) in headers)
            {
                builder.OpenElement(11, "th");
                if (isHiddenOnSmallScreens)
                {
                    builder.AddAttribute(12, "class", hiddenOnSmallScreensClass);
                }
                // Header titles are used as localization keys. Their order must match the cells
                // array built for each row.
                builder.AddContent(13, _localize[title].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "tbody");
            builder.AddAttribute(15, "class", "text-truncate");
            // Sequence numbers repeat on each loop pass. Blazor diffs the rows by position, since
            // no key is set.
            foreach (ProductUpdateVM productUpdateVM in _productUpdateVMs!)
            {
                builder.OpenElement(16, "tr");
                // The row text colour comes from GetFrontColor applied to the product's update
                // state.
                builder.AddAttribute(17, "style", "color:" + GetFrontColor(productUpdateVM.State));

                builder.OpenElement(18, "td");
                builder.AddAttribute(19, "align", "center");
                builder.OpenElement(20, "input");
                builder.AddAttribute(21, "type", "checkbox");
                builder.AddAttribute(22, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                // The binder writes the checkbox value straight into the product's IsSelected.
                // SendUpdateRequests filters on that flag.
                builder.AddAttribute(23, "onchange", EventCallback.Factory.CreateBinder(this, (bool isSelected) => productUpdateVM.IsSelected = isSelected, productUpdateVM.IsSelected));
                // This tells Blazor that the onchange binding updates the checked property, so the
                // rendered checkbox stays in step with the view model.
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();

                (object? Value, bool IsHiddenOnSmallScreens)[] cells =
                {
                    (productUpdateVM.Hostname, false),
                    (productUpdateVM.ProductId, true),
                    (productUpdateVM.SerialNumber, true),
                    (productUpdateVM.IPAddress, false),
                    (productUpdateVM.FirmwareVersion, true),
                    (productUpdateVM.Description, true),
                    (productUpdateVM.StateDetails, false)
                };

                foreach ((object? value, bool isHiddenOnSmallScreens) in cells)
                {
                    builder.OpenElement(24, "td");
                    if (isHiddenOnSmallScreens)
                    {
                        builder.AddAttribute(25, "class", hiddenOnSmallScreensClass);
                    }
                    // Null values render as empty cells.
                    builder.AddContent(26, value);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }
            // Closes tbody. The next three closes end the table, the scrolling div and the outer
            // margin div in that order.
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
