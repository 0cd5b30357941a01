/*
 * A Blazor page, built by hand in BuildRenderTree, that lists update records for the products of
 * the current group that are licensed for update handling, and lets the user search, page, select,
 * retry and delete them. RefreshUpdates is the single loader: it fetches the licensed products,
 * asks the update service for updates of those products, and stores them newest-first as UpdateVM
 * objects in _updateVMs, with their count in _totalSize. The render tree hands that list to a
 * SortingGrid, which pages it using _currentPage and _pageSize. A search reloads the list and then
 * filters it in memory on the chosen field. The three signal handlers reload the list whenever
 * updates, group-product associations or the current group change.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs;
using Allanor.WaveManager.Client.Components.UpdateComponents;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// The page answers the "Update" route and only for users who meet the "IsEditor" policy. The
    /// three IListener interfaces are served by the Handle methods, which the signal manager calls
    /// once OnInitialized has subscribed this instance.
    /// </summary>
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]
    public class UpdateManagementPage : WMComponentBase,
        IListener<UpdateUpdatedWebAssemblySignal>,
        IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
        IListener<CurrentGroupChangedWebAssemblySignal>
    {

        /// <summary>
        /// All injected properties are filled by dependency injection before OnInitialized runs, so
        /// the lifecycle methods can use them directly.
        /// </summary>
        [Inject]
        private UpdateService _updateService { get; set; }
        [Inject]
        private ProductService _productService { get; set; }
        [Inject]
        private IStringLocalizer<UpdateManagementPage> _localize { get; set; }
        [Inject]
        private IToastService _toastService { get; set; }
        [Inject]
        private IModalService _modalService { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Kept as a constant so that the Route attribute can use it.
        /// </summary>
        public const string PAGE_URL = "Update";

        /// <summary>
        /// Stays null until the first RefreshUpdates completes, and BuildRenderTree shows a spinner
        /// while it is null. Both a refresh and a search replace the whole list, so selection flags
        /// from the old UpdateVM objects are lost.
        /// </summary>
        private List<UpdateVM> _updateVMs;

        /// <summary>
        /// Set by the component reference capture in BuildUpdatesGrid, so it is only usable after
        /// the grid has rendered once, as it is when its select-all callback fires.
        /// </summary>
        private SortingGrid<UpdateVM> _sortingGrid;
        /// <summary>
        /// Label shown on the search-field dropdown button, always the description of
        /// _researchFieldType.
        /// </summary>
        private string _researchFieldString;
        /// <summary>
        /// Bound to the search text box through an onchange binder, so it changes when the browser
        /// raises change on the input, not on every keystroke. Null or empty means no filtering.
        /// </summary>
        private string _researchFieldInput;
        private EUpdateResearchField _researchFieldType;
        /// <summary>
        /// Page index handed to the grid; it starts at 0 and is reset to 0 after a search or a
        /// page-size change.
        /// </summary>
        private int _currentPage = 0;
        private int _pageSize = 50;
        /// <summary>
        /// Number of rows currently in _updateVMs, passed to the pager as Total; after a search it
        /// counts only the matching rows.
        /// </summary>
        private int _totalSize = 0;
        /// <summary>
        /// Publishes the close-product-detail and update-page-opened signals to other listeners,
        /// then runs the base initialisation, then subscribes this page so its Handle methods start
        /// receiving signals.
        /// </summary>
        protected override void OnInitialized()
        {
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            _signalManager.PublishWebAssemblySignal(new UpdatePageOpenedWebAssemblySignal());
            base.OnInitialized();
            _signalManager.Subscribe(this);
        }

        /// <summary>
        /// Runs after the synchronous OnInitialized. It sets the default search field to ProductId,
        /// with its matching label, before the first load.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            _researchFieldType = EUpdateResearchField.ProductId;
            _researchFieldString = EUpdateResearchField.ProductId.GetDescription();

            await RefreshUpdates();
        }

        /// <summary>
        /// Makes two service calls in sequence: licensed products first, then updates filtered to
        /// those product ids, so the list only ever holds updates of licensed products in the
        /// current group.
        /// </summary>
        private async Task RefreshUpdates()
        {
            var productsOfGroup = await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.HANDLE_PRODUCT_UPDATES);
            var currentGroupedLicensedProductIds = productsOfGroup.Select(p => p.Id);

            var updates = await _updateService.GetFilteredItemsAsync(u => currentGroupedLicensedProductIds.Contains(u.ProductId));
            // Sorted by predicted date, latest first; for example, updates predicted at 10:00 and
            // at 12:00 show the 12:00 one first. Each DTO is wrapped in a new UpdateVM, so every
            // row starts unselected.
            _updateVMs = updates.OrderByDescending(d => d.PredictedDateTime_Utc).Select(d => new UpdateVM(d)).ToList();
            _totalSize = _updateVMs.Count();

            // Needed because this method is also reached from the signal handlers, and Blazor does
            // not re-render after those calls by itself.
            StateHasChanged();
        }

        /// <summary>
        /// Copies the grid's IsAllSelected state onto every row in _updateVMs, including rows on
        /// other pages, because it walks the whole list and not just the visible page.
        /// </summary>
        void onSelectAllClicked()
        {
            _updateVMs.ForEach(upd => upd.IsSelected = _sortingGrid.IsAllSelected);
            StateHasChanged();
        }

        /// <summary>
        /// With nothing selected, a warning toast is shown and no request is sent. If any selected
        /// row has IsRetryDisabled, only an informational modal is shown and nothing is retried;
        /// for example, three selected rows with one of them done retries none of them. Otherwise
        /// the retry request goes out only after confirmation.
        /// </summary>
        async Task OnRetrySelectedUpdatesClicked()
        {
            var selectedUpdateVMs = _updateVMs.Where(s => s.IsSelected).ToList();
            if (!selectedUpdateVMs.Any())
            {
                _toastService.ShowWarning(_localize["Please select at least one update"]);
                return;
            }

            if (selectedUpdateVMs.Any(update => update.IsRetryDisabled == true))
            {
                var warningParams = new ModalParameters
                {
                    { "Text", _localize["Cannot retry done and in progress updates. Please uncheck done and in progress updates and retry."].Value }
                };
                var result = await _modalService.Show<TextWarningComponent>(_localize["Retry selected updates"], warningParams).Result;
            }
            else
            {
                var parameters = new ModalParameters
                {
                    { "Text", _localize["Do you really want to retry selected updates ?"].Value }
                };
                var result = await _modalService.Show<ConfirmationComponent>(_localize["Retry selected updates"], parameters).Result;
                // The request is sent only when the modal returned a non-cancelled result whose
                // Data reads "OKResult"; closing or cancelling the modal sends nothing.
                if (result != null && !result.Cancelled)
                {
                    if (result.Data?.ToString() == "OKResult")
                    {
                        // Ids are sent as strings. This method does not reload the list itself, so
                        // displayed rows change only through a later RefreshUpdates.
                        await _updateService.RetryMultipleUpdatesAPI(selectedUpdateVMs.Select(s => s.Id.ToString()).ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Asks the service to retry every update once the user confirms, without checking
        /// selection or IsRetryDisabled on the client.
        /// </summary>
        async Task OnRetryAllUpdatesClicked()
        {
            var parameters = new ModalParameters
            {
                { "Text", _localize["Do you really want to retry all updates ?"].Value }
            };
            var result = await _modalService.Show<ConfirmationComponent>(_localize["Retry all updates"], parameters).Result;
            if (result != null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    await _updateService.RetryAllUpdatesAPI();
                }
            }
        }

        /// <summary>
        /// Same selection and confirmation flow as retry, but with no IsRetryDisabled check, so
        /// selected rows of any status are sent for deletion.
        /// </summary>
        async Task OnRemoveSelectedUpdatesClicked()
        {
            var selectedUpdateVMs = _updateVMs.Where(s => s.IsSelected).ToList();

            if (!selectedUpdateVMs.Any())
            {
                _toastService.ShowWarning(_localize["Please select at least one update"]);
                return;
            }

            var parameters = new ModalParameters
            {
                { "Text", _localize["Do you really want to delete these updates ?"].Value }
            };
            var result = await _modalService.Show<ConfirmationComponent>(_localize["Delete selected updates"], parameters).Result;
            if (result != null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    await _updateService.DeleteMultipleItemsAPI(selectedUpdateVMs.Select(s => s.Id.ToString()).ToArray());
                }
            }
        }

        /// <summary>
        /// Sends the delete-all request once the user confirms; as with the other actions, the list
        /// is not reloaded here.
        /// </summary>
        async Task OnRemoveAllUpdatesClicked()
        {
            var parameters = new ModalParameters
            {
                { "Text", _localize["Do you really want to delete all updates ?"].Value }
            };
            var result = await _modalService.Show<ConfirmationComponent>(_localize["Delete all updates"], parameters).Result;
            if (result != null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    await _updateService.DeleteAllItemsAPI();
                }
            }
        }

        /// <summary>
        /// Changes only the search field and its label. The filter is applied on the next search
        /// click, not right away.
        /// </summary>
        void SetResearchField(EUpdateResearchField field)
        {
            _researchFieldType = field;
            _researchFieldString = field.GetDescription();
            StateHasChanged();
        }

        /// <summary>
        /// Reloads from the server first, so each search starts from the full list rather than from
        /// the previous result. It then filters in memory with a case-insensitive substring match,
        /// done by upper-casing both sides. Empty input keeps every row; non-empty input drops rows
        /// whose field is null or empty. For example, with Status chosen and input "fail", a row
        /// whose status is "Failed" is kept and one whose status is "Done" is dropped.
        /// </summary>
        async void OnSearchUpdateClicked()
        {
            await RefreshUpdates();
            switch (_researchFieldType)
            {
                case EUpdateResearchField.ProductId:
                    _updateVMs = _updateVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.ProductId) && a.ProductId.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                case EUpdateResearchField.OperationType:
                    // Operation types are matched on their enum description text rather than on
                    // the enum name.
                    _updateVMs = _updateVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.OperationType.GetDescription()) && a.OperationType.GetDescription().ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                case EUpdateResearchField.Status:
                    _updateVMs = _updateVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.Status) && a.Status.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
                case EUpdateResearchField.UserName:
                    _updateVMs = _updateVMs.Where(a => string.IsNullOrEmpty(_researchFieldInput) || (!string.IsNullOrEmpty(a.UserName) && a.UserName.ToUpper().Contains(_researchFieldInput.ToUpper()))).ToList();
                    break;
            }
            // The count and page index are reset so the pager reflects the filtered rows and shows
            // the first page. Any later signal-driven refresh brings back the unfiltered list.
            _totalSize = _updateVMs.Count();
            _currentPage = 0;
            StateHasChanged();
        }

        /// <summary>
        /// Takes the page index chosen in PageLinkComponent; the grid shows that page on the next
        /// render.
        /// </summary>
        void OnPageChanged(PageNumberChangeEventArgs args)
        {
            _currentPage = args.CurrentPage;
            StateHasChanged();
        }

        /// <summary>
        /// Resets to the first page because the old index may no longer exist. For example, 120
        /// rows viewed on the third page at size 50 leave only two pages at size 100.
        /// </summary>
        void OnPageSizeChanged(PageSizeChangeEventArgs args)
        {
            _currentPage = 0;
            _pageSize = args.PageSize;
            StateHasChanged();
        }

        /// <summary>
        /// Each of the three signal handlers reloads the whole list and re-renders through
        /// RefreshUpdates.
        /// </summary>
        public async void Handle(UpdateUpdatedWebAssemblySignal obj)
        {
            await RefreshUpdates();
        }

        public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
        {
            await RefreshUpdates();
        }

        public async void Handle(CurrentGroupChangedWebAssemblySignal obj)
        {
            await RefreshUpdates();
        }

        /// <summary>
        /// Sequence numbers are fixed per call site. This method uses 0 to 19 and the helpers use
        /// separate ranges (20s to 40s, 50s to 80s, 85 to 102, 110 to 120), so their frames stay
        /// distinct when the renderer diffs the tree.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column fullscreen p-3 m-0");
            builder.AddAttribute(2, "style", "width:100%");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "overflow-auto");
            builder.AddAttribute(5, "style", "flex:1 1 auto;");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card mx-2 mb-0");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-header d-flex flex-row align-items-center");
            builder.OpenElement(10, "h2");
            builder.AddAttribute(11, "class", "smallcaps");
            builder.AddContent(12, _localize["Update reports"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The toolbar and grid render only once data has loaded; until then only the title and
            // a spinner appear.
            if (_updateVMs != null)
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "card-header");
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "d-flex flex-column");
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "d-flex flex-row align-items-center");

                BuildActionsMenu(builder);
                BuildResearchBar(builder);
                BuildPagingAndGlobalActions(builder);

                // Closes the flex row, the flex column and the card-header divs opened for the
                // toolbar.
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                BuildUpdatesGrid(builder);
            }
            else
            {
                builder.OpenComponent<SpinnerComponent>(19);
                builder.CloseComponent();
            }

            // Closes the card, the scrolling container and the outer full-screen div opened at the
            // top.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a wrench dropdown, toggled by Bootstrap through data-bs-toggle, whose two items
        /// act only on the selected rows.
        /// </summary>
        private void BuildActionsMenu(RenderTreeBuilder builder)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "btn-group d-inline-block");
            builder.AddAttribute(22, "style", "margin-right:5px;");

            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "btn border-0 dropdown-toggle");
            builder.AddAttribute(26, "data-bs-toggle", "dropdown");
            builder.AddAttribute(27, "aria-expanded", "false");
            builder.AddAttribute(28, "title", _localize["Multi-user actions"].Value);
            builder.AddMarkupContent(29, "<i class=\"fas fa-wrench\"></i>");
            builder.CloseElement();

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "dropdown-menu");
            builder.AddAttribute(32, "x-placement", "bottom-start");
            builder.AddAttribute(33, "style", "height: auto; max-height: 60vh; overflow-x: hidden");

            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "type", "button");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetrySelectedUpdatesClicked));
            builder.AddAttribute(37, "class", "dropdown-item px-3 d-flex flex-row align-items-center");
            builder.AddMarkupContent(38, "<div class=\"icon-container-w25 d-flex justify-content-center me-1\"><i class=\"fas fa-sync\"></i></div>");
            builder.AddContent(39, _localize["Retry Now"].Value);
            builder.CloseElement();

            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemoveSelectedUpdatesClicked));
            builder.AddAttribute(43, "class", "dropdown-item px-3 d-flex flex-row align-items-center");
            builder.AddMarkupContent(44, "<div class=\"icon-container-w25 d-flex justify-content-center me-1\"><i class=\"fa fa-trash\"></i></div>");
            builder.AddContent(45, _localize["Remove"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the search bar, which the Bootstrap classes hide below the medium breakpoint.
        /// The dropdown picks the field, the text box holds the keywords, and the button runs
        /// OnSearchUpdateClicked.
        /// </summary>
        private void BuildResearchBar(RenderTreeBuilder builder)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "d-none d-md-block");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "input-group");

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "input-group-prepend");
            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "type", "button");
            builder.AddAttribute(58, "class", "btn border-0 dropdown-toggle");
            builder.AddAttribute(59, "data-bs-toggle", "dropdown");
            builder.AddAttribute(60, "aria-expanded", "false");
            builder.AddContent(61, _researchFieldString);
            builder.CloseElement();

            builder.OpenElement(62, "ul");
            builder.AddAttribute(63, "class", "dropdown-menu");
            builder.AddAttribute(64, "style");
            var researchFields = new[]
            {
                EUpdateResearchField.ProductId,
                EUpdateResearchField.OperationType,
                EUpdateResearchField.Status,
                EUpdateResearchField.UserName
            };
            // Each item's click lambda captures its own researchField, since a foreach variable is
            // scoped per iteration. Reusing sequence numbers 65 to 68 inside the loop is the
            // normal pattern for repeated frames.
            foreach (var researchField in researchFields)
            {
                builder.OpenElement(65, "li");
                builder.AddAttribute(66, "class", "dropdown-item");
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetResearchField(researchField)));
                // The description string serves as the localization key, while the button label
                // uses the unlocalized description stored in _researchFieldString.
                builder.AddContent(68, _localize[researchField.GetDescription()].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(69, "input");
            builder.AddAttribute(70, "class", "form-control");
            builder.AddAttribute(71, "type", "text");
            builder.AddAttribute(72, "placeholder", "Search by keywords...");
            // These three calls do by hand what @bind does. The value is formatted for display,
            // the binder writes the typed text back to _researchFieldInput on change, and
            // SetUpdatesAttributeName tells the renderer that the binding updates "value".
            builder.AddAttribute(73, "value", BindConverter.FormatValue(_researchFieldInput));
            builder.AddAttribute(74, "onchange", EventCallback.Factory.CreateBinder(this, value => _researchFieldInput = value, _researchFieldInput));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(75, "span");
            builder.AddAttribute(76, "class", "input-group-append");
            builder.OpenElement(77, "button");
            builder.AddAttribute(78, "type", "button");
            builder.AddAttribute(79, "class", "btn btn-sm border-0");
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchUpdateClicked));
            builder.AddMarkupContent(81, "<i class=\"fas fa-search\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The pager receives the page size and total and reports changes back through
        /// OnPageChanged and OnPageSizeChanged. The two buttons act on all updates regardless of
        /// selection.
        /// </summary>
        private void BuildPagingAndGlobalActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "ms-auto d-flex flex-row align-items-center");

            builder.OpenComponent<PageLinkComponent>(87);
            builder.AddAttribute(88, "OnPageChangeCallback", EventCallback.Factory.Create<PageNumberChangeEventArgs>(this, OnPageChanged));
            builder.AddAttribute(89, "OnPageSizeChangeCallback", EventCallback.Factory.Create<PageSizeChangeEventArgs>(this, OnPageSizeChanged));
            builder.AddAttribute(90, "PageSize", _pageSize);
            builder.AddAttribute(91, "Total", _totalSize);
            builder.CloseComponent();

            builder.OpenElement(92, "button");
            builder.AddAttribute(93, "type", "button");
            builder.AddAttribute(94, "class", "btn btn-outline-secondary");
            builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetryAllUpdatesClicked));
            builder.AddContent(96, _localize["Retry Now all"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(97, "&nbsp;");

            builder.OpenElement(98, "button");
            builder.AddAttribute(99, "type", "button");
            builder.AddAttribute(100, "class", "btn btn-outline-secondary");
            builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRemoveAllUpdatesClicked));
            builder.AddContent(102, _localize["Remove all"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Each row is drawn by UpdateLineComponent; the row template has its own builder, so its
        /// sequence numbers start again at 0.
        /// </summary>
        private void BuildUpdatesGrid(RenderTreeBuilder builder)
        {
            RenderFragment<UpdateVM> rowTemplate = updateVM => lineBuilder =>
            {
                lineBuilder.OpenComponent<UpdateLineComponent>(0);
                lineBuilder.AddAttribute(1, "UpdateVM", updateVM);
                lineBuilder.CloseComponent();
            };

            // The grid receives the whole list and does the paging itself, using CurrentPage and
            // PageSize. Selection and select-all are enabled, and select-all is relayed to
            // onSelectAllClicked.
            builder.OpenComponent<SortingGrid<UpdateVM>>(110);
            builder.AddAttribute(111, "Items", _updateVMs);
            builder.AddAttribute(112, "CurrentPage", _currentPage);
            builder.AddAttribute(113, "IsPagingEnabled", true);
            builder.AddAttribute(114, "PageSize", _pageSize);
            builder.AddAttribute(115, "CssTableClass", "table-sm-sm table-sm-nowrap");
            builder.AddAttribute(116, "IsSelectionEnabled", true);
            builder.AddComponentParameter(0, "IsSelectAllEnabled", true);
            builder.AddAttribute(118, "OnSelectAllRequested", EventCallback.Factory.Create<bool>(this, onSelectAllClicked));
            builder.AddAttribute(119, "SortingGridRowRender", rowTemplate);
            // Stores the grid instance so onSelectAllClicked can read its IsAllSelected state.
            builder.AddComponentReferenceCapture(120, component => _sortingGrid = (SortingGrid<UpdateVM>)component);
            builder.CloseComponent();
        }
    }
}
