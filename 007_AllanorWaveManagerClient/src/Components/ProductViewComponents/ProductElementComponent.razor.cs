using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    /// <summary>
    /// Expansion panel to display and manage Product's elements.
    /// </summary>
    public class ProductElementComponent: WMComponentBase, Shared.SignalR.IListener<ProductNetworkSelectedWebAssemblySignal>
    {
        #region Attributes
        /// <summary>
        /// The product's to manage.
        /// </summary>
        /// <value>The product.</value>
        [Parameter] public ProductVM ProductVM { get; set; }

        /// <summary>
        /// Dependency injection of the localization manager.
        /// </summary>
        /// <value>The dependency injection of the localization manager..</value>
        [Inject] private IStringLocalizer<ProductElementComponent> _localize { get; set; }

        /// <summary>
        /// Dependency injection of the signal manager.
        /// </summary>
        /// <value>The dependency injection of the signal manager.</value>
        [Inject] private SignalManager _signalManager { get; set; }

        /// <summary>
        /// Dependency injection of the ElementService.
        /// </summary>
        /// <value>The dependency injection of the ElementService.</value>
        [Inject] private Services.HttpServices.NetworkItemServices.ElementService _elementService { get; set; }

        /// <summary>
        /// Dependency injection of the FunctionService.
        /// </summary>
        /// <value>The dependency injection of the FunctionService.</value>
        [Inject] private Services.HttpServices.NetworkItemServices.FunctionService _functionService { get; set; }

        /// <summary>
        /// The list of element's view models.
        /// </summary>
        /// <value>The list of element's view models.</value>
        List<ElementVM> _elementVMs;

        /// <summary>
        /// The selected element's id.
        /// </summary>
        /// <value>The selected element's id.</value>
        int _selectedElementId;

        /// <summary>
        /// The selected element's type.
        /// </summary>
        /// <value>The selected element's type.</value>
        EElementType _selectedElementType;

        /// <summary>
        /// The selected network's id.
        /// </summary>
        /// <value>The selected network's id.</value>
        int? _selectedNetworkId;
        #endregion

        #region Initialization
        /// <summary>
        /// Fetch the Product's elements data from api whenever the ProductVM property change..
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await RefreshElementsAsync();
        }

        /// <summary>
        /// Refresh the Product's elements.
        /// </summary>
        private async Task RefreshElementsAsync()
        {
            // Every element of the product is reloaded on each parameter set, even when ProductVM
            // has not changed.
            var elementDTOs = (await _elementService.GetFilteredItemsAsync((element) => element.ProductId == ProductVM.UniqueId)).ToList();
            _elementVMs = elementDTOs.Select(e => new ElementVM(e)).ToList();

            // Search and complete deducted network attributes.
            foreach (var elementVM in _elementVMs)
            {
                // An element's own network takes priority; a network is derived from its functions
                // only when the element has none.
                if (elementVM.NetworkId.HasValue)
                {
                    elementVM.DeductedNetworkId = elementVM.NetworkId;
                }
                else
                {
                    // One request per element without a network, awaited one after another, so
                    // load time grows with the number of such elements.
                    var functions = await _functionService.GetFilteredItemsAsync((function) => function.ElementId == elementVM.Id && function.NetworkId.HasValue);
                    if (functions.Any())
                    {
                        // If several functions carry a network, the first one returned wins; the
                        // element stays without a derived network when none does.
                        elementVM.DeductedNetworkId = functions.First().NetworkId;
                    }
                }
            }
        }
        #endregion

        #region Event management
        /// <summary>
        /// Process the selection of a element whether by an user click or 
        /// by a signal send by an other component.
        /// </summary>
        private void OnElementSelected(ElementVM elementVM)
        {
            // Selecting an element clears the network highlight, so element selection and network
            // selection never show together.
            _selectedNetworkId = null;
            _selectedElementId = elementVM.Id;
            _selectedElementType = elementVM.ElementType;
            // The selection is published before re-rendering so that other listeners learn about
            // the element id even if this component's render is skipped.
            _signalManager.PublishWebAssemblySignal(new ProductElementSelectedWebAssemblySignal(elementVM.Id));
            StateHasChanged();
        }


        /// <summary>
        /// Process of the provide signal.
        /// </summary>
        /// <param name="signal">Signal.</param>
        public void Handle(ProductNetworkSelectedWebAssemblySignal signal)
        {
            // If the signal isn't null,
            if (signal != null)
            {
                // A network selection resets the element selection; setting the type to 0 hides
                // the detail panel unless 0 matches a detailed type in the switch below.
                _selectedNetworkId = signal.NetworkId;
                // Zero is used as "no element selected".
                _selectedElementId = 0;
                _selectedElementType = 0;
                StateHasChanged();
            }
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Build the collapsible panel listing the Product's elements.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin:5px;");
            builder.OpenComponent<CollapseIconComponent>(2);
            builder.AddAttribute(3, "BeginOpen", false);
            // The title is passed as a RenderFragment; its sequence numbers continue after those
            // of the outer builder, which keeps them unique within this method.
            builder.AddAttribute(4, "Title", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.OpenElement(5, "p");
                titleBuilder.AddAttribute(6, "class", "m-0 prd-detail-title");
                titleBuilder.AddContent(7, _localize["Physical interfaces"].Value);
                titleBuilder.CloseElement();
            }));
            // Sequence numbers 9 to 42 are used by BuildElementsContent, which renders inside this
            // child content.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildElementsContent);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Build the elements table and the detail of the selected element.
        /// </summary>
        private void BuildElementsContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "d-flex flex-column");
            builder.OpenElement(11, "table");
            builder.AddAttribute(12, "class", "m-2 table-sm table-hover flex-grow-1");
            builder.AddAttribute(13, "style", "font-size:0.8em;");

            builder.OpenElement(14, "thead");
            builder.OpenElement(15, "tr");
            var headers = new[] { "N°", "Type", "Label", "MAC Address", "Status" };
            foreach (var header in headers)
            {
                builder.OpenElement(16, "th");
                builder.AddContent(17, _localize[header].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(18, "tbody");
            builder.AddAttribute(19, "style", "background-color:#f8f9fa;");
            // Before the first load completes, the header is rendered with an empty body.
            if (_elementVMs != null)
            {
                foreach (var element in _elementVMs)
                {
                    builder.OpenElement(20, "tr");
                    builder.AddAttribute(21, "class", "pointer");
                    // An empty colour leaves "background: " with no value, which the browser
                    // ignores, so only rows on the selected network are tinted.
                    builder.AddAttribute(22, "style", "background: " + (element.IsHighLighted(_selectedNetworkId) ? "#b8d1f3" : ""));
                    // The lambda captures this loop's element, so each row reports its own element
                    // when clicked.
                    builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnElementSelected(element)));

                    builder.OpenElement(24, "td");
                    builder.AddAttribute(25, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(26, element.Index);
                    builder.CloseElement();

                    builder.OpenElement(27, "td");
                    builder.AddAttribute(28, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(29, element.Type);
                    builder.CloseElement();

                    builder.OpenElement(30, "td");
                    builder.AddAttribute(31, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(32, element.Label);
                    builder.CloseElement();

                    builder.OpenElement(33, "td");
                    builder.AddAttribute(34, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(35, element.MACAddress);
                    builder.CloseElement();

                    builder.OpenElement(36, "td");
                    builder.AddAttribute(37, "class", "text-nowrap overflow-hidden");
                    builder.AddContent(38, element.Status);
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.CloseElement();

            // Only cellular and GPS elements have a detail panel; any other type, including the
            // reset value, shows no details.
            switch (_selectedElementType)
            {
                case EElementType.Cellular:
                    builder.OpenComponent<ProductCellularElementDetailComponent>(39);
                    // Passing the id as a parameter makes the detail component reload through its
                    // OnParametersSetAsync when the selection changes.
                    builder.AddAttribute(40, "ElementId", _selectedElementId);
                    builder.CloseComponent();
                    break;
                case EElementType.Gnss:
                    builder.OpenComponent<ProductGpsElementDetailComponent>(41);
                    builder.AddAttribute(42, "ElementId", _selectedElementId);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
        }
        #endregion
    }
}
