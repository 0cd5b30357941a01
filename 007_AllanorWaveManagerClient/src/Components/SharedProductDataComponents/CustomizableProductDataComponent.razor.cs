/*
 * Renders, by hand through BuildRenderTree, a card that shows and edits customizable product data:
 * a title, an optional customization-method selector, tabs for system, wireless and network data,
 * and a CSV footer. OnInitialized picks the first tab from the data sections that exist, and the
 * render pass shows tab buttons under the same conditions. Only the child component of the current
 * tab is rendered, and it receives edit, selection and increment flags derived from the parameters
 * and the chosen method. The CSV footer exports a template of the selected fields through a
 * JavaScript download. It also imports a CSV file in staged validations, showing a modal and
 * clearing the import state at the first failing stage. Data is the state shared with the parent,
 * and every handler writes its results into it.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.CsvTools;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Enums;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using System.Text;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents
{
    public class CustomizableProductDataComponent : ComponentBase
    {
        /// <summary>
        /// Holds one of the three tab identifiers, or stays null when no data section exists; while
        /// null, no tab is marked active and no tab content is rendered.
        /// </summary>
        private string _currentTemplateTab;

        /// <summary>
        /// These identifiers are compared by string equality in TabCssClass, in OnInitialized and
        /// when choosing which child component to render.
        /// </summary>
        public static string SYSTEM_TAB_IDENTIFIER => "SystemTab";
        public static string WIRELESS_TAB_IDENTIFIER => "WirelessTab";
        public static string NETWORK_TAB_IDENTIFIER => "NetworkTab";
        

        /// <summary>
        /// Must be set before initialization, because OnInitialized dereferences it without a null
        /// check; the import handlers and the method selector mutate it in place.
        /// </summary>
        [Parameter]
        public CustomizableProductDataVM Data { get; set; }

        [Parameter]
        public string Title { get; set; }

        /// <summary>
        /// Combined with the customization state and method in BuildRenderTree before it is passed
        /// to the children.
        /// </summary>
        [Parameter] 
        public bool IsEditionActivated { get; set; } = false;

        [Parameter]
        public bool IsCustomizationActivated { get; set; } = false;

        [Parameter]
        public bool IsIncrementActivated { get; set; } = false;

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject] private IStringLocalizer<CustomizableProductDataComponent> _localize { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }

        #region Lifecycle methods #####################################################################################

        /// <summary>
        /// Chooses the starting tab by priority: system data first, then any wireless elements or
        /// interfaces, then network interfaces. Because it runs only once, a later change to Data
        /// does not move the selected tab.
        /// </summary>
        protected override void OnInitialized()
        {
            if (Data.CustomizableSystemData is not null)
                _currentTemplateTab = SYSTEM_TAB_IDENTIFIER;
            else if (Data.CustomizableWirelessElements?.Any() == true ||
                     Data.CustomizableWirelessInterfaces?.Any() == true)
                _currentTemplateTab = WIRELESS_TAB_IDENTIFIER;
            else if (Data.CustomizableNetworkInterfaces?.Any() == true)
                _currentTemplateTab = NETWORK_TAB_IDENTIFIER;
        }

        #endregion
        #region UI events  ############################################################################################

        /// <summary>
        /// Declared async void so it can be wrapped in an Action for the onclick callback. Any
        /// exception is only written to the console, and the user sees no toast.
        /// </summary>
        private async void OnExportCsvTemplateClicked()
        {
            try
            {
                // A true result here leads to the warning about selecting at least one
                // customization item, and no file is produced.
                if (Data.MustAnyFieldBeSelected(true))
                {
                    _toastService.ShowWarning(_localize["You must specify at least one customization item"]);
                    return;
                }

                // Built by Data from the fields currently selected, then encoded as UTF-8 bytes
                // for the JavaScript save function along with the file name and MIME type.
                var csvTemplateContent = Data.GetSelectedCsvCustomizationContent();

                // Download CSV template file
                await _jsRuntime.InvokeVoidAsync("SaveFileUsingTypedContent", $"CsvTemplate_{DateTime.Now.ToShortDateString()}.csv", Encoding.UTF8.GetBytes(csvTemplateContent), "text/csv;charset=utf-8");
            }
            catch (Exception e)
            {
                Console.WriteLine($"Cannot export CSV customization template, error: {e.Message}");
            }
        }

        /// <summary>
        /// Validates an uploaded CSV in stages: parse, per-row formatting, duplicate serial
        /// numbers, then applying the rows to Data. Each failing stage shows the errors modal
        /// through HandleImportErrorsAsync and stops. Only full success stores the resulting
        /// per-row view models.
        /// </summary>
        private async Task OnCustomizationFileChanged(InputFileChangeEventArgs e)
        {
            // A change event that carries no file is treated as a cleared selection, which wipes
            // the file name and any imported rows.
            var file = e.FileCount > 0 ? e.File : null;

            if (file is null)
            {
                ResetDataState();
                return;
            }

            try
            {
                // Set before parsing so the label can show the chosen file. Error paths through
                // HandleImportErrorsAsync clear it again, but the catch block leaves it as is.
                Data.CsvCustomizationFile = file.Name;

                // Passing the file's own size as the maximum keeps the default size limit of
                // OpenReadStream from rejecting larger files.
                using var stream = file.OpenReadStream(file.Size);
                using var reader = new StreamReader(stream);

                // Reads the whole file into one string and parses it. The result says whether the
                // text is structurally valid, gives the parsed rows and a text of errors.
                var (isValidFile, csvRows, errors) = CsvCustomizationRow.TryToGetCsvCustomizationRows(await reader.ReadToEndAsync());

                // The error text is added as a global error only when it is non-blank, so the
                // modal can open with an empty result.
                if (!isValidFile || csvRows == null)
                {
                    var csvImportResult = new CsvValidationResult();

                    if (!string.IsNullOrWhiteSpace(errors))
                    {
                        csvImportResult.GlobalErrors.Add(errors);
                    }

                    await HandleImportErrorsAsync(csvImportResult);

                    return;
                }

                var csvValidationResult = new CsvValidationResult();

                // Collects the formatting errors of the invalid rows only. Whether this stage
                // stops is decided by the IsValid property of CsvValidationResult.
                var csvLinesErrors = csvRows
                    .Where(r => !r.IsValid)
                    .SelectMany(r => r.FormattingErrors);

                csvValidationResult.CsvLineErrors.AddRange(csvLinesErrors);

                if (!csvValidationResult.IsValid)
                {
                    await HandleImportErrorsAsync(csvValidationResult);
                    return;
                }

                // Groups rows by serial number using the default equality of its type. For
                // example, rows with serials A, B and A form a group A of two, so the import stops
                // with a global error.
                if (csvRows.GroupBy(r => r.SerialNumber).Any(g => g.Count() > 1))
                {
                    var csvValidationResult1 = new CsvValidationResult();
                    csvValidationResult1.GlobalErrors.Add("One or more serial numbers are duplicated");

                    await HandleImportErrorsAsync(csvValidationResult1);

                    return;
                }

                // Gets the localizer so it can build its own messages. The returned object carries
                // IsValid, a Result for the modal and the view models built from the rows.
                var csvProductDataValidationResult = Data.TryToApplyCsvCustomizationRows(csvRows, _localize);

                if (!csvProductDataValidationResult.IsValid)
                {
                    await HandleImportErrorsAsync(csvProductDataValidationResult.Result);
                    return;
                }

                // Reached only when every stage passed, so these view models always come from a
                // fully validated file.
                Data.CsvCustomizableProductDataVMs = csvProductDataValidationResult.CustomizableProductDataVMs;
            }
            catch (Exception exception)
            {
                // The interpolated text is used as the localization key; when no entry matches,
                // the localizer returns that text itself.
                _toastService.ShowError(_localize[$"Cannot read file, error {exception.Message}"]);
            }
        }

        /// <summary>
        /// Uses an empty string and an empty list rather than null, so the file label and any
        /// readers of the list get a value.
        /// </summary>
        private void ResetDataState()
        {
            Data.CsvCustomizationFile = string.Empty;
            Data.CsvCustomizableProductDataVMs = new List<CustomizableProductDataVM>();
        }

        /// <summary>
        /// Clears the import state before opening the modal, so nothing from a rejected file stays
        /// on Data. Awaiting modal.Result makes the calling handler finish only after the user
        /// closes the modal. The result is passed untyped because both CsvValidationResult and the
        /// Result of the product-data validation reach this method.
        /// </summary>
        private async Task HandleImportErrorsAsync(object result)
        {
            ResetDataState();

            var csvProductDataResultTitle = _localize["CSV import errors"];
            var modalParams = new ModalParameters { { "Result", result } };

            var modal = _modalService.Show<CsvImportErrorComponent>(csvProductDataResultTitle, modalParams);
            await modal.Result;
        }

        #endregion
        #region Rendering ############################################################################################

        /// <summary>
        /// Sequence numbers are fixed per source position, so the renderer can diff consecutive
        /// renders; conditional blocks keep their own numbers whether or not they are emitted.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            string TabCssClass(string tab) => "nav-link custom-tab " + (_currentTemplateTab == tab ? "active" : "");

            var isManualMethod = Data.CustomizationMethod == ECustomizationMethod.Manual;
            // With edition on and customization off, children are editable. With both on, they are
            // editable only for the Manual method, so choosing Csv makes them read-only.
            var isChildEditionActivated = IsEditionActivated && (!IsCustomizationActivated || isManualMethod);
            // Increment is offered only with Manual customization, whatever
            // IsCustomizationActivated says.
            var isChildIncrementActivated = IsIncrementActivated && isManualMethod;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card my-3");
            // Added with no value, so it renders as a bare attribute.
            builder.AddAttribute(2, "disabled");

            // Header: title and customization method
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "row align-items-center");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col-md-4");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "fw-bold");
            builder.AddContent(16, Title);
            builder.CloseElement();
            builder.CloseElement();

            // The method selector is shown only while customization is on and versioning is off;
            // the version input further down needs versioning on instead.
            if (IsCustomizationActivated && !Data.IsCustomizationVersioningActivated)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "col-md-8");
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "row align-items-center");

                builder.OpenElement(23, "label");
                builder.AddAttribute(24, "for", "inputCustomizationMethod");
                builder.AddAttribute(25, "class", "col-sm-5 col-form-label text-end");
                builder.AddContent(27, _localize["Customization method"].Value);
                builder.CloseElement();

                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "col-sm-7");
                builder.OpenElement(32, "select");
                builder.AddAttribute(33, "class", "form-select");
                builder.AddAttribute(34, "id", "inputCustomizationMethod");
                builder.AddAttribute(35, "title", "Customization method");
                // The selected value is formatted from the current method, and the onchange binder
                // parses the chosen option back into ECustomizationMethod and assigns it to Data.
                builder.AddAttribute(36, "value", BindConverter.FormatValue(Data.CustomizationMethod, null));
                builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder<ECustomizationMethod>(this, value => Data.CustomizationMethod = value, Data.CustomizationMethod));
                // Tells the renderer that the browser updates the value attribute itself, which
                // keeps the binding in sync during diffing.
                builder.SetUpdatesAttributeName("value");

                foreach (ECustomizationMethod method in Enum.GetValues(typeof(ECustomizationMethod)))
                {
                    // The enum's default value is left out of the options, so only the other
                    // members can be chosen.
                    if (method == default(ECustomizationMethod))
                        continue;

                    builder.OpenElement(39, "option");
                    builder.AddAttribute(40, "value", method);
                    // The visible label comes from the enum's description through the shared
                    // GetDescription extension, while the option value is the member itself.
                    builder.AddContent(42, method.GetDescription());
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the row and the card header, whether or not the selector block was emitted.
            builder.CloseElement();
            builder.CloseElement();

            // Body: tabs and the selected tab content
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "card-body p-0");
            builder.OpenElement(47, "ul");
            builder.AddAttribute(48, "class", "nav nav-tabs");

            // Each tab button uses the same condition that lets OnInitialized pick that tab, so
            // the initial tab always has a button.
            if (Data.CustomizableSystemData != null)
            {
                builder.OpenElement(50, "li");
                builder.AddAttribute(51, "class", "nav-item");
                builder.OpenElement(53, "button");
                builder.AddAttribute(54, "type", "button");
                builder.AddAttribute(55, "class", TabCssClass(SYSTEM_TAB_IDENTIFIER));
                // The EventCallback re-renders the component after the field changes, which moves
                // the active class and swaps the content.
                builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _currentTemplateTab = SYSTEM_TAB_IDENTIFIER));
                builder.AddContent(58, _localize["System"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // The wireless tab button appears when wireless elements or wireless interfaces exist,
            // matching the condition used to open the wireless tab.
            if (Data.CustomizableWirelessElements?.Any() == true ||
                Data.CustomizableWirelessInterfaces?.Any() == true)
            {
                builder.OpenElement(59, "li");
                builder.AddAttribute(60, "class", "nav-item");
                builder.OpenElement(62, "button");
                builder.AddAttribute(63, "type", "button");
                builder.AddAttribute(64, "class", TabCssClass(WIRELESS_TAB_IDENTIFIER));
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _currentTemplateTab = WIRELESS_TAB_IDENTIFIER));
                builder.AddContent(67, _localize["Wireless"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (Data.CustomizableNetworkInterfaces?.Any() == true)
            {
                builder.OpenElement(68, "li");
                builder.AddAttribute(69, "class", "nav-item");
                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "type", "button");
                builder.AddAttribute(73, "class", TabCssClass(NETWORK_TAB_IDENTIFIER));
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _currentTemplateTab = NETWORK_TAB_IDENTIFIER));
                builder.AddContent(76, _localize["Network"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "border p-1 rounded overflow-auto");
            builder.AddAttribute(80, "style", "max-height: 30vh;");

            // Only the current tab's child is emitted, so switching tabs removes the previous
            // child component from the tree.
            if (_currentTemplateTab == SYSTEM_TAB_IDENTIFIER)
            {
                builder.OpenComponent<SystemDataComponent>(82);
                builder.AddComponentParameter(83, "Data", Data.CustomizableSystemData);
                builder.AddComponentParameter(84, "IsEditionActivated", isChildEditionActivated);
                builder.AddComponentParameter(85, "IsSelectionActivated", IsCustomizationActivated);
                builder.AddComponentParameter(86, "IsIncrementActivated", isChildIncrementActivated);
                builder.CloseComponent();
            }
            else if (_currentTemplateTab == WIRELESS_TAB_IDENTIFIER)
            {
                builder.OpenComponent<MultipleWirelessElementDataComponent>(87);
                // Both wireless lists are passed even though only one of them needs to be
                // non-empty for this tab to appear.
                builder.AddComponentParameter(88, "MultipleWirelessElementData", Data.CustomizableWirelessElements);
                builder.AddComponentParameter(89, "MultipleWirelessInterfaceData", Data.CustomizableWirelessInterfaces);
                builder.AddComponentParameter(90, "IsEditionActivated", isChildEditionActivated);
                builder.AddComponentParameter(91, "IsSelectionActivated", IsCustomizationActivated);
                builder.AddComponentParameter(92, "IsIncrementActivated", isChildIncrementActivated);
                builder.CloseComponent();
            }
            else if (_currentTemplateTab == NETWORK_TAB_IDENTIFIER)
            {
                builder.OpenComponent<MultipleNetworkInterfaceDataComponent>(93);
                builder.AddComponentParameter(94, "MultipleData", Data.CustomizableNetworkInterfaces);
                builder.AddComponentParameter(95, "IsEditionActivated", isChildEditionActivated);
                builder.AddComponentParameter(96, "IsSelectionActivated", IsCustomizationActivated);
                builder.AddComponentParameter(97, "IsIncrementActivated", isChildIncrementActivated);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();

            // Footer: CSV template export and CSV import
            if (IsCustomizationActivated && Data.CustomizationMethod == ECustomizationMethod.Csv)
            {
                builder.OpenElement(98, "div");
                builder.AddAttribute(99, "class", "card-footer");

                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "row align-items-center mb-2");

                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "col-md-5");
                builder.OpenElement(107, "button");
                builder.AddAttribute(108, "class", "btn btn-outline-secondary");
                builder.AddAttribute(109, "type", "button");
                builder.AddAttribute(110, "id", "exportCsVTemplate");
                builder.AddAttribute(111, "title", _localize["Export CSV template using the selected fields"].Value);
                // The Action wrapper means the callback does not await the export, so the
                // re-render can happen before the download finishes.
                builder.AddAttribute(112, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnExportCsvTemplateClicked)));
                builder.AddMarkupContent(114, "<i class=\"fas fa-file-csv\"></i>\r\n");
                builder.AddContent(115, _localize["Export CSV template"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(117, "label");
                builder.AddAttribute(118, "for", "inputCustomizationFile");
                builder.AddAttribute(119, "class", "col-md-3 col-form-label text-end");
                builder.AddContent(121, _localize["CSV customization file"].Value);
                builder.CloseElement();

                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "class", "col-md-4");
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "custom-file");
                builder.OpenComponent<InputFile>(129);
                builder.AddComponentParameter(130, "id", "inputCustomizationFile");
                builder.AddComponentParameter(131, "class", "custom-file-input");
                builder.AddComponentParameter(132, "accept", ".csv");
                // The callback awaits the returned task, so the component re-renders after
                // validation completes, showing the new file name or its cleared value.
                builder.AddComponentParameter(133, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnCustomizationFileChanged));
                builder.CloseComponent();
                builder.OpenElement(135, "label");
                builder.AddAttribute(136, "class", "custom-file-label text-truncate");
                // Shows the name stored at the start of the import, or an empty string after a
                // reset.
                builder.AddContent(138, Data.CsvCustomizationFile);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                // The version input appears only with versioning on, which is the case in which
                // the method selector above is hidden.
                if (Data.IsCustomizationVersioningActivated)
                {
                    builder.OpenElement(139, "div");
                    builder.AddAttribute(140, "class", "row align-items-center");
                    builder.AddMarkupContent(142, "<div class=\"col-md-5\"></div>");

                    builder.OpenElement(143, "label");
                    builder.AddAttribute(144, "for", "inputCustomizationVersion");
                    builder.AddAttribute(145, "class", "col-md-3 col-form-label text-end");
                    builder.AddContent(147, _localize["Customization version"].Value);
                    builder.CloseElement();

                    builder.OpenElement(149, "div");
                    builder.AddAttribute(150, "class", "col-md-4");
                    builder.OpenComponent<InputText>(152);
                    builder.AddComponentParameter(153, "id", "inputCustomizationVersion");
                    builder.AddComponentParameter(154, "class", "form-control");
                    builder.AddComponentParameter(155, "Value", Data.CustomizationVersion);
                    builder.AddComponentParameter(156, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Data.CustomizationVersion = value));
                    // InputText needs this expression to identify the bound field, and without it
                    // the input component throws when initialized.
                    builder.AddComponentParameter(157, "ValueExpression", (Expression<Func<string>>)(() => Data.CustomizationVersion));
                    builder.CloseComponent();
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Closes the outer card div opened at the start of the render pass.
            builder.CloseElement();
        }

        #endregion
    }
}
