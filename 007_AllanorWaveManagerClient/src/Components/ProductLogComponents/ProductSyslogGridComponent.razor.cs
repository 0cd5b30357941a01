using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Blazored.Toast.Services;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Client.Components.ProductLogComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.LoggingServices;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Client.Components.BigDataArchiveComponents.ViewModels;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents
{
    public partial class ProductSyslogGridComponent : WMComponentBase
    {
        /// <summary>
        /// The view shows at most this many entries; each request asks for this count from the
        /// chosen start.
        /// </summary>
        private const int SYSLOG_SLIDING_WINDOW_SIZE = 1000;
        /// <summary>
        /// Extra entries requested on each side of the window, so small moves are served from
        /// memory without a new request.
        /// </summary>
        private const int SYSLOG_MARGING_LOADING_SIZE = 250;
        /// <summary>
        /// Step passed to the navigator for each move of the window.
        /// </summary>
        private const int SYSLOG_SLIDING_WINDOW_STEP = 10;

        // Object fields.
        private List<SyslogVM> _productSyslogVMs;
        /// <summary>
        /// Slice of the loaded entries shown in the grid, at most one window long.
        /// </summary>
        private List<SyslogVM> _slidingWindowProductSyslogVMs;
        private string _description;
        private string _slidingWindowDescription;
        private bool _isLoadingInProgress;
        private DateTime _currentStartDateTime = DateTime.Now;
        private DateTime _currentMinimumStartDateTime = DateTime.Now;
        private DateTime _currentMaximumStartDateTime = DateTime.Now;
        private string _keywords;
        private int _totalSize;
        private int _currentStartIndex;
        private bool _isStartDateTimeSelected;
        /// <summary>
        /// Absolute index range of the entries held in memory, margins included; the end index is
        /// exclusive.
        /// </summary>
        private int _currentLoadedStartIndex;
        private int _currentLoadedEndIndex;
        /// <summary>
        /// Get/set the parameter containing the product identifier.
        /// </summary>
        [Parameter]
        public string ProductId { get; set; }
        /// <summary>
        /// (Optional) Stored syslog archive, containing all necessary information, like the time range and id of the syslog archive.
        /// </summary>
        [Parameter]
        public StoredBigDataArchiveVM StoredSyslogArchive { get; set; }
        /// <summary>
        /// (Optional) Local syslog archive, containing all syslogs.
        /// </summary>
        [Parameter]
        public LocalBigDataArchiveVM<SyslogDTO> LocalSyslogArchive { get; set; }

        // Injected services.
        [Inject]
        private IStringLocalizer<ProductSyslogGridComponent> _localize { get; set; }
        [Inject]
        private SyslogService _syslogService { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private IToastService _toastService { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Loads the first window as soon as the component starts.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            // Refresh product syslogs.
            await RefreshSyslogsAsync();
        }
        //-------------------------------------------------------------------
        //						RefreshSyslogsAsync
        //-------------------------------------------------------------------
        /// <summary>
        /// Refresh product syslogs.
        /// </summary>
        private async Task RefreshSyslogsAsync()
        {
            // Any failure is reported as a toast; the loading flag then stays set and the spinner
            // stays on.
            try
            {
                // Set state.
                _productSyslogVMs = null;
                _isLoadingInProgress = true;
                StateHasChanged();
                // Short pause so the spinner renders before the request starts.
                await Task.Delay(100);

                // Build request.
                var response = Shared.DTO.Indexed.IndexedContentResponseDTO<SyslogDTO>.GetDefaultValue();
                // Source priority: stored archive, then local archive, then the live current hour;
                // with none of them the default empty response is used.
                if (StoredSyslogArchive != null)
                {
                    // Set component description.
                    _description = StoredSyslogArchive.Description;
                    // Archive bounds are kept in local time because the navigator works in local
                    // time.
                    _currentMinimumStartDateTime = StoredSyslogArchive.FromDateTime_Utc.ToLocalTime();
                    _currentMaximumStartDateTime = StoredSyslogArchive.ToDateTime_Utc.ToLocalTime();

                    // Set request.
                    response = await _syslogService.GetArchivedIndexedSyslogsAPI(new BigDataArchiveIndexedContentRequestDTO
                    {
                        ArchiveId = StoredSyslogArchive.Id,
                        StartIndex = _isStartDateTimeSelected ? null : _currentStartIndex,
                        StartDateTime_Utc = _isStartDateTimeSelected ? _currentStartDateTime.ToUniversalTime() : null,
                        Count = SYSLOG_SLIDING_WINDOW_SIZE,
                        MarginCount = SYSLOG_MARGING_LOADING_SIZE,
                    });
                }
                else if (LocalSyslogArchive != null)
                {
                    // Set component description.
                    _description = LocalSyslogArchive.Description;
                    _currentMinimumStartDateTime = LocalSyslogArchive.FromDateTime_Utc.ToLocalTime();
                    _currentMaximumStartDateTime = LocalSyslogArchive.ToDateTime_Utc.ToLocalTime();

                    // Set request.
                    response = LocalSyslogArchive.GetIndexedData(new Shared.DTO.Indexed.IndexedContentRequestDTO
                    {
                        StartIndex = _isStartDateTimeSelected ? null : _currentStartIndex,
                        StartDateTime_Utc = _isStartDateTimeSelected ? _currentStartDateTime.ToUniversalTime() : null,
                        Count = SYSLOG_SLIDING_WINDOW_SIZE,
                        MarginCount = SYSLOG_MARGING_LOADING_SIZE,
                    }, s => s.ProductionDateTime_Utc);
                }
                else if (!string.IsNullOrEmpty(ProductId))
                {
                    // Defines startDate & endDate.
                    var now = DateTime.Now;
                    // Truncates to the start of the hour, e.g. 14:37:12 gives 14:00:00 to
                    // 15:00:00.
                    var currentMinimumStartDateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
                    var currentMaximumStartDateTime = currentMinimumStartDateTime.AddHours(1);

                    // Set component description.
                    _description = _localize[$"Syslogs for the ongoing hour ({currentMinimumStartDateTime.ToString("HH:mm:ss")} to {currentMaximumStartDateTime.ToString("HH:mm:ss")})"];
                    _currentMinimumStartDateTime = currentMinimumStartDateTime;
                    _currentMaximumStartDateTime = currentMaximumStartDateTime;

                    // Set request.
                    response = await _syslogService.GetFilteredIndexedSyslogsAPI(new FilteredIndexedLogRequestDTO
                    {
                        ProductId = ProductId,
                        FromDateTime_Utc = currentMinimumStartDateTime.ToUniversalTime(),
                        ToDateTime_Utc = currentMaximumStartDateTime.ToUniversalTime(),
                        Keywords = _keywords,
                        StartIndex = _isStartDateTimeSelected ? null : _currentStartIndex,
                        StartDateTime_Utc = _isStartDateTimeSelected ? _currentStartDateTime.ToUniversalTime() : null,
                        Count = SYSLOG_SLIDING_WINDOW_SIZE,
                        MarginCount = SYSLOG_MARGING_LOADING_SIZE,
                    });
                }

                // Update viewmodels (if API request has been processed).
                _currentStartIndex = response.StartIndex;
                // Loaded range comes from the margined start, e.g. start 1000 with 250 margin
                // gives 750, and 1500 entries gives an end of 2250.
                _currentLoadedStartIndex = response.MargedStartIndex;
                _currentLoadedEndIndex = response.MargedStartIndex + response.Data.Count();
                _totalSize = response.TotalCount;
                // Entries are sorted by time here so that index offsets into this list match the
                // absolute indexes.
                _productSyslogVMs = response.Data.OrderBy(l => l.ProductionDateTime_Utc).Select(log => new SyslogVM(log)).ToList();
                _isLoadingInProgress = false;

                // Refresh sliding window.
                RefreshSlidingWindowData();
            }
            catch (Exception exception)
            {
                // Only the message is logged; the stack trace is lost.
                Console.WriteLine("Error during refreshing syslogs, error : " + exception.Message);
                _toastService.ShowError(_localize["Error : " + exception.Message]);
            }
        }
        //-------------------------------------------------------------------
        //						OnExportSyslogsToCsvClicked
        //-------------------------------------------------------------------
        /// <summary>
        /// Export syslogs as CSV file.
        /// </summary>
        private async void OnExportSyslogsToCsvClicked()
        {
            // Print all syslogs using CSV format.
            try
            {
                // Exports every loaded entry, margins included, not just the visible window.
                var exportedSyslogs = _productSyslogVMs.Select(sl => new ExportedSyslogVM(sl));
                var outputStream = ExportTools.GetCsvStream(exportedSyslogs);
                // The helper is a script function defined on the page; only the data written is
                // sent.
                await _jsRuntime.InvokeVoidAsync("SaveFileUsingTypedContent", "Syslogs_" + DateTime.Now.ToShortDateString() + ".csv", outputStream.ToArray(), "text/csv;charset=utf-8");
            }
            catch (Exception exception)
            {
                Console.WriteLine("Cannot export syslogs using CSV format, error: " + exception.Message);
            }
        }
        //-------------------------------------------------------------------
        //						OnSearchLogsClicked
        //-------------------------------------------------------------------
        /// <summary>
        /// Log search requested, with selected parameters.
        /// </summary>
        /// <param name="searchParameter"> Tuple containing search parameters. </param>
        private async void OnSearchLogsClicked(Tuple<DateTime?, DateTime?, string> searchParameter)
        {
            // Update search parameters.
            _keywords = searchParameter.Item3;

            // Refresh syslogs.
            await RefreshSyslogsAsync();
        }
        //-------------------------------------------------------------------
        //						OnStartIndexChanged
        //-------------------------------------------------------------------
        /// <summary>
        /// New start index selected in sliding window.
        /// </summary>
        /// <param name="newStartIndex"> Sliding window new start index. </param>
        private async void OnStartIndexChanged(int newStartIndex)
        {
            // Start index has no changed.
            if (_currentStartIndex == newStartIndex)
                return;

            // Update current start index.
            bool isDataRefreshed = false;
            // Moving forward only reloads when the new window end, capped at the total count, goes
            // past the loaded end.
            if (_currentStartIndex < newStartIndex)
            {
                // Update start index.
                _currentStartIndex = newStartIndex;

                // Refresh data if the maximum new index is over the loaded index.
                var newMaximumIndex = Math.Min(_totalSize, _currentStartIndex + SYSLOG_SLIDING_WINDOW_SIZE);
                // With 2250 loaded and start moved to 1300, the end is 2300, so a reload is
                // needed.
                if (_currentLoadedEndIndex < newMaximumIndex)
                {
                    // Refresh data.
                    await RefreshSyslogsAsync();
                }
            }
            else
            {
                // Update start index.
                _currentStartIndex = newStartIndex;

                // Refresh data if the new index is under the loaded index.
                if (_currentStartIndex < _currentLoadedStartIndex)
                {
                    // Refresh data.
                    await RefreshSyslogsAsync();
                }
            }

            // Refresh sliding window data.
            if (!isDataRefreshed)
                RefreshSlidingWindowData();
        }
        //-------------------------------------------------------------------
        //						OnStartDateTimeChanged
        //-------------------------------------------------------------------
        /// <summary>
        /// New start date time selected in sliding window.
        /// </summary>
        /// <param name="newStartDateTime"> Sliding window new start date time. </param>
        private async void OnStartDateTimeChanged(DateTime newStartDateTime)
        {
            // Update start date time selected.
            _currentStartDateTime = newStartDateTime;
            // The flag makes the request use the date instead of the index, and is cleared after
            // the load so later moves go back to index paging.
            _isStartDateTimeSelected = true;

            // Refresh data.
            await RefreshSyslogsAsync();

            // Reset date time selection.
            _isStartDateTimeSelected = false;
        }
        //-------------------------------------------------------------------
        //						RefreshSlidingWindowData
        //-------------------------------------------------------------------
        /// <summary>
        /// Refresh sliding window data, prepared for view rendering.
        /// </summary>
        private void RefreshSlidingWindowData()
        {
            // Set current loaded data (if there is any product syslog VMs).
            if (_productSyslogVMs == null)
                _productSyslogVMs = new List<SyslogVM>();

            // Refresh sliding window data.
            var startIndex = Math.Max(_currentStartIndex - _currentLoadedStartIndex, 0);
            // The offset turns the absolute start into a position in the loaded list, e.g. 1300 -
            // 750 = 550.
            _slidingWindowProductSyslogVMs = _productSyslogVMs.Skip(startIndex).Take(SYSLOG_SLIDING_WINDOW_SIZE).OrderBy(l => l.LocalDateTime).ToList();

            // Update sliding window description.
            if (_slidingWindowProductSyslogVMs.Any())
            {
                // Keeps the navigator date in step with the first visible entry.
                _currentStartDateTime = _slidingWindowProductSyslogVMs.First().LocalDateTime;
                _slidingWindowDescription = _localize[$"(From {_slidingWindowProductSyslogVMs.First().LocalDateTime.ToString("HH:mm:ss")} to {_slidingWindowProductSyslogVMs.Last().LocalDateTime.ToString("HH:mm:ss")})"];
            }
            else
            {
                // With nothing to show, the navigator date is put at the end of the range.
                _currentStartDateTime = _currentMaximumStartDateTime;
                _slidingWindowDescription = string.Empty;
            }


            // Update view.
            StateHasChanged();
        }
    }
}
