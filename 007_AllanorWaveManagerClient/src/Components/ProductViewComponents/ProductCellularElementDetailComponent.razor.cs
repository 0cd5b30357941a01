using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    /// <summary>
    /// Panel to display Product's cellular element.
    /// </summary>
    public class ProductCellularElementDetailComponent : ComponentBase
    {
        #region Attributes
        /// <summary>
        /// The CellularElement's Id to display.
        /// </summary>
        /// <value>The element id.</value>
        [Parameter] public int ElementId { get; set; }

        /// <summary>
        /// Dependency injection of the localization manager.
        /// </summary>
        /// <value>The dependency injection of the localization manager..</value>
        [Inject] IStringLocalizer<ProductCellularElementDetailComponent> _localize { get; set; }

        /// <summary>
        /// Dependency injection of the CellularElementService.
        /// </summary>
        /// <value>The dependency injection of the CellularElementService.</value>
        [Inject] Services.HttpServices.NetworkItemServices.CellularElementService _cellularElementService { get; set; }

        /// <summary>
        /// The cellular element's view model.
        /// </summary>
        /// <value>The cellular element's view model.</value>
        CellularElementVM _cellularElementVM;
        #endregion

        #region Initialization
        /// <summary>
        /// Fetch the cellular element's data from api whenever the ElementId property change.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await RefreshCellularElementAsync();
        }

        /// <summary>
        /// Refresh the Product's cellular element.
        /// </summary>
        private async Task RefreshCellularElementAsync()
        {
            // The whole list of cellular elements is fetched and filtered on the client by
            // ElementId; only the first match is shown.
            var listCellularElement = (await _cellularElementService.GetFilteredItemsAsync((cellularElement) => 
                                                                cellularElement.ElementId == ElementId)).ToList();
            // When nothing matches, the view model is cleared, so no element is shown.
            if (listCellularElement.Any())
            {
                _cellularElementVM = new CellularElementVM(listCellularElement.First());
            }
            else
            {
                _cellularElementVM = null;
            }
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Build the table showing the cellular element.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The outer div is always emitted, so an element with no data yet renders as an empty
            // container rather than nothing.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2 d-flex");
            if (_cellularElementVM != null)
            {
                builder.OpenElement(2, "table");
                builder.AddAttribute(3, "class", "m-2 table-sm table-hover flex-grow-1 table-responsive");
                builder.AddAttribute(4, "style", "font-size:0.8em;");

                builder.OpenElement(5, "thead");
                builder.OpenElement(6, "tr");
                // Header keys double as localization keys; their order must match the cells array
                // below column for column.
                var headers = new[] { "Name", "Model", "Used SIM", "SIM status", "IMSI", "Operator", "Network type" };
                foreach (var header in headers)
                {
                    // Sequence numbers stay fixed inside the loop, as Blazor expects for repeated
                    // content from the same source line.
                    builder.OpenElement(7, "th");
                    builder.AddAttribute(8, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(9, _localize[header].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(10, "tbody");
                builder.AddAttribute(11, "style", "background-color:#f8f9fa;");
                builder.OpenElement(12, "tr");
                // Seven cells, in the same order as the seven headers above; adding a column means
                // editing both arrays together.
                var cells = new[]
                {
                    _cellularElementVM.Name,
                    _cellularElementVM.Model,
                    _cellularElementVM.SimSelectedLabel,
                    _cellularElementVM.SimStatusLabel,
                    _cellularElementVM.IMSILabel,
                    _cellularElementVM.OperatorLabel,
                    _cellularElementVM.RegistrationClassLabel
                };
                foreach (var cell in cells)
                {
                    builder.OpenElement(13, "td");
                    builder.AddAttribute(14, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(15, cell);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        #endregion
    }
}
