/*
 * Shows a product's WaveManager log entries as a collapsible card that holds a paged, sortable
 * grid. RefreshWmlogsAsync picks one data source in priority order: a stored archive fetched
 * through the service, then an in-memory local archive, then the product's live logs for the
 * current clock hour filtered by keywords, and otherwise an empty list. It runs on first load,
 * from the refresh button and after a search. Each run sorts entries newest first, wraps them as
 * WmlogVM and resets the page to 0. The page-link handlers only change _currentPage and _pageSize,
 * and the grid pages the loaded list. The export button saves the whole loaded list as CSV through
 * a browser function.
 */
using System.Threading.Tasks;

using Blazored.Toast.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

using Allanor.WaveManager.Client.Services.HttpServices.LoggingServices;
using Allanor.WaveManager.Shared.DTO.Logging;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Client.Components.SearchComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.ProductLogComponents.ViewModels;
using Allanor.WaveManager.Client.Components.BigDataArchiveComponents.ViewModels;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents
{
    public partial class ProductWmlogGridComponent : WMComponentBase
    {
        /// <summary>
        /// Stays null until the first refresh succeeds; while null the body shows a spinner and the
        /// export button is disabled.
        /// </summary>
        private List<WmlogVM>? _productWmlogVMs;
        /// <summary>
        /// Reset to 0 by every refresh and page-size change, and set from the page links otherwise.
        /// </summary>
        private int _currentPage;
        /// <summary>
        /// Count of all loaded entries, passed to the page links as Total; paging is done by the
        /// grid over the full list, not by the service.
        /// </summary>
        private int _totalSize;
        /// <summary>
        /// Set only by a search and sent only in the live-hour request; it is kept, so the refresh
        /// button repeats the last keyword search.
        /// </summary>
        private string? _keywords;
        /// <summary>
        /// Card header text; it stays null when neither an archive nor a ProductId is given.
        /// </summary>
        private string? _description = null;

        //==================================   Component Parameters   ===============================================================================//
        [Parameter] public string? ProductId { get; set; }
        /// <summary>
        /// When set, this takes precedence over LocalWmlogArchive and ProductId, and the refresh
        /// button and search box are hidden.
        /// </summary>
        [Parameter] public StoredBigDataArchiveVM StoredWmlogArchive { get; set; }
        [Parameter] public LocalBigDataArchiveVM<WmlogDTO> LocalWmlogArchive { get; set; }
        [Inject] private IStringLocalizer<ProductWmlogGridComponent> _localize { get; set; }
        [Inject] private WmlogService _wmlogService { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        //==================================   Private   ===============================================================================//
        private int _pageSize = 50;

        //Initialization
        //=======================================================================
        protected override async Task OnInitializedAsync()
        {
            // First load; the spinner is shown until this finishes, and for good if it fails.
            await RefreshWmlogsAsync();
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            #region Markup
            builder.OpenElement(0, "div");
            // Example: not extended and reduced gives "card my-3 collapsed-card"; extended drops
            // both my-3 and collapsed-card whatever the reduced flag is.
            builder.AddAttribute(1, "class", "card " + (_isExtanded ? "" : "my-3") + " " + (_isExtanded == false && _isReduced == true ? "collapsed-card" : ""));
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-header d-flex flex-row align-items-center");
            builder.OpenElement(4, "h3");
            builder.AddAttribute(5, "class", "smallcaps");
            builder.AddContent(6, _description);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n        ");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-tools ms-auto d-flex flex-row align-items-center");
            // The collapse button appears only outside extended mode.
            if (_isExtanded == false)
            {
                builder.OpenElement(10, "button");
                builder.AddAttribute(11, "type", "button");
                builder.AddAttribute(12, "class", "btn btn-tool");
                builder.AddAttribute(13, "data-card-widget", "collapse");
                builder.AddAttribute(14, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnReduceModeChanged));
                builder.AddMarkupContent(15, "<i class=\"fas fa-minus\"></i>");
                builder.CloseElement();
            }
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "btn btn-tool");
            builder.AddAttribute(19, "data-card-widget", "maximize");
            builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnExtandModeChanged));
            builder.AddMarkupContent(21, "<i class=\"fas fa-expand\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The toolbar row is hidden only when the card is reduced and not extended.
            if (_isExtanded == true || _isReduced == false)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "card-header d-flex flex-row align-items-center");
                // Refresh and search are offered only in live product mode, since an archive is a
                // fixed set that a refresh would reload unchanged.
                if (StoredWmlogArchive == null && LocalWmlogArchive == null)
                {
                    builder.OpenElement(24, "button");
                    builder.AddAttribute(25, "type", "button");
                    builder.AddAttribute(26, "class", "btn border-0 me-md-2");
                    builder.AddAttribute(27, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RefreshWmlogsAsync));
                    builder.AddMarkupContent(28, "<i class=\"fas fa-sync-alt\"></i>");
                    builder.CloseElement();
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "d-none d-md-block");
                    builder.OpenComponent<LogSearchComponent>(31);
                    builder.AddComponentParameter(32, "RefreshData", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, RefreshWmlogsAsync));
                    builder.AddComponentParameter(33, "Search", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Tuple<DateTime?, DateTime?, string>>(this, OnSearchLogsClicked));
                    // Date-range search is turned off because the live query always covers the
                    // current hour; OnSearchLogsClicked reads only the keyword.
                    builder.AddComponentParameter(34, "DateTimeSearchingIsEnabled", false);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "card-tools ms-auto d-flex flex-row align-items-center");
                builder.OpenComponent<Allanor.WaveManager.Client.Components.SharedComponents.PageLinkComponent>(37);
                builder.AddComponentParameter(38, "OnPageChangeCallback", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs.PageNumberChangeEventArgs>(this, OnPageChanged));
                builder.AddComponentParameter(39, "OnPageSizeChangeCallback", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs.PageSizeChangeEventArgs>(this, OnPageSizeChanged));
                builder.AddComponentParameter(40, "PageSize", _pageSize);
                builder.AddComponentParameter(41, "Total", _totalSize);
                builder.CloseComponent();
                builder.AddMarkupContent(42, "\r\n\r\n                ");
                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "type", "button");
                builder.AddAttribute(45, "class", "btn btn-outline-secondary my-1");
                // Disabled while nothing is loaded or the list is empty, so an export never starts
                // with a null list.
                builder.AddAttribute(46, "disabled", _productWmlogVMs == null || !_productWmlogVMs.Any());
                builder.AddAttribute(47, "title", (string)_localize["Export to CSV"]);
                builder.AddAttribute(48, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnExportWmlogsToCsvClicked));
                builder.AddContent(49, (string)_localize["Export to CSV"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "card-body m-0 p-0 overflow-auto");
            // When extended the body fills the card; otherwise it scrolls within 30% of the
            // viewport height.
            builder.AddAttribute(52, "style", _isExtanded ? "height: 100%;" : "max-height: 30vh;");
            if (_productWmlogVMs == null)
            {
                builder.OpenComponent<Allanor.WaveManager.Client.Components.SharedComponents.SpinnerComponent>(53);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<SortingGrid<WmlogVM>>(54);
                builder.AddComponentParameter(55, "Items", _productWmlogVMs);
                builder.AddComponentParameter(56, "CurrentPage", _currentPage);
                builder.AddComponentParameter(57, "IsPagingEnabled", true);
                builder.AddComponentParameter(58, "PageSize", _pageSize);
                builder.AddComponentParameter(59, "CssTableClass", "table-sm-sm table-sm-nowrap");
                builder.AddComponentParameter(60, "IsSelectionEnabled", false);
                // Each row is drawn by ProductWmlogLineComponent from the WmlogVM that the grid
                // passes as context.
                builder.AddComponentParameter(62, "SortingGridRowRender", (RenderFragment<WmlogVM>)(context => builder2 =>
                {
                    builder2.OpenComponent<ProductWmlogLineComponent>(63);
                    builder2.AddComponentParameter(64, "WmlogVM", context);
                    builder2.CloseComponent();
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            #endregion
        }

        //==================================   Refresh & update   ===============================================================================//
        private async Task RefreshWmlogsAsync()
        {
            try
            {
                // The stored archive is checked first, so it wins even when LocalWmlogArchive or
                // ProductId is also set.
                if (StoredWmlogArchive != null)
                {
                    var wmlogs = await _wmlogService.GetFilteredWmlogArchiveDataAPI(StoredWmlogArchive.Id);

                    // Sorting uses the UTC timestamp of the DTOs, so the order is newest first
                    // whatever the local time zone is.
                    _productWmlogVMs = wmlogs.OrderByDescending(l => l.CreationDateTime_Utc)
                                             .Select(log => new WmlogVM(log))
                                             .ToList();

                    // Update headers
                    _description = StoredWmlogArchive.Description;
                }
                else if (LocalWmlogArchive != null)
                {
                    _productWmlogVMs = LocalWmlogArchive.GetAllData()
                                                        .OrderByDescending(l => l.CreationDateTime_Utc)
                                                        .Select(log => new WmlogVM(log))
                                                        .ToList();

                    // Update headers
                    _description = LocalWmlogArchive.Description;
                }
                else if (!string.IsNullOrEmpty(ProductId))
                {
                    // set dateTime values
                    DateTime now = DateTime.Now;
                    // Truncates local time to the start of the hour. Example: 14:37:12 gives a
                    // window from 14:00:00 to 15:00:00, which is then converted to UTC for the
                    // request.
                    DateTime fromDateTime = new(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                    DateTime toDateTime = fromDateTime.AddHours(1);

                    var request = new FilteredLogRequestDTO()
                    {
                        ProductId = ProductId,
                        FromDateTime_Utc = fromDateTime.ToUniversalTime(),
                        ToDateTime_Utc = toDateTime.ToUniversalTime(),
                        Keywords = _keywords
                    };

                    var wmlogs = await _wmlogService.GetFilteredWmlogsAPI(request);

                    _productWmlogVMs = wmlogs.OrderByDescending(l => l.CreationDateTime_Utc)
                                             .Select(log => new WmlogVM(log))
                                             .ToList();

                    // Update headers
                    _description = _localize[$"WaveManager logs for the ongoing hour ({fromDateTime.ToString("HH:mm:ss")} to {toDateTime.ToString("HH:mm:ss")})"];

                }
                else
                {
                    // An empty list, not null, so the grid renders with no rows instead of the
                    // spinner.
                    _productWmlogVMs = new List<WmlogVM>();
                }

                // reinit property for sorting grid
                _currentPage = 0;
                // Must follow the list assignment so that Total matches the entries now shown.
                _totalSize = _productWmlogVMs.Count();

                // Requests a re-render with the new list, header and paging values.
                StateHasChanged();
            }
            catch (Exception ex)
            {
                // If a branch throws before assigning, the previous list and header stay on
                // screen, or the spinner stays on the first load.
                System.Console.WriteLine("Error during refreshing wmlogs, error : " + ex.Message);
                _toastService.ShowError(_localize["Error : " + ex.Message]);
            }
        }

        //==================================   Clicked events   ===============================================================================//
        private async void OnExportWmlogsToCsvClicked()
        {
            try
            {
                // ToArray copies only the written data, not the whole internal buffer.
                var memoryStream = ExportTools.GetCsvStream(_productWmlogVMs.Select(wl => new ExportedWmlogVM(wl)));
                // Exports every loaded entry, not only the visible page; the file name carries the
                // local short date, and the browser-side SaveFileUsingTypedContent receives the
                // name, the bytes and the MIME type.
                await _jsRuntime.InvokeVoidAsync("SaveFileUsingTypedContent",
                                                 "WaveManagerLogs_" + DateTime.Now.ToShortDateString() + ".csv",
                                                 memoryStream.ToArray(),
                                                 "text/csv;charset=utf-8");
            }
            catch (Exception ex)
            {
                // An export failure is only written to the console; no toast is shown.
                System.Console.WriteLine("Cannot export WaveMnager logs using CSV format, error: " + ex.Message);
            }
        }
        private async void OnPageChanged(Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs.PageNumberChangeEventArgs args)
        {
            // Only moves the grid's page; no data is fetched again.
            _currentPage = args.CurrentPage;
            StateHasChanged();
        }
        private async void OnPageSizeChanged(Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs.PageSizeChangeEventArgs args)
        {
            // Goes back to the first page, since the old page index may lie past the end once the
            // page size changes.
            _currentPage = 0;
            _pageSize = args.PageSize;
            StateHasChanged();
        }
        private async void OnSearchLogsClicked(Tuple<DateTime?, DateTime?, string> searchParameter)
        {
            // Only Item3, the keyword, is used; the two date items are ignored because the live
            // window is always the current hour.
            _keywords = searchParameter.Item3;
            await RefreshWmlogsAsync();
        }
    }
}
