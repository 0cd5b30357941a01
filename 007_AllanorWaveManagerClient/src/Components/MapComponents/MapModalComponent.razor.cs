/*
 * A Blazor modal that works with JavaScript map code to save a product's position. The first
 * render creates the map container div, then asks JavaScript to build the map there, centred on a
 * fixed point and tied to the product id. JavaScript calls back into OpenModal with clicked
 * coordinates, which are stored in lat and lng and used to fill the dialog text. Confirm sends
 * those coordinates to ProductService as a GnssStatusDTO and reports the result in a toast. The
 * dialog is shown or hidden only by swapping a Bootstrap display class, so the map element stays
 * in the DOM the whole time.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Components.MapComponents
{
    public class MapModalComponent : ComponentBase, IAsyncDisposable
    {
        private const string MODAL_MAP_DIV_ID = "mapModal";

        /// <summary>
        /// These values set the starting view passed to JavaScript. OpenModal also uses the centre
        /// as the marker for "no position chosen".
        /// </summary>
        private readonly int zoom = 2;
        private readonly double globalMapLatitude = 48.806863461085190;
        private readonly double globalMapLongitude = 30.585937500000004;

        /// <summary>
        /// Bootstrap display class added to the dialog: "d-none" hides it, "d-block" shows it.
        /// </summary>
        private string displayModal = "d-none";
        private string modalTitle = "";
        private string modalBody = "";
        private string confirmButton = "";
        private string cancelButton = "";
        private bool shouldConfirm = true;

        [Parameter]
        public ProductDTO Product { get; set; } = null!;        

        [Inject] private IStringLocalizer<MapModalComponent> _localize { get; set; } = null!;
        [Inject] private ProductService _productService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private IToastService _toastService { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
        
        private double lat { get; set; }
        private double lng { get; set; }

        protected override async Task OnInitializedAsync()
        {
            // The object reference lets JavaScript call the [JSInvokable] OpenModal on this
            // instance.
            var dotNetRef = DotNetObjectReference.Create(this);
            await _jsRuntime.InvokeVoidAsync("InitMapModalDotNetReference", dotNetRef);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // The map can only be attached after the first render, because only then does the
                // "mapModal" div built in BuildRenderTree exist in the DOM.
                await _jsRuntime.InvokeVoidAsync("InitializeMapModal", MODAL_MAP_DIV_ID, globalMapLatitude, globalMapLongitude, zoom, Product.Id);
            }
        }

        /// <summary>
        /// Called from JavaScript with a map position, so Blazor does not re-render on its own
        /// afterwards.
        /// </summary>
        [JSInvokable]
        public async Task OpenModal(double lat, double lng)
        {
            this.lat = lat;
            this.lng = lng;

            // True when the coordinate is within 0.00001 of the starting centre. For example,
            // 48.80686 differs from 48.806863461 by about 0.0000035, so it counts as the centre
            // and the OK-only warning is shown.
            bool isDiffLat = Math.Abs(lat - globalMapLatitude) < 0.000_01;
            bool isDiffLng = Math.Abs(lng - globalMapLongitude) < 0.000_01;
            if (isDiffLat && isDiffLng)
            {
                modalTitle = _localize["Attention"];
                modalBody = _localize["You have to click on the map to activate a valid position ?"];
                confirmButton = _localize["OK"];
                cancelButton = "";
                shouldConfirm = false;
            }
            else
            {
                modalTitle = _localize["Confirmation"];
                modalBody = _localize["Do you want to save this position ?"];
                confirmButton = _localize["Confirm"];
                cancelButton = _localize["Cancel"];
                shouldConfirm = true;
            }
            
            displayModal = "d-block";

            // The call comes from JavaScript rather than a Blazor event, so a re-render must be
            // requested here or the dialog would stay hidden.
            StateHasChanged();
        }

        public async ValueTask DisposeAsync()
        {
            await _jsRuntime.InvokeVoidAsync("RemoveMapModal");
        }

        /// <summary>
        /// In the warning case it only closes the dialog. Otherwise it stores the last clicked
        /// coordinates as a LastKnown fix, with both timestamps set to now in UTC.
        /// </summary>
        private async Task Confirm()
        {
            if (!shouldConfirm)
            {
                displayModal = "d-none";
                return;
            }

            GnssStatusDTO gnss = new GnssStatusDTO()
            {
                GnssState = EGnssState.LastKnown,
                ProductionDateTime_Utc = DateTime.UtcNow,
                ReceptionDateTime_Utc = DateTime.UtcNow,
                Latitude = lat,
                Longitude = lng,
            };

            bool isSuccess = await _productService.AddProductPosition(Product.Id, gnss);
            if (isSuccess)
            {
                _toastService.ShowSuccess(_localize["Position was successfully added"]);
            }
            else
            {
                _toastService.ShowError(_localize["Add position failed"]);
            }

            // The dialog closes whether or not the save worked; the toast is the only feedback on
            // the result.
            displayModal = "d-none";
        }

        private void Cancel()
        {
            displayModal = "d-none";
        }

        /// <summary>
        /// Each builder sequence number is a fixed constant so the diff stays stable when the
        /// optional buttons appear or vanish.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", MODAL_MAP_DIV_ID);
            builder.AddAttribute(2, "style", "height: 500px;");
            builder.CloseElement();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "modal-dialog " + displayModal);
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "modal-content");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "modal-header");
            // The extra class is applied only when the title text is exactly "Attention".
            string titleClass = modalTitle == "Attention" ? "attention-title" : "";
            builder.OpenElement(9, "h5");
            builder.AddAttribute(10, "class", "modal-title " + titleClass);
            builder.AddContent(11, modalTitle);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "modal-body");
            builder.OpenElement(14, "p");
            builder.AddContent(15, modalBody);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "modal-footer");
            // Each button is drawn only when its text is non-empty. Before any OpenModal call both
            // are empty, so there are no buttons; in the warning case only the confirm button
            // appears.
            if (!string.IsNullOrEmpty(confirmButton))
            {
                builder.OpenElement(18, "button");
                builder.AddAttribute(19, "class", "btn btn-primary");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
                builder.AddContent(21, confirmButton);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(cancelButton))
            {
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "class", "btn btn-secondary");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
                builder.AddContent(25, cancelButton);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

    }
}
