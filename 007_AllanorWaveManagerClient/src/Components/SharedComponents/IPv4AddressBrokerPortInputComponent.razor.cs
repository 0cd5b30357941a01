/*
 * Renders a form that edits an IPv4 listening address, a broker port and a file transfer port,
 * either for one product or for a whole list of products. Three pass-through properties read from
 * Product, fall back to the first item of Products, and on write update Product alone or else
 * every item in Products. Input handlers check each keystroke, keep one error message per field
 * and write through those properties, and the render tree shows the errors and disables Save while
 * any is set. Save either closes the cascading modal with the edited object or raises
 * OnProductsUpdated, and Cancel only acts in modal mode.
 */
using Allanor.WaveManager.Client.Components.ProductAssociationComponents.ViewModels;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class IPv4AddressBrokerPortInputComponent : ComponentBase
    {
        [Inject] private IStringLocalizer<IPv4AddressBrokerPortInputComponent> _localize { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// Used by ModifyAsync and CancelAsync only when IsModal is true.
        /// </summary>
        [CascadingParameter] private BlazoredModalInstance _blazoredModalInstance { get; set; }

        /// <summary>Mono-produit (édition depuis la liste complète) — priorité</summary>
        [Parameter] public ProductAssociationVM? Product { get; set; }

        /// <summary>
        /// Multi-product mode: used only while Product is null, in which case every edit is written
        /// to all items.
        /// </summary>
        [Parameter] public List<ProductAssociationVM>? Products { get; set; }

        [Parameter] public string IPAddressLabel { get; set; }
        [Parameter] public string BrokerPortLabel { get; set; }
        [Parameter] public string FileTransferPortLabel { get; set; }
        /// <summary>
        /// Always invoked with Products, even in single-product mode, so a parent passing only
        /// Product receives whatever Products holds.
        /// </summary>
        [Parameter] public EventCallback<List<ProductAssociationVM>> OnProductsUpdated { get; set; }
        [Parameter] public bool IsModal { get; set; } = false;

        /// <summary>
        /// The getter also falls back to the first of Products when Product is set but its address
        /// is null, and yields null if neither source has a value; the setter does nothing when
        /// both sources are null.
        /// </summary>
        public string? ListeningInterfaceIPAddress
        {
            get
            {
                return Product?.ListeningInterfaceIPAddress ?? Products?.FirstOrDefault()?.ListeningInterfaceIPAddress;
            }
            set
            {
                if (Product != null)
                {
                    Product.ListeningInterfaceIPAddress = value;
                }
                else if (Products != null)
                {
                    foreach (var product in Products)
                    {
                        product.ListeningInterfaceIPAddress = value;
                    }
                }
            }
        }
        /// <summary>
        /// Yields 0 when no value is found, for example when Product is null and Products is an
        /// empty list, since FirstOrDefault returns null there.
        /// </summary>
        public int BrokerPort
        {
            get
            {
                return Product?.BrokerPort ?? Products?.FirstOrDefault()?.BrokerPort ?? 0;
            }
            set
            {
                if (Product != null)
                {
                    Product.BrokerPort = value;
                }
                else if (Products != null)
                {
                    foreach (var product in Products)
                    {
                        product.BrokerPort = value;
                    }
                }
            }
        }
        /// <summary>
        /// Same read and write rules as BrokerPort, including the 0 fallback.
        /// </summary>
        public int FileTransferPort
        {
            get
            {
                return Product?.FileTransferPort ?? Products?.FirstOrDefault()?.FileTransferPort ?? 0;
            }
            set
            {
                if (Product != null)
                {
                    Product.FileTransferPort = value;
                }
                else if (Products != null)
                {
                    foreach (var product in Products)
                    {
                        product.FileTransferPort = value;
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty means the field is valid; all three start as null, so Save is enabled
        /// before anything is typed.
        /// </summary>
        private string ErrorMessage { get; set; }
        private string BrokerPortErrorMessage { get; set; }
        private string FileTransferPortErrorMessage { get; set; }

        /// <summary>
        /// The typed text is stored before it is checked, so an invalid address still reaches the
        /// products; the error only blocks Save and shows a message.
        /// </summary>
        private void OnInputChanged(ChangeEventArgs args)
        {
            string value = args.Value.ToString();
            ListeningInterfaceIPAddress = value;

            var ipAddress = new Regex(@"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            if (!ipAddress.IsMatch(value))
            {
                ErrorMessage = "Invalid IP address";
            }
            else if (value.EndsWith(".255"))
            {
                ErrorMessage = "IP address cannot end with 255";
            }
            else
            {
                ErrorMessage = string.Empty;
            }

            Console.WriteLine($"ListeningInterfaceIPAddress: {ListeningInterfaceIPAddress}");
        }

        /// <summary>
        /// isBrokerPort picks which property and which error message are affected; unlike the
        /// address handler, a value is written only when it passes, so typing 70000 leaves the
        /// previous port in place.
        /// </summary>
        private void OnPortChanged(ChangeEventArgs args, bool isBrokerPort)
        {
            string value = args.Value.ToString();

            if (string.IsNullOrEmpty(value))
            {
                if (isBrokerPort)
                {
                    BrokerPortErrorMessage = "Port cannot be empty";
                }
                else
                {
                    FileTransferPortErrorMessage = "Port cannot be empty";
                }
            }
            else if (!int.TryParse(value, out var port) || port < 0 || port > 65535)
            {
                // Rejects non-integer text such as 8.5 and anything outside 0 to 65535 inclusive,
                // so 0 is accepted.
                if (isBrokerPort)
                {
                    BrokerPortErrorMessage = "Invalid port number";
                }
                else
                {
                    FileTransferPortErrorMessage = "Invalid port number";
                }
            }
            else
            {
                if (isBrokerPort)
                {
                    // Goes through the pass-through setter, so in multi-product mode every product
                    // gets the new port.
                    BrokerPort = port;
                    BrokerPortErrorMessage = string.Empty;
                }
                else
                {
                    FileTransferPort = port;
                    FileTransferPortErrorMessage = string.Empty;
                }
            }

            Console.WriteLine($"BrokerPort: {BrokerPort}, FileTransferPort: {FileTransferPort}");
        }


        /// <summary>
        /// If no error is set, either closes the modal with the result or raises OnProductsUpdated.
        /// </summary>
        private async Task ModifyAsync()
        {
            // An edited field was written to every product as it was typed, so nothing is reassigned
            // here and in multi-product mode untouched fields keep each product's own value.

            if (string.IsNullOrEmpty(ErrorMessage) && string.IsNullOrEmpty(BrokerPortErrorMessage) && string.IsNullOrEmpty(FileTransferPortErrorMessage))
            {
                // Modal result is Product when set, otherwise the Products list; the casts to
                // object are needed for the two types to meet in the null-coalescing expression.
                if (IsModal)
                {
                    await _blazoredModalInstance.CloseAsync(ModalResult.Ok((object?)Product ?? (object?)Products));
                }
                else
                {
                    await OnProductsUpdated.InvokeAsync(Products);
                }
            }
        }

        private async Task CancelAsync()
        {
            // Outside a modal, cancelling has no effect.
            if (IsModal)
            {
                await _blazoredModalInstance.CloseAsync(ModalResult.Cancel());
            }
        }

        /// <summary>
        /// Sequence numbers are fixed per source position rather than counted at runtime, so the
        /// renderer can match elements between renders even when an error div appears or
        /// disappears.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "container-fluid");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row mb-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-12 col-md-6");
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "for", "ipAddress");
            builder.AddAttribute(8, "class", "form-label");
            builder.AddContent(9, IPAddressLabel);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n            ");
            builder.OpenElement(11, "input");
            builder.AddAttribute(12, "type", "text");
            builder.AddAttribute(13, "id", "ipAddress");
            builder.AddAttribute(14, "class", "form-control");
            // oninput validates on each keystroke, while the onchange binder below writes the raw
            // text again when the field is committed.
            builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));
            builder.AddAttribute(16, "value", BindConverter.FormatValue(ListeningInterfaceIPAddress, (CultureInfo?)null));
            builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => ListeningInterfaceIPAddress = value, ListeningInterfaceIPAddress, (CultureInfo?)null));
            // Marks value as the attribute the binder keeps updated, so the input shows the bound
            // value after re-renders.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            // The error div is added only while a message exists, and its sequence numbers stay
            // reserved either way.
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "text-danger mt-1");
                builder.AddContent(20, ErrorMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(21, "\r\n\r\n    ");
            // Each port row gets its own sequence number and is wrapped in a region, so the row's
            // internal numbering can restart at 0 without clashing with this method's numbers.
            RenderPortRow(builder, 22, "brokerPort", BrokerPortLabel, BrokerPort, value => BrokerPort = value, true, BrokerPortErrorMessage);

            builder.AddMarkupContent(23, "\r\n\r\n    ");
            RenderPortRow(builder, 24, "fileTransferPort", FileTransferPortLabel, FileTransferPort, value => FileTransferPort = value, false, FileTransferPortErrorMessage);

            builder.AddMarkupContent(25, "\r\n\r\n    ");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "row");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "col-12 text-end");
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "btn btn-primary");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModifyAsync));
            // Disabled while any of the three messages is set; ModifyAsync repeats the same check
            // before acting.
            builder.AddAttribute(34, "disabled", !string.IsNullOrEmpty(ErrorMessage) || !string.IsNullOrEmpty(BrokerPortErrorMessage) || !string.IsNullOrEmpty(FileTransferPortErrorMessage));
            builder.AddContent(35, _localize["Save"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shared by both port fields; setValue and isBrokerPort decide which property and which
        /// handler branch a row drives.
        /// </summary>
        private void RenderPortRow(RenderTreeBuilder builder, int sequence, string id, string label, int value, Action<int> setValue, bool isBrokerPort, string errorMessage)
        {
            // The region scopes the sequence numbers below to this row, which is why both calls
            // can reuse 0 to 18.
            builder.OpenRegion(sequence);

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row mb-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12 col-md-6");
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "for", id);
            builder.AddAttribute(6, "class", "form-label");
            builder.AddContent(7, label);
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n            ");
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "type", "number");
            builder.AddAttribute(11, "id", id);
            builder.AddAttribute(12, "class", "form-control");
            // The lambda captures isBrokerPort, so each row routes its keystrokes to its own
            // branch of OnPortChanged.
            builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnPortChanged(args, isBrokerPort)));
            // Invariant culture keeps the number free of locale group separators, which a number
            // input would not accept.
            builder.AddAttribute(14, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
            builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            if (!string.IsNullOrEmpty(errorMessage))
            {
                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "text-danger mt-1");
                builder.AddContent(18, errorMessage);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseRegion();
        }
    }
}
