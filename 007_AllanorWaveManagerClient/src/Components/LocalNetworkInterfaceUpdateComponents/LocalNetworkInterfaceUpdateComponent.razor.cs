/*
 * Drives a bulk change of network settings for a list of product rows passed in by the parent. The
 * user chooses DHCP or a static start address, mask, increment, gateway and optional password, and
 * picks rows, which can be reordered by drag and drop. RefreshIPAddressAssociations recomputes
 * each selected row's NewIPAddress whenever an input, the selection or the order changes.
 * Submitting sends one batched request through the update service and writes a coloured HTML
 * status into each row. Later server signals, matched by MAC address, overwrite that status. The
 * render tree is built by hand and relies on fixed sequence numbers.
 */
using Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.Tools;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace Allanor.WaveManager.Client.Components.LocalNetworkInterfaceUpdateComponents
{
    /// <summary>
    /// Blazor component that also receives LocalIPAdressUpdateUpdatedServerSignal messages through
    /// IListener, delivered to Handle.
    /// </summary>
    public class LocalNetworkInterfaceUpdateComponent : WMComponentBase, IListener<LocalIPAdressUpdateUpdatedServerSignal>, IListener
    {
        /// <summary>
        /// Rows shown in the table; the list is reordered in place by drag and drop, and its items
        /// are mutated (selection, NewIPAddress, StateDetails). It must be non-null by
        /// OnInitialized.
        /// </summary>
        [Parameter]
        public List<ProductAssociationVM> ProductAssociationVMs { get; set; }

        [Inject]
        private IStringLocalizer<LocalNetworkInterfaceUpdateComponent> _localize { get; set; }

        [Inject]
        private IPAddressUpdateService _ipAddressUpdateService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Row captured on drag start and read on drop; it stays set between drags.
        /// </summary>
        private ProductAssociationVM? _dragFromProductUpdateVM;
        /// <summary>
        /// Form model bound to the EditContext; it is created in OnInitialized, so members that
        /// read it assume initialization has run.
        /// </summary>
        private IPAddressUpdateVM _ipAddressUpdateVM= null!;
        const string DEFAULT_MASK = "255.255.255.0";
        const int DEFAULT_INCREMENT = 1;
        protected EditContext _editContext = null!;
        /// <summary>
        /// Error flag reported by the three IPv4 inputs through OnHasErrorChanged; it holds
        /// whichever input reported last and blocks submission while true.
        /// </summary>
        private bool _hasError = false;
        /// <summary>
        /// Drives only the header checkbox; it does not by itself change any row's IsSelected.
        /// </summary>
        bool _isAllSelected = false;
        /// <summary>
        /// True only while the batch request is awaited; it disables the Start button.
        /// </summary>
        private bool _isUpdateInProgress = false;

        [Inject]
        private Blazored.Toast.Services.IToastService _toastService { get; set; } = null!;

        protected override void OnInitialized()
        {
            _ipAddressUpdateVM = new IPAddressUpdateVM(_localize)
            {
                StartingIPAddress = (ProductAssociationVMs.FirstOrDefault(p => p.IPAddress != "0.0.0.0")?.IPAddress) ?? "192.168.1.253",
            };
            // Wraps the same model instance, so the property assignments that follow are still
            // seen by validation and bindings.
            _editContext = new EditContext(_ipAddressUpdateVM);
            _ipAddressUpdateVM.Gateway = GetGateway(_ipAddressUpdateVM.StartingIPAddress);
            // DHCP starts on, so the refresh below clears every row's NewIPAddress.
            _ipAddressUpdateVM.IsDhcpEnabled = true;
            _ipAddressUpdateVM.Mask = DEFAULT_MASK;
            _ipAddressUpdateVM.Increment = DEFAULT_INCREMENT;
            // Only the header checkbox is marked checked when rows exist; row IsSelected values
            // keep what the parent passed.
            if (ProductAssociationVMs.Any())
            {
                _isAllSelected = true;
            }
            _isUpdateInProgress = false;
            RefreshIPAddressAssociations();
        }

        private void OnHasErrorChanged(bool hasError) => _hasError = hasError;

        /// <summary>
        /// Recomputes NewIPAddress from the current form state and selection. In DHCP mode every
        /// row is cleared. In static mode the selected rows, in list order, receive consecutive
        /// generated addresses. Unselected rows keep their value.
        /// </summary>
        private void RefreshIPAddressAssociations()
        {
            // Snapshot of selected rows in current list order; that order decides which row
            // receives which generated address, so drag and drop changes the mapping.
            var IPv4SelectedProductAssociationVM = (ProductAssociationVMs.Where(p => p.IsSelected)).ToList();

            if (_ipAddressUpdateVM.IsDhcpEnabled)
            {
                foreach (var productAssociationVM in ProductAssociationVMs)
                {
                    productAssociationVM.NewIPAddress = null;
                }
                foreach (var productAssociationVM in IPv4SelectedProductAssociationVM)
                {
                    productAssociationVM.NewIPAddress = null;
                }
            }
            else
            {
                if (IPv4SelectedProductAssociationVM.Count > 0)
                {
                    if (IPAddressValidityChecker.IsIPv4AddressValid(_ipAddressUpdateVM.StartingIPAddress) && !_ipAddressUpdateVM.StartingIPAddress.EndsWith(".0") && !_ipAddressUpdateVM.StartingIPAddress.EndsWith(".255"))
                    {
                        // Asks for exactly one address per selected row, stepping by Increment
                        // from the start address.
                        var addresses = NetworkTools.GenerateIPAddresses(
                            IPAddress.Parse(_ipAddressUpdateVM.StartingIPAddress),
                            IPv4SelectedProductAssociationVM.Count,
                            _ipAddressUpdateVM.Increment
                        ).Select(ip => ip.ToString()).ToArray();
                        // If fewer addresses come back than rows, nothing is assigned and the
                        // method returns before requesting a re-render, leaving earlier values in
                        // place.
                        if (addresses.Length < IPv4SelectedProductAssociationVM.Count)
                        {
                            return;
                        }
                        int index = 0;
                        foreach (var productAssociationVM in IPv4SelectedProductAssociationVM)
                        {
                            productAssociationVM.NewIPAddress = addresses[index++];
                        }
                    }
                    else
                    {
                        foreach (var productAssociationVM in IPv4SelectedProductAssociationVM)
                        {
                            productAssociationVM.NewIPAddress = null;
                        }
                    }
                }
            }
            // Re-render is queued through InvokeAsync so this method can be called from event
            // callbacks and from OnInitialized alike.
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Bound to the DHCP checkbox's ValueChanged; stores the new mode before recomputing,
        /// because the refresh reads IsDhcpEnabled.
        /// </summary>
        private void HandleDhcpChange(bool newValue)
        {
            Console.WriteLine($"🔄 Checkbox DHCP changé : {newValue}");
            _ipAddressUpdateVM.IsDhcpEnabled = newValue;
            RefreshIPAddressAssociations();
            _ = InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Drag-over highlight only: sets the row's CSS class, which BuildProductTable appends to
        /// "draggable".
        /// </summary>
        void OnContainerDragEnter(DragEventArgs e, ProductAssociationVM itm)
        {
            itm.CssClass = "dropover";
        }

        void OnContainerDragLeave(DragEventArgs e, ProductAssociationVM itm)
        {
            itm.CssClass = "";
        }

        /// <summary>
        /// Moves the dragged row to the drop target's position. The target's index is read after
        /// removal, so the dragged row lands just before the target. Example: A B C D, drag A onto
        /// C: remove gives B C D, C is at 1, result B A C D. Drag D onto B: A B C, B at 1, result A
        /// D B C.
        /// </summary>
        void OnContainerDrop(DragEventArgs e, ProductAssociationVM dropto)
        {
            dropto.CssClass = "";

            if (_dragFromProductUpdateVM == dropto)
            {
                return;
            }

            ProductAssociationVMs.Remove(_dragFromProductUpdateVM);
            int droppedIndex = ProductAssociationVMs.IndexOf(dropto);
            ProductAssociationVMs.Insert(droppedIndex, _dragFromProductUpdateVM);

            // After reordering, the first row's current address becomes the new start, the gateway
            // is re-derived, and mask and increment go back to defaults, discarding user edits to
            // those fields.
            var firstOrDefault = ProductAssociationVMs.FirstOrDefault();
            if (firstOrDefault != null)
            {
                _ipAddressUpdateVM.StartingIPAddress = firstOrDefault.IPAddress;
                _ipAddressUpdateVM.Gateway = GetGateway(firstOrDefault.IPAddress);
                _ipAddressUpdateVM.Mask = DEFAULT_MASK;
                _ipAddressUpdateVM.Increment = DEFAULT_INCREMENT;
            }

            // Recomputed after the reset so the new addresses follow the new row order.
            RefreshIPAddressAssociations();
            StateHasChanged();
        }

        void OnItemDragStart(DragEventArgs e, ProductAssociationVM dragfrom)
        {
            _dragFromProductUpdateVM = dragfrom;
        }

        /// <summary>
        /// Wired to EditForm.OnSubmit, not OnValidSubmit, so validation runs here. Both the
        /// data-annotation result and the IPv4 inputs' own error flag must pass before anything is
        /// sent.
        /// </summary>
        protected async Task HandleValidSubmit()
        {
            var isValid = _editContext.Validate();
            if (isValid && !_hasError)
            {
                await StartUpdates();
            }
        }

        /// <summary>
        /// With no selected row, only a warning toast is shown. Otherwise each selected row is
        /// marked "In Progress" and rendered before the request is awaited.
        /// </summary>
        public async Task StartUpdates()
        {
            if (ProductAssociationVMs.Any(x => x.IsSelected))
            {
                foreach (var productAssociationVM in ProductAssociationVMs)
                {
                    if (productAssociationVM.IsSelected)
                    {
                        productAssociationVM.StateDetails = $"<span style='color: orange;'>{_localize["In Progress"].Value}</span>";
                    }
                }
                StateHasChanged();
                await SendUpdateRequests();
            }
            else
            {
                _toastService.ShowWarning(_localize["Please edit at least one IP address"]);
            }
        }

        public async Task SendUpdateRequests()
        {
            var updateIPAddressRequestDTO = new MultipleLocalIPAddressUpdateRequestDTO();
            updateIPAddressRequestDTO.RequestItems = new List<LocalIPAddressUpdateRequestDTO>();
            ProductAssociationVMs.Where(p => p.IsSelected).ToList().ForEach(p =>
            {
                var update = new LocalIPAddressUpdateRequestDTO
                {
                    Id = p.Id,
                    Code = p.Code,
                    IPAddress = p.NewIPAddress ?? "0.0.0.0",
                    MACAddress = p.MACAddress,
                    ListeningInterfaceIPAddress = p.ListeningInterfaceIPAddress,
                    ListeningInterfaceName = p.ListeningInterfaceName
                };
                updateIPAddressRequestDTO.RequestItems.Add(update);
            });
            updateIPAddressRequestDTO.GateWay = _ipAddressUpdateVM.Gateway;
            updateIPAddressRequestDTO.IsDhcpEnabled = _ipAddressUpdateVM.IsDhcpEnabled;
            updateIPAddressRequestDTO.Mask = _ipAddressUpdateVM.Mask;
            updateIPAddressRequestDTO.Password = _ipAddressUpdateVM.Password;
            // The Start button is disabled for the duration of the await and re-enabled before the
            // results are applied.
            _isUpdateInProgress = true;
            StateHasChanged();

            // A null result means the request could not be completed;
            // HandleIPAdressUpdateResponses treats that as a failure for every selected row.
            CreateMultipleOperationResponseDTO? responses = await _ipAddressUpdateService.CreateIPAddressUpdatesAPI(updateIPAddressRequestDTO);

            _isUpdateInProgress = false;
            HandleIPAdressUpdateResponses(responses);
        }


        private string GetGateway(string ipAddress)
        {
            string[] parts = ipAddress.Split('.');
            var sb = new StringBuilder();
            for (int i = 0; i < 3; i++)
            {
                sb.Append(parts[i]);
                sb.Append('.');
            }
            sb.Append(1);
            return sb.ToString();
        }

        /// <summary>
        /// Writes a coloured status per row. Responses are matched to rows by Id == ForItemId, and
        /// responses with no matching row are ignored. Selected rows with no response keep their
        /// "In Progress" text.
        /// </summary>
        protected void HandleIPAdressUpdateResponses(CreateMultipleOperationResponseDTO? responses)
        {
            if (responses is not null)
            {
                responses.CreateOperationResponses.ToList().ForEach(response =>
                {
                    var ipAddressUpdateVM = ProductAssociationVMs.FirstOrDefault(p => p.Id == response.ForItemId);
                    if (ipAddressUpdateVM is not null)
                    {
                        // Green needs both IsCreated and a non-empty ItemId. Created without an id
                        // shows orange, and not created shows red with the server message.
                        if (response.IsCreated)
                        {
                            if (!string.IsNullOrEmpty(response.ItemId))
                            {
                                ipAddressUpdateVM.StateDetails = $"<span style='color: green;'>{_localize["Success"].Value}</span>";
                            }
                            else
                            {
                                ipAddressUpdateVM.StateDetails = $"<span style='color: orange;'>{_localize["Invalid update identifier..."].Value}</span>";
                            }
                        }
                        else
                        {
                            // The server message is HTML-encoded because StateDetails is rendered
                            // as raw markup in the table.
                            ipAddressUpdateVM.StateDetails = $"<span style='color: red;'>{_localize["Failed to update IP Address"].Value} : {WebUtility.HtmlEncode(response.ErrorMessage)}</span>";
                        }
                    }
                });
            }
            else
            {
                // Null responses: every selected row gets the could-not-send message.
                ProductAssociationVMs.ForEach(productUpdateVM =>
                {
                    if (productUpdateVM.IsSelected)
                    {
                        productUpdateVM.StateDetails = $"<span style='color: red;'>{_localize["Cannot send the update request to the server..."].Value}</span>";
                    }
                });
            }
            StateHasChanged();
        }

        /// <summary>
        /// Server push for one device. Only selected rows whose MACAddress equals the signal's are
        /// touched. The status colour and text are HTML-encoded before going into the markup
        /// string.
        /// </summary>
        public void Handle(LocalIPAdressUpdateUpdatedServerSignal signal)
        {
            var productAssocationVMs = ProductAssociationVMs.Where(p => p.IsSelected).ToList();
            foreach (var item in productAssocationVMs)
            {
                if (item.MACAddress.Equals(signal.MACAddress))
                {
                    Console.WriteLine("signal.MACAddress : " + signal.MACAddress);
                    var statusColor = WebUtility.HtmlEncode(signal.StatusColor);
                    item.StateDetails = $"<span style='color: {statusColor};'>{WebUtility.HtmlEncode(signal.StatusDetails)}</span>";
                    // On Done, NewIPAddress takes the address reported by the signal only when the
                    // signal says DHCP is enabled; otherwise the computed static address stays.
                    if (signal.Status == EUpdateStatus.Done)
                    {
                        // NewIPAddress keeps a bare address, since it may be sent again.
                        item.NewIPAddress = signal.IsDhcpEnabled ? signal.NewIPAddress : item.NewIPAddress;
                    }
                }
            }
            StateHasChanged();
        }

        /// <summary>
        /// Flips the header state, applies it to every row, then recomputes addresses because the
        /// selection drives the assignment.
        /// </summary>
        private void ToggleSelectAll()
        {
            _isAllSelected = !_isAllSelected;
            SelectAllProducts(_isAllSelected);
            RefreshIPAddressAssociations();
            StateHasChanged();
        }

        private void SelectAllProducts(bool select)
        {
            if (ProductAssociationVMs.Any())
            {
                foreach (var product in ProductAssociationVMs)
                    product.IsSelected = select;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Shows the form once the EditContext exists, otherwise a spinner. The ChildContent lambda
        /// ignores its EditContext argument and returns BuildFormContent as the fragment.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_editContext is not null)
            {
                builder.OpenComponent<EditForm>(0);
                builder.AddComponentParameter(1, "EditContext", _editContext);
                builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                builder.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<SpinnerComponent>(214);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the settings grid, then the product table, then the submit button. Sequence
        /// numbers are fixed literals. Gaps of six after each AddLabelColumn call and of three
        /// after AddValidationMessage leave room for the numbers those helpers consume.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(4);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(6);
            builder.CloseComponent();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container-fluid no-gutters p-0 mb-2");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "row mb-3");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "container-fluid no-gutters");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "row mb-2 no-gutters");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col-12 pe-1 d-flex flex-row align-items-center");
            builder.OpenElement(18, "label");
            builder.AddAttribute(19, "class", "m-0");
            builder.AddContent(20, _localize["Automatic (by DHCP)"].Value);
            builder.CloseElement();
            builder.OpenComponent<InputCheckbox>(22);
            builder.AddComponentParameter(23, "Id", "ModeDHCP");
            builder.AddComponentParameter(24, "Value", _ipAddressUpdateVM.IsDhcpEnabled);
            // ValueChanged goes through HandleDhcpChange, so toggling DHCP recomputes addresses.
            // ValueExpression identifies the field for the EditContext and validation.
            builder.AddComponentParameter(25, "ValueChanged", EventCallback.Factory.Create<bool>(this, HandleDhcpChange));
            builder.AddComponentParameter(26, "ValueExpression", (Expression<Func<bool>>)(() => _ipAddressUpdateVM.IsDhcpEnabled));
            builder.AddComponentParameter(27, "class", "ms-3");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "row mb-2 no-gutters");
            AddLabelColumn(builder, 31, _localize["New IP address"].Value);
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "col-6 col-lg-3 pe-lg-2 mb-1 mb-lg-0");
            builder.OpenComponent<IPv4AddressInputComponent>(39);
            // Only the start-address input triggers a recompute on change. Mask and gateway edits
            // just store their value, since generated addresses do not depend on them.
            builder.AddComponentParameter(40, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, RefreshIPAddressAssociations));
            builder.AddComponentParameter(41, "CssClass", "form-control");
            // All address fields, the increment and the password are disabled in DHCP mode.
            builder.AddComponentParameter(42, "IsDisabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(43, "HasErrorChanged", EventCallback.Factory.Create<bool>(this, OnHasErrorChanged));
            builder.AddComponentParameter(44, "Value", _ipAddressUpdateVM.StartingIPAddress);
            builder.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _ipAddressUpdateVM.StartingIPAddress = value));
            builder.AddComponentParameter(46, "ValueExpression", (Expression<Func<string>>)(() => _ipAddressUpdateVM.StartingIPAddress));
            builder.CloseComponent();
            AddValidationMessage(builder, 48, () => _ipAddressUpdateVM.StartingIPAddress);
            builder.CloseElement();
            AddLabelColumn(builder, 51, _localize["New mask"].Value);
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "col-6 col-lg-3");
            builder.OpenComponent<IPv4AddressInputComponent>(59);
            builder.AddComponentParameter(60, "CssClass", "form-control");
            builder.AddComponentParameter(61, "IsDisabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(62, "HasErrorChanged", EventCallback.Factory.Create<bool>(this, OnHasErrorChanged));
            builder.AddComponentParameter(63, "Value", _ipAddressUpdateVM.Mask);
            builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _ipAddressUpdateVM.Mask = value));
            builder.AddComponentParameter(65, "ValueExpression", (Expression<Func<string>>)(() => _ipAddressUpdateVM.Mask));
            builder.CloseComponent();
            AddValidationMessage(builder, 67, () => _ipAddressUpdateVM.Mask);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "row no-gutters");
            AddLabelColumn(builder, 72, _localize["Increment"].Value);
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "col-6 col-lg-3 pe-lg-2 mb-1 mb-lg-0");
            builder.OpenComponent<InputNumber<int>>(80);
            // The increment only recomputes on blur; typing stores the value through ValueChanged
            // without reassigning addresses.
            builder.AddComponentParameter(81, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, RefreshIPAddressAssociations));
            builder.AddComponentParameter(82, "class", "form-control");
            builder.AddComponentParameter(83, "disabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(84, "Value", _ipAddressUpdateVM.Increment);
            builder.AddComponentParameter(85, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => _ipAddressUpdateVM.Increment = value));
            builder.AddComponentParameter(86, "ValueExpression", (Expression<Func<int>>)(() => _ipAddressUpdateVM.Increment));
            builder.CloseComponent();
            AddValidationMessage(builder, 88, () => _ipAddressUpdateVM.Increment);
            builder.CloseElement();
            AddLabelColumn(builder, 91, _localize["New gateway"].Value);
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "col-6 col-lg-3");
            builder.OpenComponent<IPv4AddressInputComponent>(99);
            builder.AddComponentParameter(100, "CssClass", "form-control");
            builder.AddComponentParameter(101, "IsDisabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(102, "HasErrorChanged", EventCallback.Factory.Create<bool>(this, OnHasErrorChanged));
            builder.AddComponentParameter(103, "Value", _ipAddressUpdateVM.Gateway);
            builder.AddComponentParameter(104, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _ipAddressUpdateVM.Gateway = value));
            builder.AddComponentParameter(105, "ValueExpression", (Expression<Func<string>>)(() => _ipAddressUpdateVM.Gateway));
            builder.CloseComponent();
            AddValidationMessage(builder, 107, () => _ipAddressUpdateVM.Gateway);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(110, "div");
            builder.AddAttribute(111, "class", "row no-gutters mt-2");
            // Two empty columns push the password field into the right-hand half of the grid on
            // wider screens.
            builder.AddMarkupContent(112, "<div class=\"col-6 col-lg-3 pe-1 d-none d-sm-flex align-items-center\"></div>\r\n                        <div class=\"col-6 col-lg-3 pe-lg-2 mb-1 mb-lg-0 d-none d-sm-flex align-items-center\"></div>\r\n                        ");
            AddLabelColumn(builder, 113, _localize["Password"].Value);
            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "col-6 col-lg-3");
            builder.OpenComponent<PasswordInputComponent>(121);
            builder.AddComponentParameter(122, "CssClass", "form-control");
            builder.AddComponentParameter(123, "PlaceHolder", _localize["(Optional)"].Value);
            builder.AddComponentParameter(124, "IsDisabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(125, "PasswordValue", _ipAddressUpdateVM.Password);
            builder.AddComponentParameter(126, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _ipAddressUpdateVM.Password = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            BuildProductTable(builder);

            builder.OpenElement(206, "div");
            builder.AddAttribute(207, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(208, "button");
            builder.AddAttribute(209, "class", "btn btn-primary me-2");
            builder.AddAttribute(210, "type", "submit");
            builder.AddAttribute(211, "style", "width:100px;");
            builder.AddAttribute(212, "disabled", _isUpdateInProgress);
            builder.AddContent(213, _localize["Start"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses sequence numbers 128–204, between the form fields and the button. Each row in the
        /// loop reuses the same numbers, which Blazor's diff handles per iteration.
        /// </summary>
        private void BuildProductTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "container");
            builder.OpenElement(130, "div");
            builder.AddAttribute(131, "class", "table-responsive");
            builder.AddAttribute(132, "style", "max-height: 400px; overflow-y: auto;");
            builder.OpenElement(133, "table");
            builder.AddAttribute(134, "class", "table table-bordered table-striped table-sm");

            builder.OpenElement(135, "thead");
            builder.AddAttribute(136, "class", "thead-light");
            builder.OpenElement(137, "tr");
            builder.OpenElement(138, "th");
            builder.OpenElement(139, "input");
            builder.AddAttribute(140, "type", "checkbox");
            builder.AddAttribute(141, "checked", _isAllSelected);
            builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => ToggleSelectAll()));
            builder.AddAttribute(143, "style", "margin-right: 5px;");
            builder.CloseElement();
            builder.AddContent(144, _localize["Select All"].Value);
            builder.CloseElement();
            AddHeaderCell(builder, 146, _localize["Serial Number"].Value);
            AddHeaderCell(builder, 149, _localize["Model"].Value);
            AddHeaderCell(builder, 152, _localize["DHCP"].Value);
            AddHeaderCell(builder, 155, _localize["Old IP address"].Value);
            AddHeaderCell(builder, 158, _localize["New IP Address"].Value);
            AddHeaderCell(builder, 161, _localize["Description"].Value);
            AddHeaderCell(builder, 164, _localize["Result"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(167, "tbody");
            foreach (var productUpdateVM in ProductAssociationVMs)
            {
                // Model and description cells turn red when the firmware name contains
                // "Emergency".
                var emergencyColor = "color:" + (productUpdateVM.FirmwareName.Contains("Emergency") ? "red" : "inherit");

                builder.OpenElement(168, "tr");
                builder.AddAttribute(169, "style", "color:" + productUpdateVM.StateColor);
                builder.AddAttribute(170, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, (DragEventArgs e) => OnContainerDragEnter(e, productUpdateVM)));
                builder.AddAttribute(171, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, (DragEventArgs e) => OnContainerDragLeave(e, productUpdateVM)));
                builder.AddAttribute(172, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, (DragEventArgs e) => OnContainerDrop(e, productUpdateVM)));
                // A literal preventDefault on dragover lets the browser accept a drop on the row,
                // so ondrop fires.
                builder.AddAttribute(173, "ondragover", "event.preventDefault();");
                builder.AddAttribute(174, "class", "draggable " + productUpdateVM.CssClass);
                builder.AddAttribute(175, "draggable", "true");
                builder.AddAttribute(176, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, (DragEventArgs e) => OnItemDragStart(e, productUpdateVM)));

                builder.OpenElement(177, "td");
                builder.OpenElement(178, "input");
                builder.AddAttribute(179, "type", "checkbox");
                builder.AddAttribute(180, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                // Manual two-way binding: the change event stores the checkbox value and
                // recomputes addresses. SetUpdatesAttributeName marks "checked" as the attribute
                // the binder keeps in sync.
                builder.AddAttribute(181, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => { productUpdateVM.IsSelected = value; RefreshIPAddressAssociations(); }, productUpdateVM.IsSelected));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(183, "td");
                builder.AddContent(184, productUpdateVM.SerialNumber);
                builder.CloseElement();

                builder.OpenElement(186, "td");
                builder.AddAttribute(187, "style", emergencyColor);
                builder.AddContent(188, productUpdateVM.FirmwareName);
                builder.CloseElement();

                builder.OpenElement(190, "td");
                builder.AddContent(191, productUpdateVM.IsDhcpEnabled);
                builder.CloseElement();

                builder.OpenElement(193, "td");
                builder.AddContent(194, productUpdateVM.IPAddress);
                builder.CloseElement();

                builder.OpenElement(196, "td");
                // Rendered as text because NewIPAddress holds a bare address.
                builder.AddContent(197, productUpdateVM.NewIPAddress);
                builder.CloseElement();

                builder.OpenElement(199, "td");
                builder.AddAttribute(200, "style", emergencyColor);
                builder.AddContent(201, productUpdateVM.Description);
                builder.CloseElement();

                builder.OpenElement(203, "td");
                // StateDetails is inserted as raw HTML; the only text fed into it from outside
                // (server error messages and signal fields) is HTML-encoded where it is built.
                builder.AddContent(204, (MarkupString)productUpdateVM.StateDetails);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Emits a label column using five sequence numbers, from sequence to sequence + 4. Callers
        /// must skip past that range.
        /// </summary>
        private static void AddLabelColumn(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenElement(sequence, "div");
            builder.AddAttribute(sequence + 1, "class", "col-6 col-lg-3 pe-1 d-flex align-items-center");
            builder.OpenElement(sequence + 2, "label");
            builder.AddAttribute(sequence + 3, "class", "m-0");
            builder.AddContent(sequence + 4, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Uses two sequence numbers: the th element and its text.
        /// </summary>
        private static void AddHeaderCell(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenElement(sequence, "th");
            builder.AddContent(sequence + 1, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Uses two sequence numbers; the expression must point at a model property so messages for
        /// that field are shown.
        /// </summary>
        private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> forExpression)
        {
            builder.OpenComponent<ValidationMessage<TValue>>(sequence);
            builder.AddComponentParameter(sequence + 1, "For", forExpression);
            builder.CloseComponent();
        }
    }
}
