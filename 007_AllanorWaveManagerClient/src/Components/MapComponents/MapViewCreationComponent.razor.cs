/*
 * A form component that saves the current map view under a name the user enters. On init it
 * creates a MapViewCreationVM and an EditContext over it; until then it renders a spinner. On
 * submit it validates, reads the map centre and zoom from JavaScript, fills the view model's DTO,
 * and posts it through MapViewService. A successful create refreshes the view table if it is
 * visible, shows a toast and closes the cascaded Blazored modal; a failure shows an error toast
 * and leaves the modal open.
 */
using Allanor.WaveManager.Client.Components.MapComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.MapView;
using Blazored.Modal;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Components.MapComponents
{
    /// <summary>
    /// Meant to be shown inside a Blazored modal, which supplies the cascading modal instance that
    /// SaveMapView closes on success.
    /// </summary>
    public class MapViewCreationComponent : WMComponentBase
    {
        private MapViewCreationVM _mapViewCreationVM = null!;
        private EditContext _editContext = null!;

        [CascadingParameter] private BlazoredModalInstance _blazoredModalInstance { get; set; } = null!;
        [Inject] private IStringLocalizer<MapViewCreationComponent> _localize { get; set; } = null!;
        [Inject] private MapViewService _mapViewService { get; set; } = null!;
        [Inject] private IToastService _toastService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;

        /// <summary>
        /// BuildRenderTree checks _editContext for null, so the form appears only once this has
        /// run.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            _mapViewCreationVM = new MapViewCreationVM(_localize);

            _editContext = new EditContext(_mapViewCreationVM);
        }

        /// <summary>
        /// The form uses OnSubmit rather than OnValidSubmit, so this method must validate itself.
        /// Validate runs the VM's name check through the DataAnnotationsValidator placed in the
        /// form.
        /// </summary>
        private async Task SaveMapView()
        {
            if (_editContext.Validate())
            {
                // JavaScript returns the map centre as a JSON object that is expected to have
                // "lat" and "lng" properties.
                JsonElement viewCoordinates =  await _jsRuntime.InvokeAsync<JsonElement>("GetCenter");
                float zoom = await _jsRuntime.InvokeAsync<float>("GetZoom");

                bool isLatitudeSet = false;
                bool isLongitudeSet = false;
                // A zoom of exactly 0 counts as not set, so a view at zoom 0 is never saved.
                bool isZoomSet = zoom != 0;

                // The element's raw text is parsed with invariant culture, so "48.8" becomes 48.8
                // whatever the browser locale is. A missing or non-numeric property leaves the
                // flag false.
                if (viewCoordinates.TryGetProperty("lat", out JsonElement latElement)
                    && double.TryParse(latElement.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double latitude))
                {
                    _mapViewCreationVM.Data.Latitude = latitude;
                    isLatitudeSet = true;
                }

                if (viewCoordinates.TryGetProperty("lng", out JsonElement lngElement)
                    && double.TryParse(lngElement.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double longitude))
                {
                    _mapViewCreationVM.Data.Longitude = longitude;
                    isLongitudeSet = true;
                }


                // If any of the three values is missing, the method returns silently, with no
                // toast and with the modal left open.
                if (isLatitudeSet && isLongitudeSet && isZoomSet)
                {
                    _mapViewCreationVM.Data.CreationDateTime_Utc = DateTime.UtcNow;
                    _mapViewCreationVM.Data.Zoom = zoom;

                    
                    CreateOperationResponseDTO? responseDTO = await _mapViewService.AddMapView(_mapViewCreationVM.Data);
                    if (responseDTO != null)
                    {

                        if (responseDTO.IsCreated)
                        {
                            // The table is refreshed only when the page's global flag says it is
                            // on screen.
                            bool isTableVisible = await _jsRuntime.InvokeAsync<bool>("eval", "window.isTableVisible");
                            if (isTableVisible)
                            {
                                await _jsRuntime.InvokeVoidAsync("RefreshMapViewTable");
                            }
                            _toastService.ShowSuccess(_localize["A new map view has been created."]);
                            await _blazoredModalInstance.CloseAsync();
                        }
                        else
                        {
                            // The whole concatenated text is used as the lookup key. When no
                            // resource matches it, the localizer returns the key text, so the
                            // server message appears as it is.
                            _toastService.ShowError(_localize["An error has occured, error " + responseDTO.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (_editContext != null)
            {
                builder.OpenComponent<EditForm>(0);
                builder.AddComponentParameter(1, nameof(EditForm.EditContext), _editContext);
                builder.AddComponentParameter(2, nameof(EditForm.OnSubmit), EventCallback.Factory.Create<EditContext>(this, SaveMapView));
                // The EditContext argument is ignored; the form body always comes from
                // BuildFormContent.
                builder.AddComponentParameter(3, nameof(EditForm.ChildContent), (RenderFragment<EditContext>)(context => BuildFormContent));
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<SpinnerComponent>(4);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the validator, the error summary, the name input and the submit button inside the
        /// EditForm.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "mb-2 ");
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "label");
            builder.AddAttribute(6, "class", "form-check-label");
            builder.AddContent(7, _localize["Map View"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "class", "form-control");
            builder.AddAttribute(10, "type", "text");
            builder.AddAttribute(11, "placeholder", _localize["View name"].Value);
            // These lines do by hand what @bind does: they format the current name, write the
            // change event's value back to Data.Name, and mark "value" as updated by the element.
            builder.AddAttribute(12, "value", BindConverter.FormatValue(_mapViewCreationVM.Data.Name));
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, value => _mapViewCreationVM.Data.Name = value, _mapViewCreationVM.Data.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "mt-3 d-flex justify-content-center");
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "btn btn-primary");
            // A submit-type button triggers the EditForm's OnSubmit, which runs SaveMapView.
            builder.AddAttribute(18, "type", "submit");
            builder.AddContent(19, _localize["Create"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

    }
}
