/*
 * Renders a Blazor form that builds one filtered wireless interface update request for the
 * products held in the base class's _productUpdateVMs. On initialization it fetches the wireless
 * interfaces of every listed product. It fills the SSID, role, security mode and label filter
 * choices from their distinct values and preselects the first of each. When exactly one product is
 * listed, it then prefills the new-settings data from that product's interface matching the chosen
 * SSID. BuildRenderTree shows a spinner until the edit context exists, then the form with filter
 * fields, a settings editor, a date picker and a product table with selection checkboxes.
 * SendUpdateRequests packs the checked products, the view model's filters and the edited data into
 * one request and hands the service's responses to the base class.
 */
using Allanor.WaveManager.Client.Components.SharedEditableComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    /// <summary>
    /// Specific component to manage wireless interface updates.
    /// </summary>
    public class WirelessInterfaceUpdateComponent : BaseUpdateComponent
    {
        /// <summary>
        /// View model of the component.
        /// </summary>
        private WirelessInterfaceUpdateVM? _wirelessInterfaceUpdateVM;

        /// <summary>
        /// Injected service to manage updates.
        /// </summary>
        [Inject]
        private WirelessInterfaceUpdateService _wirelessInterfaceUpdateService { get; set; }

        /// <summary>
        /// Injected service to manage network items.
        /// </summary>
        [Inject]
        private WirelessInterfaceService _wirelessInterfaceService { get; set; }

        /// <summary>
        /// Initialization of the component.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // _localize and _productUpdateVMs, used below, are not declared here and come from the
            // base class.
            base.OnInitializedAsync();

            _wirelessInterfaceUpdateVM = new WirelessInterfaceUpdateVM(_localize);
            // BuildRenderTree shows the spinner only while _editContext is null. This assignment
            // happens before the first await, so Blazor's render at that await already shows the
            // form, with filter option lists that are still empty.
            _editContext = new EditContext(_wirelessInterfaceUpdateVM);

            // Every listed product is queried here, whether or not its IsSelected flag is set;
            // only SendUpdateRequests looks at IsSelected.
            var selectedProductIds = _productUpdateVMs.Select(p => p.ProductId);
            var selectProductWirelessInterfaces = new List<WirelessInterfaceDTO>();

            // Requests run one after another, one per product, and their results are appended in
            // product order; with three products that is three awaited calls.
            foreach (var selectedProductId in selectedProductIds)
            {
                selectProductWirelessInterfaces.AddRange(await _wirelessInterfaceService.GetFilteredProductItemsAPI(selectedProductId));
            }

            // Example: product A returns SSIDs X and Y and product B returns Y and Z, so the
            // entries become X, Y, Z and the filter value becomes X.
            _wirelessInterfaceUpdateVM!.Filter.SsidFilterEntries = selectProductWirelessInterfaces.Select(wi => wi.Ssid).Distinct().ToList();
            // When no product returned any wireless interface, the filters keep default values.
            // Distinct() keeps first-seen order, so the default is the SSID of the first
            // interface of the first product.
            _wirelessInterfaceUpdateVM!.Filter.Ssid = _wirelessInterfaceUpdateVM.Filter.SsidFilterEntries.FirstOrDefault();

            // Roles, security modes and labels follow the same pattern: the distinct values become
            // the select options and the first one becomes the current filter value.
            _wirelessInterfaceUpdateVM!.Filter.RoleFilterEntries = selectProductWirelessInterfaces.Select(wi => wi.Role).Distinct().ToList();
            _wirelessInterfaceUpdateVM!.Filter.Role = _wirelessInterfaceUpdateVM.Filter.RoleFilterEntries.FirstOrDefault();

            _wirelessInterfaceUpdateVM!.Filter.SecurityModeFilterEntries = selectProductWirelessInterfaces.Select(wi => wi.SecurityMode).Distinct().ToList();
            _wirelessInterfaceUpdateVM!.Filter.SecurityMode = _wirelessInterfaceUpdateVM.Filter.SecurityModeFilterEntries.FirstOrDefault();

            _wirelessInterfaceUpdateVM!.Filter.WirelessElementLabelFilterEntries = selectProductWirelessInterfaces.Select(wi => wi.WirelessElementLabel).Distinct().ToList();
            _wirelessInterfaceUpdateVM!.Filter.WirelessElementLabel = _wirelessInterfaceUpdateVM.Filter.WirelessElementLabelFilterEntries.FirstOrDefault();

            // Runs after the filters are set because InitializeData matches the product's
            // interfaces on Filter.Ssid.
            await InitializeData();
        }

        /// <summary>
        /// Sends update requests for the wireless interface updates.
        /// </summary>
        public override async Task SendUpdateRequests()
        {
            // ProductIds holds only the products whose checkbox is ticked in the table, unlike
            // initialization, which read every listed product.
            SharedFilteredWirelessInterfaceUpdateRequestDTO updateRequest = new SharedFilteredWirelessInterfaceUpdateRequestDTO()
            {
                ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
                PredictedDateTime_Utc = _wirelessInterfaceUpdateVM!.PredictedDateTime?.ToUniversalTime(),
                Filters = _wirelessInterfaceUpdateVM.Filter.GetFilterFields(),
                FilterLogicalOperator = Shared.Enums.EUpdateFilterLogicalOperator.And,
                Data = _wirelessInterfaceUpdateVM!.Data.GetUpdateRequestDTO()
            };
            // HandleCreationResponses, from the base class, receives the service's result.
            HandleCreationResponses(await _wirelessInterfaceUpdateService.CreateWirelessInterfaceUpdatesAPI(updateRequest));
        }

        /// <summary>
        /// Event when filters change, triggering the initialization of wireless interface data.
        /// </summary>
        private async Task InitializeData()
        {
            // Prefills Data from an existing interface so the new-settings section starts from
            // that interface's current values.
            WirelessInterfaceDTO? selectedProductWI = null;

            // Prefill happens only when exactly one product is listed; with zero or several
            // products, Data keeps whatever values it already has.
            if (_productUpdateVMs.Count == 1)
            {
                var productUpdateVM = _productUpdateVMs.First();

                // The interface list is fetched again and matched on SSID alone; role, security
                // mode and label filters do not affect which interface is chosen, and the first
                // SSID match wins.
                selectedProductWI = (await _wirelessInterfaceService.GetFilteredProductItemsAPI(productUpdateVM.ProductId))
                .Where(wi => wi.Ssid == _wirelessInterfaceUpdateVM!.Filter.Ssid)
                .FirstOrDefault();
            }
            if (selectedProductWI != null)
            {
                _wirelessInterfaceUpdateVM!.Data.Role = selectedProductWI.Role;
                _wirelessInterfaceUpdateVM!.Data.Ssid = selectedProductWI.Ssid;
                _wirelessInterfaceUpdateVM!.Data.SecurityMode = selectedProductWI.SecurityMode;
                // A null security key is stored as an empty string, so Data.SecurityKey is never
                // set to null here.
                _wirelessInterfaceUpdateVM!.Data.SecurityKey = selectedProductWI.SecurityKey ?? string.Empty;
            }
        }

        /// <summary>
        /// Builds the layout of the component: a spinner while loading, then the update form.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Covers the window before OnInitializedAsync has created the edit context.
            if (_editContext == null)
            {
                builder.OpenComponent<SpinnerComponent>(0);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<EditForm>(1);
            builder.AddComponentParameter(2, "EditContext", _editContext);
            // EditForm hands every submit to OnSubmit without validating first, so
            // HandleValidSubmit from the base class decides what happens next.
            builder.AddComponentParameter(3, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(HandleValidSubmit)));
            // The lambda ignores the EditContext it receives and uses BuildFormContent, converted
            // to a RenderFragment, as the form body.
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the content of the update form.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // The validator reads data annotations on the view model through the cascaded
            // EditContext, and the summary lists the resulting messages.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container p-0 overflow-auto");

            // Selection criteria
            builder.OpenElement(4, "fieldset");
            builder.AddAttribute(5, "class", "form-fieldset");
            BuildLegend(builder, 6, "Selection criteria");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "form-row m-2");

            // Each select field gets its own sequence number (9 to 12), and BuildSelectField wraps
            // its content in a region keyed on that number.
            BuildSelectField(builder, 9, "WirelessInterfaceFilterSsid", "SSID",
                _wirelessInterfaceUpdateVM!.Filter.IsSsidFieldSelected,
                isSelected => _wirelessInterfaceUpdateVM.Filter.IsSsidFieldSelected = isSelected,
                _wirelessInterfaceUpdateVM.Filter.Ssid,
                async value =>
                {
                    // An SSID change awaits InitializeData, so with one product the new-settings
                    // section is refilled from the interface with the newly chosen SSID.
                    _wirelessInterfaceUpdateVM.Filter.Ssid = value.ToString();
                    // The prefill is awaited, then the component re-renders with the new values.
                    await InitializeData();
                    StateHasChanged();
                },
                _wirelessInterfaceUpdateVM.Filter.SsidFilterEntries,
                ssid => ssid);

            // A role change only stores the value; it does not rerun InitializeData.
            BuildSelectField(builder, 10, "WirelessInterfaceFilterRole", "Wireless role",
                _wirelessInterfaceUpdateVM.Filter.IsRoleFieldSelected,
                isSelected => _wirelessInterfaceUpdateVM.Filter.IsRoleFieldSelected = isSelected,
                _wirelessInterfaceUpdateVM.Filter.Role,
                value =>
                {
                    // Parses the posted option value back into the enum. If parsing fails,
                    // TryParse leaves role at the enum's default value, and that becomes the
                    // filter.
                    Enum.TryParse(value.ToString(), out EWirelessRole role);
                    _wirelessInterfaceUpdateVM.Filter.Role = role;
                },
                _wirelessInterfaceUpdateVM.Filter.RoleFilterEntries,
                role => role.GetDescription());

            BuildSelectField(builder, 11, "WirelessInterfaceFilterSecurityMode", "Security mode",
                _wirelessInterfaceUpdateVM.Filter.IsSecurityModeFieldSelected,
                isSelected => _wirelessInterfaceUpdateVM.Filter.IsSecurityModeFieldSelected = isSelected,
                _wirelessInterfaceUpdateVM.Filter.SecurityMode,
                value =>
                {
                    // Same parsing as for the role: a failed parse sets the security mode filter
                    // to the enum's default.
                    Enum.TryParse(value.ToString(), out EWirelessSecurityMode securityMode);
                    _wirelessInterfaceUpdateVM.Filter.SecurityMode = securityMode;
                },
                _wirelessInterfaceUpdateVM.Filter.SecurityModeFilterEntries,
                securityMode => securityMode.GetDescription());

            // A label change reruns InitializeData, but that method matches on SSID only, so the
            // prefill depends on the current SSID filter, not on the label.
            BuildSelectField(builder, 12, "WirelessInterfaceFilterWirelessElementLabel", "Wireless description",
                _wirelessInterfaceUpdateVM.Filter.IsWirelessElementLabelFieldSelected,
                isSelected => _wirelessInterfaceUpdateVM.Filter.IsWirelessElementLabelFieldSelected = isSelected,
                _wirelessInterfaceUpdateVM.Filter.WirelessElementLabel,
                async value =>
                {
                    _wirelessInterfaceUpdateVM.Filter.WirelessElementLabel = value.ToString();
                    await InitializeData();
                    StateHasChanged();
                },
                _wirelessInterfaceUpdateVM.Filter.WirelessElementLabelFilterEntries,
                label => label);

            builder.CloseElement();
            builder.CloseElement();

            // New settings
            builder.OpenElement(13, "fieldset");
            builder.AddAttribute(14, "class", "form-fieldset");
            BuildLegend(builder, 15, "New settings");
            // This editor receives the same Data object that InitializeData fills and
            // SendUpdateRequests reads, so edits flow directly into the request.
            builder.OpenComponent<WirelessInterfaceDataComponent>(16);
            builder.AddComponentParameter(17, "Data", _wirelessInterfaceUpdateVM.Data);
            builder.AddComponentParameter(18, "IsEditionActivated", true);
            builder.AddComponentParameter(19, "IsSelectionActivated", true);
            // The increment option is enabled only when more than one product is listed.
            builder.AddComponentParameter(20, "IsIncrementActivated", _productUpdateVMs.Count > 1);
            builder.CloseComponent();
            builder.CloseElement();

            // Application mode
            builder.OpenElement(21, "fieldset");
            builder.AddAttribute(22, "class", "form-fieldset");
            BuildLegend(builder, 23, "Application mode");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "form-row m-2");
            builder.OpenComponent<UpdateDateTimeComponent>(26);
            // Stores the chosen date on the view model, and SendUpdateRequests later converts it
            // to UTC.
            builder.AddComponentParameter(27, "OnPredictedDateTimeChanged",
                EventCallback.Factory.Create<DateTime?>(this, (DateTime? dateTime) => _wirelessInterfaceUpdateVM.PredictedDateTime = dateTime));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Products
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "mt-2");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "overflow-auto");
            builder.AddAttribute(32, "style", "max-height: 450px");
            builder.OpenElement(33, "table");
            builder.AddAttribute(34, "class", "table table-hover");

            builder.OpenElement(35, "thead");
            builder.AddAttribute(36, "class", "table-light no-wrap text-truncate");
            builder.OpenElement(37, "tr");
            builder.AddMarkupContent(38, "<th></th>");
            BuildHeaderCell(builder, 39, "Hostname", null);
            BuildHeaderCell(builder, 40, "Product Id", "d-none d-md-table-cell align-self-center");
            BuildHeaderCell(builder, 41, "Serial Number", "d-none d-md-table-cell align-self-center");
            BuildHeaderCell(builder, 42, "Default IP Address", null);
            BuildHeaderCell(builder, 43, "Firmware", "d-none d-md-table-cell align-self-center");
            BuildHeaderCell(builder, 44, "Description", "d-none d-md-table-cell align-self-center");
            BuildHeaderCell(builder, 45, "Result", null);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(46, "tbody");
            builder.AddAttribute(47, "class", "text-truncate");
            // One row per listed product. Sequence numbers repeat on each pass of the loop, which
            // Blazor accepts for sibling elements built at the same position.
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                builder.OpenElement(48, "tr");
                // GetFrontColor comes from the base class and maps the product's update state to a
                // text color.
                builder.AddAttribute(49, "style", "color:" + GetFrontColor(productUpdateVM.State));

                builder.OpenElement(50, "td");
                builder.AddAttribute(51, "align", "center");
                builder.OpenElement(52, "input");
                builder.AddAttribute(53, "type", "checkbox");
                // Two-way binding by hand: checked shows IsSelected, onchange writes the new
                // checkbox state back through the binder, and SetUpdatesAttributeName keeps the
                // renderer's copy of checked in step with the browser.
                builder.AddAttribute(54, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                builder.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, isSelected => productUpdateVM.IsSelected = isSelected, productUpdateVM.IsSelected));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();

                BuildCell(builder, 56, productUpdateVM.Hostname, null);
                BuildCell(builder, 57, productUpdateVM.ProductId, "d-none d-md-table-cell align-self-center");
                BuildCell(builder, 58, productUpdateVM.SerialNumber, "d-none d-md-table-cell align-self-center");
                BuildCell(builder, 59, productUpdateVM.IPAddress, null);
                BuildCell(builder, 60, productUpdateVM.FirmwareVersion, "d-none d-md-table-cell align-self-center");
                BuildCell(builder, 61, productUpdateVM.Description, "d-none d-md-table-cell align-self-center");
                // StateDetails fills the Result column.
                BuildCell(builder, 62, productUpdateVM.StateDetails, null);

                builder.CloseElement();
            }
            builder.CloseElement();

            // Closes the table, the scrolling div, the products div and the outer container, so
            // the Start button sits below the scroll area.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(65, "button");
            builder.AddAttribute(66, "class", "btn btn-primary");
            // A submit button, so clicking it goes through the EditForm's OnSubmit callback.
            builder.AddAttribute(67, "type", "submit");
            builder.AddContent(68, _localize["Start"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds a localized legend of a fieldset.
        /// </summary>
        private void BuildLegend(RenderTreeBuilder builder, int sequence, string text)
        {
            // The region gives the helper its own sequence scope, so it can number from 0 no
            // matter which sequence number the caller passes.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "legend");
            builder.AddAttribute(1, "class", "w-auto h4");
            builder.AddContent(2, _localize[text].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a localized header cell of the product table.
        /// </summary>
        private void BuildHeaderCell(RenderTreeBuilder builder, int sequence, string text, string? cssClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "th");
            // With no CSS class given, the class attribute is left out entirely.
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            builder.AddContent(2, _localize[text].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a cell of the product table.
        /// </summary>
        private static void BuildCell(RenderTreeBuilder builder, int sequence, string? text, string? cssClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            if (cssClass != null)
            {
                builder.AddAttribute(1, "class", cssClass);
            }
            // A null text renders an empty cell.
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a selectable filter field with its options.
        /// </summary>
        private void BuildSelectField<TValue>(RenderTreeBuilder builder, int sequence, string id, string label,
            bool isSelected, Action<bool> onSelectionChanged, TValue value, Action<object> onValueChanged,
            IEnumerable<TValue> entries, Func<TValue, string?> getText)
        {
            builder.OpenRegion(sequence);
            // The component is generic over the filter's value type, so one helper serves both the
            // string filters (SSID, label) and the enum filters (role, security mode).
            builder.OpenComponent<TSelectFieldComponent<TValue>>(0);
            builder.AddComponentParameter(1, "InputId", id);
            builder.AddComponentParameter(2, "InputLabel", label);
            builder.AddComponentParameter(3, "IsSelectionActivated", true);
            builder.AddComponentParameter(4, "IsSelected", isSelected);
            builder.AddComponentParameter(5, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, onSelectionChanged));
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "OnValueChanged", EventCallback.Factory.Create<object>(this, onValueChanged));
            builder.AddComponentParameter(8, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // Options are built lazily each time the child content renders, in the order of
                // the entries list, and each option's text comes from getText.
                foreach (var entry in entries)
                {
                    optionsBuilder.OpenElement(0, "option");
                    // The cast selects the object overload of AddAttribute, so any TValue can be
                    // passed as the option value.
                    optionsBuilder.AddAttribute(1, "value", (object?)entry);
                    optionsBuilder.AddContent(2, getText(entry));
                    optionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// JS interop runtime injected in the component.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
    }
}
