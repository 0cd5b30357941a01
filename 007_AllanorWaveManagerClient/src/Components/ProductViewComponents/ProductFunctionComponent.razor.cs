/*
 * Shows a collapsible table of one product's functions and lets the user recolour or open each
 * one. Each time parameters are set, RefreshFunctiondAsync loads the functions whose ProductId
 * matches ProductVM.UniqueId and wraps each in a FunctionVM. BuildRenderTree hands BuildTitle and
 * BuildFunctionTable to a CollapseIconComponent as render fragments, and BuildFunctionTable emits
 * one row per view model through BuildFunctionRow. Clicking a text cell navigates to a page chosen
 * by the function's role. The colour input sends the picked colour to the service and reports the
 * outcome as a toast.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public class ProductFunctionComponent: ComponentBase
    {
        /// <summary>
        /// Applied to every header and body cell so long values stay on one line and are clipped
        /// instead of widening the table.
        /// </summary>
        private const string CellClass = "text-nowrap overflow-hidden";

        /// <summary>
        /// Each label is a localizer key, and the order must match the cells BuildFunctionRow
        /// emits: index, colour picker, then the seven clickable text cells.
        /// </summary>
        private static readonly string[] _headerLabels =
        {
            "N°", " ", "BSSID", "SSID", "Role", "Security", "Mode", "Channel", "Association"
        };

        [Parameter]
        public ProductVM ProductVM { get; set; }

        [Inject]
        private IStringLocalizer<ProductElementComponent> _localize { get; set; }

        [Inject]
        private FunctionService _functionService { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }

        [Inject]
        private IToastService _tastService { get; set; }

        /// <summary>
        /// Null until the first load finishes, and BuildFunctionTable renders only the outer div
        /// while it is null; an empty list instead produces the placeholder row.
        /// </summary>
        private List<FunctionVM> _functionVMs;

        /// <summary>
        /// Runs after every parameter set, so a new ProductVM reloads the list; Blazor re-renders
        /// once the awaited load completes.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await RefreshFunctiondAsync();
        }

        private async Task RefreshFunctiondAsync()
        {
            List<FunctionDTO> functionDTOs = (await _functionService.GetFilteredItemsAsync(
                function => (function.ProductId == ProductVM.UniqueId))).ToList();

            // The whole list is replaced on each refresh, so rows come from the latest fetch and
            // never accumulate.
            _functionVMs = functionDTOs.Select(f => new FunctionVM(f)).ToList();

        }

        /// <summary>
        /// Called from every clickable text cell. Master and ProbeMaster share the association
        /// trace route with both product and function id. Alone goes to the RSSI trace with only
        /// the function id, and MasterMesh goes to the mesh page. Any other role falls back to the
        /// root page.
        /// </summary>
        protected void OnFunctionSelected(FunctionVM functionVM)
        {
            switch (functionVM.Role)
            {
                case Shared.Enums.ETypeRole.Master:
                case Shared.Enums.ETypeRole.ProbeMaster:
                    _navigationManager.NavigateTo($"/AssociationTrace/{functionVM.ProductId}/{functionVM.Id}");
                    break;
                case Shared.Enums.ETypeRole.Alone:
                    _navigationManager.NavigateTo($"/RssiTrace/{functionVM.Id}");
                    break;
                case Shared.Enums.ETypeRole.MasterMesh:
                    _navigationManager.NavigateTo($"/Mesh/{functionVM.ProductId}/{functionVM.Id}");
                    break;
                default:
                    _navigationManager.NavigateTo("/");
                    break;
            }

        }

        /// <summary>
        /// Runs when the colour input commits a value, for example "#ff0000", which is sent with
        /// functionVM.Id. A null result shows the no-response error. Otherwise IsUpdated chooses
        /// between a success toast and the returned ErrorMessage, which is itself used as the
        /// localizer key.
        /// </summary>
        protected async Task OnFunctionColorClicked(ChangeEventArgs args, FunctionVM functionVM)
        {
            string color = args.Value.ToString();
            var updateResult = await _functionService.UpdateFunctionColorAPI(functionVM.Id, color);
            if(updateResult != null)
            {
                if(updateResult.IsUpdated)
                {
                    _tastService.ShowSuccess(_localize["Chart color updated successfully"]);
                }
                else
                {
                    _tastService.ShowError(_localize[updateResult.ErrorMessage]);
                }
            }
            else
            {
                _tastService.ShowError(_localize["No response from server"]);
            }
        }

        /// <summary>
        /// The title and table are passed as RenderFragment delegates, so they are built only when
        /// CollapseIconComponent renders them; BeginOpen is set to true.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin:5px;");
            builder.OpenComponent<CollapseIconComponent>(2);
            builder.AddComponentParameter(3, "BeginOpen", true);
            builder.AddComponentParameter(4, "Title", (RenderFragment)BuildTitle);
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildFunctionTable);
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildTitle(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "m-0 prd-detail-title");
            builder.AddContent(2, _localize["Roles list"].Value);
            builder.CloseElement();
        }

        private void BuildFunctionTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2 d-flex");
            if (_functionVMs != null)
            {
                // Computed once so that the table class and the body branch agree: with rows the
                // table gets table-responsive, and without rows a single placeholder row is
                // emitted.
                bool hasFunctions = _functionVMs.Any();

                builder.OpenElement(2, "table");
                builder.AddAttribute(3, "class", "m-2 table-sm table-hover flex-grow-1 " + (hasFunctions ? "table-responsive" : ""));
                builder.AddAttribute(4, "style", "font-size:0.8em");

                builder.OpenElement(5, "thead");
                builder.OpenElement(6, "tr");
                // Sequence numbers 7–9 repeat on every iteration; Blazor matches these frames by
                // position, which holds because the header list is fixed.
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
                if (hasFunctions)
                {
                    // Each row is wrapped in region 12 inside BuildFunctionRow, so its own
                    // sequence numbers restart at 0 without clashing with those of the placeholder
                    // branch.
                    foreach (var functionVM in _functionVMs)
                    {
                        BuildFunctionRow(builder, functionVM);
                    }
                }
                else
                {
                    builder.OpenElement(13, "tr");
                    builder.OpenElement(14, "td");
                    builder.AddAttribute(15, "colspan", "8");
                    builder.AddContent(16, _localize["No detail to display"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void BuildFunctionRow(RenderTreeBuilder builder, FunctionVM functionVM)
        {
            builder.OpenRegion(12);
            builder.OpenElement(0, "tr");
            // The pointer cursor covers the whole row, but only the text cells added by
            // AddSelectableCell carry onclick; the index and colour cells never navigate.
            builder.AddAttribute(1, "style", "cursor:pointer");

            builder.OpenElement(2, "td");
            builder.AddAttribute(3, "class", CellClass);
            builder.AddContent(4, functionVM.Index);
            builder.CloseElement();

            builder.OpenElement(5, "td");
            builder.AddAttribute(6, "class", CellClass);
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "type", "color");
            builder.AddAttribute(9, "value", functionVM.ChartColor);
            // The lambda captures this row's functionVM, so each picker updates its own function.
            builder.AddAttribute(10, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => OnFunctionColorClicked(args, functionVM)));
            builder.CloseElement();
            builder.CloseElement();

            // A BSSID equal to the all-zero string is passed as null, which leaves the cell empty.
            AddSelectableCell(builder, 11, functionVM, functionVM.BSsid != "00:00:00:00:00:00" ? functionVM.BSsid : null);
            AddSelectableCell(builder, 12, functionVM, functionVM.Ssid);
            AddSelectableCell(builder, 13, functionVM, functionVM.RoleLabel);
            AddSelectableCell(builder, 14, functionVM, functionVM.SecurityLabel);
            AddSelectableCell(builder, 15, functionVM, functionVM.BandLabel);
            AddSelectableCell(builder, 16, functionVM, functionVM.ChannelLabel);
            // When ChannelLabel is "NC", the association cell is left empty whatever
            // AssociationLabel holds.
            AddSelectableCell(builder, 17, functionVM, functionVM.ChannelLabel == "NC" ? null : functionVM.AssociationLabel);

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The region lets the fixed inner numbers 0–3 be reused under each caller-supplied
        /// sequence. A null content emits no text node, but the cell still navigates when clicked.
        /// </summary>
        private void AddSelectableCell(RenderTreeBuilder builder, int sequence, FunctionVM functionVM, string? content)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", CellClass);
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFunctionSelected(functionVM)));
            if (content != null)
            {
                builder.AddContent(3, content);
            }
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
