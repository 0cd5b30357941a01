/*
 * Shows a single GPS reading for one element as a one-row table. Each time parameters are set,
 * RefreshGpsElementAsync fetches the GPS records whose ElementId matches and keeps the first one
 * as a GpsElementVM in _gpsElementVM. BuildRenderTree reads that field and draws the header and
 * one body row through AddCell only when it is non-null.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public class ProductGpsElementDetailComponent : ComponentBase
    {
        private const string CellClass = "text-nowrap overflow-hidden";

        /// <summary>
        /// Localizer keys for the six columns, in the same order as the AddCell calls in
        /// BuildRenderTree; the sixth header sits over CourseDegree.
        /// </summary>
        private static readonly string[] _headerLabels =
        {
            "Date", "Latitude", "Longitude", "Altitude", "Speed", "Steering angle"
        };

        [Parameter]
        public int ElementId { get; set; }

        [Inject]
        private IStringLocalizer<ProductGpsElementDetailComponent> _localize { get; set; }

        [Inject]
        private GpsElementService _gpsElementService { get; set; }

        /// <summary>
        /// Null before the first fetch completes, so the first render shows only the outer div.
        /// </summary>
        private GpsElementVM? _gpsElementVM;


        /// <summary>
        /// Runs on every parameter set, so a new ElementId replaces the reading shown.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await RefreshGpsElementAsync();
        }
        private async Task RefreshGpsElementAsync()
        {
            // Only the first matching record is kept, in whatever order the service returns them;
            // any later matches are ignored.
            List<GpsElementDTO> lastGpsElementDTORecord = (await _gpsElementService.GetFilteredItemsAsync(
                gpsElement => (gpsElement.ElementId == ElementId))).ToList();
            // With no readings _gpsElementVM is cleared, so an empty div is shown.
            if(lastGpsElementDTORecord.Any())
                _gpsElementVM = new GpsElementVM(lastGpsElementDTORecord.First());
            else
                _gpsElementVM = null;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2 d-flex");
            if (_gpsElementVM != null)
            {
                builder.OpenElement(2, "table");
                builder.AddAttribute(3, "class", "m-2 table-sm table-hover flex-grow-1 table-responsive");
                builder.AddAttribute(4, "style", "font-size:0.8em;");

                builder.OpenElement(5, "thead");
                builder.OpenElement(6, "tr");
                foreach (string header in _headerLabels)
                {
                    builder.OpenElement(7, "th");
                    builder.AddAttribute(8, "class", CellClass);
                    builder.AddContent(9, _localize[header].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(10, "tbody");
                builder.AddAttribute(11, "style", "background-color:#f8f9fa;");
                // Exactly one body row is rendered; sequences 13–18 are distinct per cell, and
                // AddCell wraps each one in its own region.
                builder.OpenElement(12, "tr");
                AddCell(builder, 13, _gpsElementVM.DateTimeLabel);
                AddCell(builder, 14, _gpsElementVM.Latitude);
                AddCell(builder, 15, _gpsElementVM.Longitude);
                AddCell(builder, 16, _gpsElementVM.Altitude);
                AddCell(builder, 17, _gpsElementVM.Speed);
                AddCell(builder, 18, _gpsElementVM.CourseDegree);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Static because it touches no component state; the region lets every cell reuse inner
        /// sequence numbers 0–2.
        /// </summary>
        private static void AddCell(RenderTreeBuilder builder, int sequence, string? content)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", CellClass);
            builder.AddContent(2, content);
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
