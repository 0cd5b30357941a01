/*
 * Lets a user give new IPv4 settings to a list of products and send them all in one request. On
 * initialization a view model is filled from the first product (its address, a gateway ending in
 * .1 derived from it, and its DHCP flag) plus a default mask and increment, and an EditContext is
 * built over that model. Form events and row drag-and-drop rewrite each selected product's
 * NewIPAddress by counting up from the starting address in list order. SendUpdateRequests, an
 * override of the base class, packs the selected products' new addresses with the shared mask,
 * gateway, DHCP flag and password, and posts them through the injected service. The markup is
 * built by hand in BuildRenderTree and its helpers.
 */
using Allanor.WaveManager.Shared.DTO.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq.Expressions;
using System.Text;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using System.Net;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public class IPAddressUpdateComponent : BaseUpdateComponent
    {
        /// <summary>
        /// Starting mask placed in the view model during initialization; the user can change it in
        /// the mask input.
        /// </summary>
        private const string DEFAULT_MASK = "255.255.255.0";
        private const int DEFAULT_INCREMENT = 1;

        /// <summary>
        /// Holds the form's values; created in OnInitializedAsync and read by the render, the
        /// address generators and SendUpdateRequests.
        /// </summary>
        private IPAddressUpdateVM _ipAddressUpdateVM = null!;
        /// <summary>
        /// Row captured by OnItemDragStart and moved by OnContainerDrop; it holds the last row
        /// whose drag started.
        /// </summary>
        private ProductUpdateVM _dragFromProductUpdateVM = null!;
        [Inject] private Services.HttpServices.UpdateServices.IPAddressUpdateService _ipAddressUpdateService { get; set; } = null!;

        /// <summary>
        /// Fills the view model before the first render, and the render shows the form only once
        /// _editContext exists. _productUpdateVMs must hold at least one item, because First()
        /// throws on an empty sequence.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            base.OnInitializedAsync();

            _ipAddressUpdateVM = new IPAddressUpdateVM(_localize);
            _editContext = new(_ipAddressUpdateVM);

            _ipAddressUpdateVM.StartingIPAddress = _productUpdateVMs.First().IPAddress;
            // The gateway comes from the first product's current address, not from the starting
            // address the user may type later.
            _ipAddressUpdateVM.Gateway = GetGateway(_productUpdateVMs.First().IPAddress);
            _ipAddressUpdateVM.IsDhcpEnabled = _productUpdateVMs.First().IsDhcpEnabled;
            _ipAddressUpdateVM.Mask = DEFAULT_MASK;
            _ipAddressUpdateVM.Increment = DEFAULT_INCREMENT;
        }

        public override async Task SendUpdateRequests()
        {
            UpdateIPAddressRequestDTO updateIPAddressRequestDTO = new UpdateIPAddressRequestDTO();
            updateIPAddressRequestDTO.ProductId2ProductIPAddresses = new Dictionary<string, string>();
            _productUpdateVMs.Where(p => p.IsSelected).ToList().ForEach(p =>
            {
                updateIPAddressRequestDTO.ProductId2ProductIPAddresses.Add(p.ProductId, p.NewIPAddress ?? "0.0.0.0");
            });
            // Gateway, DHCP flag, mask and password are single values shared by every product in
            // the request, whatever the DHCP setting.
            updateIPAddressRequestDTO.GateWay = _ipAddressUpdateVM.Gateway;
            updateIPAddressRequestDTO.IsDhcpEnabled = _ipAddressUpdateVM.IsDhcpEnabled;
            updateIPAddressRequestDTO.Mask = _ipAddressUpdateVM.Mask;
            updateIPAddressRequestDTO.Password = _ipAddressUpdateVM.Password;

            var creationResponseDTO = await _ipAddressUpdateService.CreateIPAddressUpdatesAPI(updateIPAddressRequestDTO);
            // The service's response is passed on to the base class handler.
            HandleCreationResponses(creationResponseDTO);
        }

        private string GetGateway(string ipAddress)
        {
            string[] ipGatewayBlocks = ipAddress.Split('.');
            StringBuilder sbGateway = new StringBuilder();
            for (int i = 0; i < 3; i++)
            {
                sbGateway.Append(ipGatewayBlocks[i]);
                sbGateway.Append('.');
            }
            sbGateway.Append(1); // write .1 at the end of the gateway
            return sbGateway.ToString();
        }

        /// <summary>
        /// Lazily yields number addresses, the first being startingIP unchanged; for number of zero
        /// or less only startingIP is yielded. Each later address adds the view model's Increment
        /// to the previous one's last block and carries overflow leftward, base 256.
        /// </summary>
        private IEnumerable<string> EnumerateNextIPAddresses(string startingIP, int number)
        {
            string currentIP = startingIP;
            yield return currentIP;
            int cnt = 1;
            while (cnt < number)
            {
                string[] currentIPBlocks = currentIP.Split('.');
                // Increment is read again on each step, so the whole sequence uses one value only
                // because callers materialize it at once with ToArray.
                int carry = _ipAddressUpdateVM.Increment;

                int currentI4 = Convert.ToInt32(currentIPBlocks[3]) + carry;
                carry = currentI4 / 256;
                currentI4 %= 256;

                int currentI3 = Convert.ToInt32(currentIPBlocks[2]) + carry;
                carry = currentI3 / 256;
                currentI3 %= 256;

                int currentI2 = Convert.ToInt32(currentIPBlocks[1]) + carry;
                carry = currentI2 / 256;
                currentI2 %= 256;

                int currentI1 = Convert.ToInt32(currentIPBlocks[0]) + carry;
                carry = currentI1 / 256;
                currentI1 %= 256;

                currentIP = $"{currentI1}.{currentI2}.{currentI3}.{currentI4}";
                ++cnt;
                yield return currentIP;
            }
        }

        /// <summary>
        /// Runs on the DHCP checkbox's onclick. It first clears NewIPAddress on every row, then
        /// assigns generated addresses to the selected rows in list order only when IsDhcpEnabled
        /// is true, which is the reverse of the test in RefreshIPAddressAssociations.
        /// </summary>
        private void UpdateIPAddressAssociations()
        {
            // Selection is captured before clearing, and unselected rows stay null, so they show
            // no new address.
            var selectedItems = _productUpdateVMs.Where(p => p.IsSelected).ToList();
            for (int i = 0; i < _productUpdateVMs.Count; ++i) _productUpdateVMs[i].NewIPAddress = null;
            if (!_ipAddressUpdateVM.IsDhcpEnabled)
            {
                foreach (var prod in selectedItems) prod.NewIPAddress = null;               
            }
            else
            {
                int j = 0;
                // One address per selected row; the j-th selected row in list order gets the j-th
                // address.
                var addresses = EnumerateNextIPAddresses(_ipAddressUpdateVM.StartingIPAddress, selectedItems.Count).ToArray();
                foreach (var prod in selectedItems) prod.NewIPAddress = addresses[j++];
            }
        }

        /// <summary>
        /// Called after a change to the starting address, after the increment field loses focus,
        /// and after a drop. It clears every row's NewIPAddress, leaves them null when DHCP is on,
        /// and otherwise numbers the selected rows from StartingIPAddress in their current list
        /// order.
        /// </summary>
        private void RefreshIPAddressAssociations()
        {
            var selectedItems = _productUpdateVMs.Where(p => p.IsSelected).ToList();
            for(int i = 0; i < _productUpdateVMs.Count;++i) _productUpdateVMs[i].NewIPAddress = null;
            if (_ipAddressUpdateVM.IsDhcpEnabled)
            {
                foreach (var prod in selectedItems) prod.NewIPAddress = null;
            }
            else
            {
                int j = 0;
                var addresses = EnumerateNextIPAddresses(_ipAddressUpdateVM.StartingIPAddress, selectedItems.Count).ToArray();
                foreach (var prod in selectedItems) prod.NewIPAddress = addresses[j++];
            }
        }

        #region drag n' drop
        /// <summary>
        /// Sets the row's CSS class, which the table appends after "draggable", to highlight the
        /// row under the pointer.
        /// </summary>
        private void OnContainerDragEnter(DragEventArgs e, ProductUpdateVM itm)
        {
            itm.CssClass = "dropover";
        }
        private void OnContainerDragLeave(DragEventArgs e, ProductUpdateVM itm)
        {
            itm.CssClass = "";
        }
        /// <summary>
        /// Moves the dragged row to just before the drop target's position after removal. With
        /// [A,B,C], dropping A on C gives [B,A,C]; dropping C on A gives [C,A,B]. Dropping a row on
        /// itself only clears the highlight.
        /// </summary>
        private void OnContainerDrop(DragEventArgs e, ProductUpdateVM dropto)
        {
            dropto.CssClass = "";
            if (_dragFromProductUpdateVM == dropto) 
                return;
            _productUpdateVMs.Remove(_dragFromProductUpdateVM);
            var i = _productUpdateVMs.IndexOf(dropto);
            _productUpdateVMs.Insert(i, _dragFromProductUpdateVM);
            // Row order decides which address each selected product gets, so addresses are
            // regenerated after every move.
            RefreshIPAddressAssociations();
            StateHasChanged();
        }
        /// <summary>
        /// Records the source row for the later drop, which happens on another row's event.
        /// </summary>
        private void OnItemDragStart(DragEventArgs e, ProductUpdateVM dragfrom)
        {
            _dragFromProductUpdateVM = dragfrom;
        }
        #endregion

        #region layout
        /// <summary>
        /// Renders a localized caption, then the form once _editContext is set, and a spinner in
        /// its place otherwise.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");
            builder.AddContent(2, (string)_localize["Update the IP address of the selected products"]);
            builder.CloseElement();

            if (_editContext != null)
            {
                builder.OpenComponent<EditForm>(3);
                builder.AddComponentParameter(4, "EditContext", _editContext);
                // With OnSubmit rather than OnValidSubmit, EditForm runs no validation before
                // calling HandleValidSubmit, so any checks are left to that handler.
                builder.AddComponentParameter(5, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, HandleValidSubmit));
                builder.AddComponentParameter(6, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
                {
                    // Sequence numbers 10–101 in BuildSettings, 200–255 in BuildProductTable and
                    // 400–406 here are kept apart so that the form's child content keeps distinct,
                    // stable sequence numbers.
                    BuildSettings(formBuilder);
                    BuildProductTable(formBuilder);

                    formBuilder.OpenElement(400, "div");
                    formBuilder.AddAttribute(401, "class", " mt-3 d-flex justify-content-center");
                    formBuilder.OpenElement(402, "button");
                    formBuilder.AddAttribute(403, "class", "btn btn-primary mr-2");
                    formBuilder.AddAttribute(404, "type", "submit");
                    formBuilder.AddAttribute(405, "style", "width:100px;");
                    formBuilder.AddContent(406, (string)_localize["Start"]);
                    formBuilder.CloseElement();
                    formBuilder.CloseElement();
                }));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<SpinnerComponent>(7);
            builder.CloseComponent();
        }

        /// <summary>
        /// Emits a div with the given class around a label holding the text. It uses sequence
        /// numbers 0–4, so callers wrap it in OpenRegion to give it its own numbering.
        /// </summary>
        private void BuildLabelColumn(RenderTreeBuilder builder, string columnClass, string text)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnClass);
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "m-0");
            builder.AddContent(4, text);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Lays out four rows: the DHCP checkbox, starting address and mask, increment and gateway,
        /// and password. Every input except the checkbox is disabled while IsDhcpEnabled is true.
        /// </summary>
        private void BuildSettings(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "container-fluid no-gutters p-0 mb-2");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row mb-3");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "container-fluid no-gutters");

            // DHCP mode
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "row mb-2  no-gutters");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "col-12 pr-1 d-flex flex-row align-items-center");
            builder.OpenElement(24, "label");
            builder.AddAttribute(25, "class", "m-0");
            builder.AddContent(26, (string)_localize["Automatic (by DHCP)"]);
            builder.CloseElement();
            builder.OpenComponent<InputCheckbox>(27);
            builder.AddComponentParameter(28, "Id", "ModeDHCP");
            // onclick calls UpdateIPAddressAssociations, while ValueChanged stores the new flag in
            // the view model.
            builder.AddComponentParameter(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateIPAddressAssociations));
            builder.AddComponentParameter(30, "class", "ml-3");
            builder.AddComponentParameter(31, "Value", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<bool>(this, (bool value) => _ipAddressUpdateVM.IsDhcpEnabled = value));
            builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<bool>>)(() => _ipAddressUpdateVM.IsDhcpEnabled));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // IP address and mask
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "row mb-2  no-gutters");
            builder.OpenRegion(42);
            BuildLabelColumn(builder, "col-6 col-lg-3 pr-1 d-flex align-items-center", (string)_localize["New IP address"]);
            builder.CloseRegion();
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "col-6 col-lg-3 pr-lg-2 mb-1 mb-lg-0");
            builder.OpenComponent<IPv4AddressInputComponent>(45);
            // Only the starting address input triggers RefreshIPAddressAssociations; editing the
            // mask, the gateway or the password leaves the generated addresses as they are.
            builder.AddComponentParameter(46, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, RefreshIPAddressAssociations));
            builder.AddComponentParameter(47, "CssClass", "form-control");
            builder.AddComponentParameter(48, "IsDisabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(49, "value", _ipAddressUpdateVM.StartingIPAddress);
            builder.AddComponentParameter(50, "valueChanged", EventCallback.Factory.Create<string>(this, (string value) => _ipAddressUpdateVM.StartingIPAddress = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenRegion(51);
            BuildLabelColumn(builder, "col-6 col-lg-3 pr-1 d-flex align-items-center", (string)_localize["New mask"]);
            builder.CloseRegion();
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "col-6 col-lg-3");
            builder.OpenComponent<IPv4AddressInputComponent>(54);
            builder.AddComponentParameter(55, "CssClass", "form-control");
            builder.AddComponentParameter(56, "IsDisabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(57, "value", _ipAddressUpdateVM.Mask);
            builder.AddComponentParameter(58, "valueChanged", EventCallback.Factory.Create<string>(this, (string value) => _ipAddressUpdateVM.Mask = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // increment and gateway
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "row no-gutters");
            builder.OpenRegion(62);
            BuildLabelColumn(builder, "col-6 col-lg-3 pr-1 d-flex align-items-center", (string)_localize["Increment"]);
            builder.CloseRegion();
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "col-6 col-lg-3 pr-lg-2 mb-1 mb-lg-0");
            builder.OpenComponent<InputNumber<int>>(65);
            // Addresses are regenerated when the field loses focus, using the Increment that
            // ValueChanged has stored.
            builder.AddComponentParameter(66, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, RefreshIPAddressAssociations));
            builder.AddComponentParameter(67, "class", "form-control");
            builder.AddComponentParameter(68, "disabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(69, "Value", _ipAddressUpdateVM.Increment);
            builder.AddComponentParameter(70, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => _ipAddressUpdateVM.Increment = value));
            builder.AddComponentParameter(71, "ValueExpression", (Expression<Func<int>>)(() => _ipAddressUpdateVM.Increment));
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenRegion(72);
            BuildLabelColumn(builder, "col-6 col-lg-3 pr-1 d-flex align-items-center", (string)_localize["New gateway"]);
            builder.CloseRegion();
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "col-6 col-lg-3");
            builder.OpenComponent<IPv4AddressInputComponent>(75);
            builder.AddComponentParameter(76, "CssClass", "form-control");
            builder.AddComponentParameter(77, "IsDisabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(78, "Value", _ipAddressUpdateVM.Gateway);
            builder.AddComponentParameter(79, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _ipAddressUpdateVM.Gateway = value));
            builder.AddComponentParameter(80, "ValueExpression", (Expression<Func<string>>)(() => _ipAddressUpdateVM.Gateway));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // password
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "row no-gutters mt-2");
            // Two empty columns push the password label and field under the mask and gateway
            // columns; they are hidden below the sm breakpoint by d-none d-sm-flex.
            builder.AddMarkupContent(92, "<div class=\"col-6 col-lg-3 pr-1 d-none d-sm-flex align-items-center\"></div>\n<div class=\"col-6 col-lg-3 pr-lg-2 mb-1 mb-lg-0 d-none d-sm-flex align-items-center\"></div>\n");
            builder.OpenRegion(93);
            BuildLabelColumn(builder, "col-6 col-lg-3 pr-1 d-flex align-items-center", (string)_localize["Password"]);
            builder.CloseRegion();
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "col-6 col-lg-3");
            builder.OpenComponent<PasswordInputComponent>(96);
            builder.AddComponentParameter(97, "CssClass", "form-control");
            builder.AddComponentParameter(98, "PlaceHolder", (string)_localize["(Optional)"]);
            builder.AddComponentParameter(99, "IsDisabled", _ipAddressUpdateVM.IsDhcpEnabled);
            builder.AddComponentParameter(100, "PasswordValue", _ipAddressUpdateVM.Password);
            builder.AddComponentParameter(101, "PasswordValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _ipAddressUpdateVM.Password = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one row per product in list order, with a leading checkbox column, and wires the
        /// drag-and-drop handlers onto each row.
        /// </summary>
        private void BuildProductTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(200, "div");
            builder.AddAttribute(201, "class", "container");
            builder.OpenElement(202, "div");
            builder.AddAttribute(203, "class", "table-responsive");
            builder.AddAttribute(204, "style", "max-height: 400px");
            builder.OpenElement(205, "table");
            builder.AddAttribute(206, "class", "table table-bordered table-striped table-sm");

            builder.OpenElement(210, "thead");
            builder.AddAttribute(211, "class", "thead-light");
            builder.OpenElement(212, "tr");
            builder.AddMarkupContent(213, "<th></th>");
            // Header texts are localized one by one, and their order must match the order of the
            // cells written for each row below.
            foreach (var header in new[] { "Model", "Product Id", "DHCP", "Old IP address", "New IP Address", "Firmware", "Description", "Result" })
            {
                builder.OpenElement(214, "th");
                builder.AddContent(215, (string)_localize[header]);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(220, "tbody");
            foreach (var productUpdateVM in _productUpdateVMs)
            {
                builder.OpenElement(221, "tr");
                builder.AddAttribute(222, "style", "color:" + GetFrontColor(productUpdateVM.State));
                builder.AddAttribute(223, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, e => OnContainerDragEnter(e, productUpdateVM)));
                builder.AddAttribute(224, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, e => OnContainerDragLeave(e, productUpdateVM)));
                builder.AddAttribute(225, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, e => OnContainerDrop(e, productUpdateVM)));
                // A plain string renders as an inline browser handler; cancelling dragover's
                // default action is what lets the browser raise drop on the row.
                builder.AddAttribute(226, "ondragover", "event.preventDefault();");
                builder.AddAttribute(227, "class", "draggable " + productUpdateVM.CssClass);
                builder.AddAttribute(228, "draggable", "true");
                builder.AddAttribute(229, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, e => OnItemDragStart(e, productUpdateVM)));

                // Rendering clears the selection of unreachable products, so they are left out of
                // address generation and of SendUpdateRequests.
                if (productUpdateVM.State == EProductState.Unreachable)
                {
                    productUpdateVM.IsSelected = false;
                }

                builder.OpenElement(230, "td");
                builder.OpenElement(231, "input");
                builder.AddAttribute(232, "type", "checkbox");
                // The checked attribute and the onchange binder form a manual two-way binding, and
                // SetUpdatesAttributeName lets the renderer know the binder updates checked.
                builder.AddAttribute(233, "checked", BindConverter.FormatValue(productUpdateVM.IsSelected));
                // Toggling a row changes only IsSelected; its address is assigned on the next call
                // to RefreshIPAddressAssociations or UpdateIPAddressAssociations.
                builder.AddAttribute(234, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => productUpdateVM.IsSelected = value, productUpdateVM.IsSelected));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(240, "td");
                builder.AddContent(241, productUpdateVM.FirmwareName);
                builder.CloseElement();
                builder.OpenElement(242, "td");
                builder.AddContent(243, productUpdateVM.ProductId);
                builder.CloseElement();
                builder.OpenElement(244, "td");
                builder.AddContent(245, productUpdateVM.IsDhcpEnabled);
                builder.CloseElement();
                builder.OpenElement(246, "td");
                builder.AddContent(247, productUpdateVM.IPAddress);
                builder.CloseElement();
                builder.OpenElement(248, "td");
                // Empty while null, meaning the row is unselected or DHCP addressing is in effect.
                builder.AddContent(249, productUpdateVM.NewIPAddress);
                builder.CloseElement();
                builder.OpenElement(250, "td");
                builder.AddContent(251, productUpdateVM.FirmwareVersion);
                builder.CloseElement();
                builder.OpenElement(252, "td");
                builder.AddContent(253, productUpdateVM.Description);
                builder.CloseElement();
                builder.OpenElement(254, "td");
                builder.AddContent(255, productUpdateVM.StateDetails);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion
    }
}
