/*
 * Shows RSSI readings as ApexCharts line charts, either for the single function named in the route
 * or for the client-role functions of the products selected in local storage. OnInitializedAsync
 * first loads the settings, builds the grouped chart options and hooks up the refresh timer. It
 * then resolves the function ids and calls ResetRecordsAsync. That leads through
 * RefreshRecordsAsync to LoadRecordsAsync, which fetches records per function from a per-function
 * cursor and creates or extends one RssiChart per function in _function2RssiCharts. Each load ends
 * in StateHasChanged, and the render that follows runs OnAfterRenderAsync and UpdateDisplayAsync,
 * which redraw the threshold annotations and axis ranges. In live mode UpdateDisplayAsync also
 * restarts the timer that RefreshRecordsAsync stopped, so the next tick comes only after a load
 * has been rendered.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Globalization;
using System.Linq;
using System.Timers;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// With a function id the page charts that one function; without one it charts every
    /// client-role function of the selected products.
    /// </summary>
    [Route("/RssiTrace/{FonctionId}")]
    [Route("/RssiTrace")]
    public class RssiTracePage : WMComponentBase
    {
        #region Constants
        /// <summary>
        /// ApexCharts links charts that share a group name, so the grouped chart and the
        /// per-function charts each use their own group and are linked only with charts of the same
        /// kind.
        /// </summary>
        private const string GROUPED_CHART_GOUP_NAME = "GroupedChartGroup";
        private const string ROAMING_CHART_GOUP_NAME = "RoamingChartGroup";

        /// <summary>
        /// Threshold bands are drawn fully opaque so they read as lines, while roaming bands use
        /// 0.05 so they only tint the plot behind the series.
        /// </summary>
        private const double ANOTATION_CHART_THRESHOLD_OPACITY = 1;
        private const double ANOTATION_CHART_ROAMING_OPACITY = 0.05;
        private const string ANOTATION_CHART_FONT_SIZE = "15px";
        private const double ANOTATION_CHART_FONT_WEIGHT = 550;
        #endregion

        #region Injections        // Allow to get front localized resources corresponding to this page
        [Inject] IStringLocalizer<RssiTracePage> _localize { get; set; }

        /// <summary>
        /// Supplies the selected product ids that are used when the route carries no function id.
        /// </summary>
        [Inject] LocalStoreService _localStoreService { get; set; }
        
        [Inject] ProductService _productService { get; set; }
        [Inject] FunctionService _functionService { get; set; }
        [Inject] FunctionRecordService _functionRecordService { get; set; }

        [Inject] OperationalSettingService _operationalSettingService { get; set; }
        [Inject] ClientSettingService _clientSettingService { get; set; }
        #endregion

        #region Route vars
        /// <summary>
        /// Parsed with int.Parse in UpdateInvolvedFunctionIdsAsync; a non-numeric value throws
        /// there and is caught, leaving the page with no functions.
        /// </summary>
        [Parameter]
        public string? FonctionId { get; set; }
        #endregion

        #region Members
        /// <summary>
        /// Both settings are read once in OnInitializedAsync before anything else; the operational
        /// one gives the refresh interval and the client one holds the threshold values and
        /// colours.
        /// </summary>
        private OperationalSettingDTO _currentOperationalSettingDTO;
        private ClientSettingDTO _currentClientSettingDTO;

        /// <summary>
        /// Lower bound of the Y axis in dBm, edited through the YMin input and applied on the next
        /// UpdateApexChartOptions.
        /// </summary>
        private int _minYaxis = -100;

        private bool _isProductInformationDisplayed;
        private string? _productId;

        /// <summary>
        /// Rebuilt by UpdateInvolvedFunctionIdsAsync; LoadRecordsAsync requests records for these
        /// ids in this order.
        /// </summary>
        private System.Collections.Generic.List<int> _functionIds = new System.Collections.Generic.List<int>();

        /// <summary>
        /// Ticks only in live mode; stopped at the start of every refresh and started again only by
        /// UpdateDisplayAsync after the resulting render.
        /// </summary>
        private System.Timers.Timer _refreshTimer = new System.Timers.Timer();

        // Live mode
        private ApexChart<FunctionRecordDTO> _groupedApexChart;
        /// <summary>
        /// Built once during initialization and then mutated in place by UpdateApexChartOptions;
        /// the matching chart component reference is captured into _groupedApexChart during
        /// rendering.
        /// </summary>
        private ApexChartOptions<FunctionRecordDTO> _groupedApexChartOptions;

        /// <summary>
        /// Keyed by function id. Null means no load has completed since the last reset: the page
        /// shows a spinner and LoadRecordsAsync takes its first-creation branch. Only functions
        /// that returned records get an entry.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, RssiChart> _function2RssiCharts = null;


        /// <summary>
        /// Per-function cursor holding the local time of the newest record received so far. Null,
        /// or a missing key, makes the next load start at _fromDateTime, so a refresh fetches only
        /// records newer than what is already charted.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, DateTime?> _function2NewFromDateTimes = new System.Collections.Generic.Dictionary<int, DateTime?>(); // Funtion Id => NewFromDateTime
        

        /// <summary>
        /// Live mode drives the timer and disables every toolbar input.
        /// </summary>
        private bool _isLive = false;
        /// <summary>
        /// While true, the rendered toolbar inputs are disabled.
        /// </summary>
        private bool _isLoadingInProgress;
        private bool _isRoamingDisplayEnabled = false;
        private bool _isRoamingZonesEnabled = false;
        /// <summary>
        /// Set by every zoom event so the render that the event triggers skips UpdateDisplayAsync,
        /// which would otherwise push the full from/to X range back onto the chart; cleared after
        /// each render.
        /// </summary>
        private bool _isZoomed = false;

        #region via serializable
        /// <summary>
        /// In live mode both ends are recomputed from the current time. When paused, _fromDateTime
        /// is edited by the user and _toDateTime is derived from it.
        /// </summary>
        private DateTime _fromDateTime;
        private DateTime _toDateTime;

        /// <summary>
        /// Upper Y bound in dBm; as an int field it starts at 0 until the YMax input sets it.
        /// </summary>
        private int _maxYaxis;

        /// <summary>
        /// Reads and writes through the client setting DTO, so it must not be used before
        /// OnInitializedAsync loads that DTO. Each assignment also sends the whole DTO to
        /// UpdateItemAPI, so a threshold edit persists immediately.
        /// </summary>
        private int _highThresholdValue
        {
            get { return _currentClientSettingDTO.HighThresholdValue; }
            set
            {
                _currentClientSettingDTO.HighThresholdValue = value;
                _clientSettingService.UpdateItemAPI(_currentClientSettingDTO);
            }
        }
        /// <summary>
        /// Same write-through behaviour as the high threshold: the value lives in the client
        /// setting DTO and each assignment is sent to UpdateItemAPI.
        /// </summary>
        private int _lowThresholdValue
        {
            get { return _currentClientSettingDTO.LowThresholdValue; }
            set
            {
                _currentClientSettingDTO.LowThresholdValue = value;
                _clientSettingService.UpdateItemAPI(_currentClientSettingDTO);
            }
        }
        /// <summary>
        /// Colours come only from the client setting and cannot be edited on this page.
        /// </summary>
        private string _highThresholdColor
        {
            get { return _currentClientSettingDTO.HighThresholdColor; }
        }
        private string _lowThresholdColor
        {
            get { return _currentClientSettingDTO.LowThresholdColor; }
        }

        /// <summary>
        /// The enum's integer value is used as a number of minutes for the width of the displayed
        /// window.
        /// </summary>
        EChartDateTimeRange _rangeDateSelector { get; set; }
        #endregion
        #endregion

        #region Method executed for all page life cycle : init, rendered & back
        /// <summary>
        /// Called when component is initialized
        /// </summary>
        protected override void OnInitialized()
        {
            // Cloe signals accepted by the page
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());

            base.OnInitialized();
        }

        /// <summary>
        /// Called when component life cycle initiazed asynchronously
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The settings are loaded first because the timer interval, the threshold properties
            // and the annotations all read them.
            _currentOperationalSettingDTO = await _operationalSettingService.GetCurrentItemAsync();
            _currentClientSettingDTO = await _clientSettingService.GetCurrentItemAsync();

            // Assign default display mode, not a choice for user
            _isLive = true;
            // Initialization always starts live on this range; the user can change the range only
            // once paused.
            _rangeDateSelector = EChartDateTimeRange.Next15Minutes;
            _isRoamingDisplayEnabled = false;
            _isRoamingZonesEnabled = false;

            // Built before any data exists, so its X range comes from _fromDateTime and
            // _toDateTime, which are not set yet; UpdateApexChartOptions replaces that range on
            // each display update. The grouped chart gets the zoom and selection tools.
            _groupedApexChartOptions = BuildAndGetApexChartOptions(GROUPED_CHART_GOUP_NAME, true);
            
            // Load data base on the best available display mode : live > "normal"
            _refreshTimer.Interval = _currentOperationalSettingDTO.DataCollectionInterval_S * 1000;
            // The interval is in milliseconds, so a collection interval of 30 s gives 30000 ms.
            // The handler is attached once here, and each elapsed event runs RefreshRecordsAsync.
            _refreshTimer.Elapsed += async (a, c) => await RefreshRecordsAsync();
            
            // Function ids must be resolved before the reset, because LoadRecordsAsync loops over
            // _functionIds.
            await UpdateInvolvedFunctionIdsAsync();
            await ResetRecordsAsync();
        }

        /// <summary>
        /// Called "after" OnParameterSets
        /// </summary>
        /// <param name="firstRender"></param>
        /// <returns></returns>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // On the first render no chart reference has been captured yet. Later renders re-apply
            // annotations and axis ranges and restart the timer, except for the render caused by a
            // zoom.
            if (!firstRender
                && !_isZoomed) // !!! Important to avoid infinite reload : here we are just interested in page change display (other than zoomed page impact)
            {
                await UpdateDisplayAsync();
            }

            // Notification is reseted at the end of the process
            _isZoomed = false;
        }
        #endregion

        #region Call backs executed after html events and re-render
        /// <summary>
        /// Toggles live mode. Pausing stops the timer and re-renders, which enables the toolbar
        /// inputs. Resuming reloads the whole window ending now, and the render after that load
        /// restarts the timer through UpdateDisplayAsync.
        /// </summary>
        private async Task OnLiveDisplayModeChanged()
        {
            if (_isLive)
            {
                _isLive = false;

                // Plus besoin de timer
                if(_refreshTimer.Enabled)
                {
                    _refreshTimer.Stop();
                }

                StateHasChanged();
            }
            else
            {
                // Auto launch refresh timer in ResetRecordsAsync
                _isLive = true;
                await ResetRecordsAsync();
            }
        }

        /// <summary>
        /// Reloads everything for the window chosen in paused mode: UpdateDateTimeFields keeps the
        /// user's _fromDateTime and derives _toDateTime from the selected range.
        /// </summary>
        private async Task OnGoButtonClicked()
        {
            await ResetRecordsAsync();
        }

        /// <summary>
        /// The select posts the enum's integer as a string, which is cast back here. Only the field
        /// changes; the new range takes effect on the next reset or refresh.
        /// </summary>
        private async Task OnRangeDateSelected(ChangeEventArgs e)
        {
            _rangeDateSelector = (EChartDateTimeRange)int.Parse((string)e.Value);
        }

        /// <summary>
        /// Switches between one chart per function and a single grouped chart. The checkbox is
        /// enabled only when paused, and the re-render swaps the chart components before
        /// OnAfterRenderAsync updates the one now shown.
        /// </summary>
        private async Task OnRoamingDisplayModeChanged()
        {
            _isRoamingDisplayEnabled = !_isRoamingDisplayEnabled;

            StateHasChanged();
        }

        /// <summary>
        /// _isZoomed is set for a zoom reset as well, so the following render also skips
        /// UpdateDisplayAsync. Zooming in stops the timer and leaves live mode, and the render
        /// triggered by this callback then shows the play button.
        /// </summary>
        private void OnChartZoomed(ZoomedData<FunctionRecordDTO> zoomedData)
        {
            _isZoomed = true;
            if (zoomedData.IsZoomed)
            {
                // Plus besoin de timer
                if (_refreshTimer.Enabled)
                {
                    _refreshTimer.Stop();
                }

                _isLive = false;
            }
        }
        #endregion

        #region Methods implementing the site weather status board auto refresh periodic mechanism
        /// <summary>
        /// Update current display data from provider
        /// </summary>
        private async Task UpdateInvolvedFunctionIdsAsync()
        {
            // Cleared first so repeated calls never accumulate ids; any failure below also leaves
            // the list empty.
            _functionIds.Clear();

            try
            {
                // For All functions available for the site
                if (FonctionId == null)
                {
                    // The product card is shown only when exactly one product is selected.
                    var formattedSelectedProductIds = await _localStoreService.GetFormattedSelectedProductIdsAsync();
                    // The product card is shown only when exactly one product is selected.
                    _isProductInformationDisplayed = formattedSelectedProductIds?.Count() == 1;
                    if (_isProductInformationDisplayed)
                    {
                        _productId = formattedSelectedProductIds.FirstOrDefault();
                    }

                    // Adds, for every selected product, the ids of its functions with role
                    // AsClient. A null product list makes this loop throw, which the catch below
                    // turns into an empty selection.
                    foreach (string oneProductId in formattedSelectedProductIds)
                    {
                        foreach (FunctionDTO functionDTO in await _functionService.GetFilteredItemsAsync(f => f.ProductId == oneProductId && f.Role == ETypeRole.AsClient))
                        {
                            _functionIds.Add(functionDTO.Id);
                        }
                    }
                }
                // For one function
                else
                {
                    // A non-numeric route value throws a FormatException here, which the catch
                    // handles.
                    int functionId = int.Parse(FonctionId);
                    FunctionDTO[] functionDTO = await _functionService.GetFilteredItemsAsync(f => f.Id == functionId);
                    // When no function matches, the product id becomes empty and the card is
                    // hidden, but the id is still added below, so the load simply returns no
                    // records for it.
                    _productId = functionDTO.FirstOrDefault()?.ProductId ?? string.Empty;
                    _isProductInformationDisplayed = !string.IsNullOrEmpty(_productId);

                    _functionIds.Add(functionId);
                }

            }
            catch (Exception)
            {
                // Any failure leaves no functions, so the first load creates an empty chart
                // dictionary and the body shows the "No RSSI data" message instead of a spinner.
                _isProductInformationDisplayed = false;
                _productId = null;
                _functionIds.Clear();
            }
        }

        /// <summary>
        /// With mustReloadAllData every known function's cursor is reset to null, so the next load
        /// fetches each function from _fromDateTime.
        /// </summary>
        private void UpdateDateTimeFields(bool mustReloadAllData)
        {
            // Reload all data
            if (mustReloadAllData)
            {
                foreach (var functionId in _functionIds)
                {
                    _function2NewFromDateTimes[functionId] = null;
                }
            }

            if (_isLive)
            {
                // Example: with now at 10:00 and a range value of 15, the window is 09:45 to
                // 10:00.
                _toDateTime = DateTime.Now;
                _fromDateTime = _toDateTime.AddMinutes(- (int)_rangeDateSelector);
            }
            else
            {
                // Paused: the user's start is kept, so a start of 08:00 and a range value of 60
                // give an end of 09:00.
                _toDateTime = _fromDateTime.AddMinutes(+(int)_rangeDateSelector);
            }
        }

        /// <summary>
        /// Reset all datas and reload
        /// </summary>
        /// <returns></returns>
        private async Task ResetRecordsAsync()
        {
            // The window and cursors are set first so the load uses them. Nulling the charts makes
            // the page show a spinner and sends LoadRecordsAsync down the first-creation branch,
            // which rebuilds every RssiChart.
            UpdateDateTimeFields(mustReloadAllData: true);

            _function2RssiCharts = null;
            await RefreshRecordsAsync();
        }

        private async Task RefreshRecordsAsync()
        {
            // Temporarly stop refresh timer until data loaded and displayed
            if (_refreshTimer.Enabled)
            {
                // Stops the timer so no tick starts another load while this one runs;
                // UpdateDisplayAsync restarts it after the render.
                _refreshTimer.Stop();
            }

            await LoadRecordsAsync();

            // The render requested here leads to OnAfterRenderAsync, which updates the chart
            // options and, in live mode, restarts the timer.
            StateHasChanged();
        }

        private async Task LoadRecordsAsync()
        {
            // Holding this flag while requests are in flight keeps the toolbar inputs disabled
            // whenever the page renders during a load.
            _isLoadingInProgress = true;

            var multipleFunctionRecordSeries = new System.Collections.Generic.List<FunctionRecordSerieDTO>();

            foreach (var functionId in _functionIds)
            {
                // Requests from the function's cursor, or from the window start when there is no
                // cursor, up to one minute past the window end, both in UTC. Example: a cursor at
                // 10:14:32 and an end at 10:15 request 10:14:32 to 10:16, local times converted to
                // UTC.
                var filter = new FilteredFunctionRecordRequestDTO()
                {
                    FunctionId = functionId,
                    DateFrom = (_function2NewFromDateTimes.GetValueOrDefault(functionId) ?? _fromDateTime).ToUniversalTime(),
                    DateTo = _toDateTime.AddMinutes(1).ToUniversalTime()
                };

                FunctionRecordSerieDTO functionRecordSerie = await _functionRecordService.GetFilteredFunctionRecords(filter);

                // Use the last date/time of the series records as the next from date/time
                if (functionRecordSerie.Datas.Any())
                {
                    // The newest ProductionDateTime_Utc, converted to local time, becomes the
                    // cursor, so the next refresh starts from the last received record.
                    _function2NewFromDateTimes[functionId] = functionRecordSerie.Datas.OrderBy(record => record.ProductionDateTime_Utc).Last().ProductionDateTime_Utc.ToLocalTime();
                }

                // Series are kept even when they have no records; AddNewRssiChartAsync and
                // UpdateRssiChartAsync both ignore empty ones.
                multipleFunctionRecordSeries.Add(functionRecordSerie);
            }

            // Updating or creating a rssi chart for the displayed data
            if (_function2RssiCharts != null)
            {
                // Records from a function that already has a chart are merged into it; a function
                // whose earlier loads were empty gets a new chart now.
                foreach (FunctionRecordSerieDTO functionRecordSerie in multipleFunctionRecordSeries)
                {
                    if (_function2RssiCharts.ContainsKey(functionRecordSerie.FunctionId))
                    {
                        await UpdateRssiChartAsync(_function2RssiCharts[functionRecordSerie.FunctionId], functionRecordSerie);
                    }
                    else
                    {
                        await AddNewRssiChartAsync(functionRecordSerie);
                    }
                }

                // Deducting transition series and additionnal display records in added series :
                // Those additionnal rssi records can only be deducted once all series has been processed
                foreach (RssiChart rssiChart in _function2RssiCharts.Values)
                {
                    // Removing useless records (received before the from date/time
                    foreach (FunctionRecordSerieDTO rssiSerie in rssiChart.RssiSeries)
                    {
                        // Drops records older than the window start. In live mode the start has
                        // already moved forward, so each chart keeps only about one range length
                        // of history.
                        rssiSerie.Datas.RemoveAll(record => record.ProductionDateTime_Utc < _fromDateTime.ToUniversalTime());
                    }

                    // Runs after trimming so that TransitionRssiSeries and RssiRecords, which the
                    // renderer draws, are rebuilt from the trimmed series.
                    rssiChart.DeductTransitionRssiSeries();
                    rssiChart.DeductRssiRecords();
                }
            }
            // First creation
            else
            {
                // First creation: one chart for each function that returned records; functions
                // with none get no entry.
                _function2RssiCharts = new System.Collections.Generic.Dictionary<int, RssiChart>();
                foreach (FunctionRecordSerieDTO functionRecordSerie in multipleFunctionRecordSeries)
                {
                    await AddNewRssiChartAsync(functionRecordSerie);
                }
            }

            // Called after the requests, so in live mode the window end moves to the current time
            // and the next tick asks for records up to that new end.
            UpdateDateTimeFields(mustReloadAllData: false);
            _isLoadingInProgress = false;
        }

        /// <summary>
        /// Run Javascript function to reset and reload all charts displayed data from last retrieved record
        /// </summary>
        private async Task UpdateDisplayAsync()
        {
            // Nothing to draw before the first load. In either mode each chart is handled in the
            // same order: clear its annotations, add the thresholds, then push the new axis
            // options.
            if (_function2RssiCharts != null)
            {
                // Per-function charts are shown only in roaming (AP details) mode; otherwise the
                // single grouped chart is the one on screen.
                if (_isRoamingDisplayEnabled)
                {
                    foreach (RssiChart rssiChart in _function2RssiCharts.Values)
                    {
                        // Clearing before adding stops threshold annotations from stacking up on
                        // every render.
                        await ClearApexChartOptions(rssiChart.RssiApexChart);

                        await AddApexChartThresholdAnnotationsAsync(rssiChart.RssiApexChart);
                        
                        await UpdateApexChartAsync(rssiChart.RssiApexChart, rssiChart.RssiApexChartOptions);
                    }
                }
                else
                {
                    await ClearApexChartOptions(_groupedApexChart);

                    await AddApexChartThresholdAnnotationsAsync(_groupedApexChart);

                    await UpdateApexChartAsync(_groupedApexChart, _groupedApexChartOptions);
                }
            }

            // Périodic refresh only in live mode
            if (_isLive)
            {
                // The only place the timer is started, so in live mode each refresh is scheduled
                // after the previous data has been rendered.
                _refreshTimer.Start();
            }
        }

        private async Task AddNewRssiChartAsync(FunctionRecordSerieDTO functionRecordSerie)
        {
            // A function with no records gets no chart, so it stays out of both display modes
            // until it returns data.
            if (functionRecordSerie.Datas.Any())
            {
                // Retrieving product description to include in chart title
                ProductDTO productDTO = (await _productService.GetFilteredItemsAsync(product => product.Id == functionRecordSerie.ProductId)).FirstOrDefault();

                var rssiChart = new RssiChart()
                {
                    ProductId = functionRecordSerie.ProductId,
                    FunctionId = functionRecordSerie.FunctionId,
                    BSsid = functionRecordSerie.Bssid,
                    Color = functionRecordSerie.ChartColor,
                    Title = functionRecordSerie.ProductId + " (" + productDTO?.Description + ")",
                };
                // The records are split into one serie per consecutive Bssid run before the
                // derived series are computed.
                rssiChart.RssiSeries = GetSeriesGroupedByRoamingBssid(functionRecordSerie);
                rssiChart.DeductTransitionRssiSeries();
                rssiChart.DeductRssiRecords();

                rssiChart.RssiApexChart = new ApexChart<FunctionRecordDTO>();
                // The zoom and selection tools go only to the first chart added to an empty
                // dictionary. Example: with three functions, only the first chart created gets
                // them.
                rssiChart.RssiApexChartOptions = BuildAndGetApexChartOptions(ROAMING_CHART_GOUP_NAME, !_function2RssiCharts.Any());

                // Written with the indexer, so an existing entry for the same function id is
                // replaced rather than raising.
                _function2RssiCharts[functionRecordSerie.FunctionId] = rssiChart;
            }
        }

        private async Task UpdateRssiChartAsync(RssiChart rssiChart, FunctionRecordSerieDTO newfunctionRecordSerie)
        {
            // Empty incoming data leaves the chart unchanged.
            if (newfunctionRecordSerie.Datas.Any())
            {
                var newRssiSeries = GetSeriesGroupedByRoamingBssid(newfunctionRecordSerie);

                // The first holds the first serie of the incoming records and the second holds the
                // last serie already in the chart.
                var lastRssiSerieDataOfActualChart = newRssiSeries.FirstOrDefault();
                var lastRssiSerieDataOfNewChart = rssiChart.RssiSeries.LastOrDefault();

                // Merging first series of "new" chart serie if it has the same bssid then last serie of "actual" chart serie
                if ((lastRssiSerieDataOfActualChart != null)
                    && (lastRssiSerieDataOfNewChart != null)
                    && lastRssiSerieDataOfNewChart.Datas.Any()
                    && lastRssiSerieDataOfNewChart.Datas.Any()
                    && (lastRssiSerieDataOfActualChart.Datas.First().BSsid == lastRssiSerieDataOfNewChart.Datas.First().BSsid))
                {
                    // When the incoming records start on the same Bssid as the chart's last serie,
                    // they are appended to that serie so one continuous stay on an access point
                    // remains a single serie. Example: the chart ends on A and the new records are
                    // A,A,B, giving groups [A(2), B(1)]; the two A records are appended and only
                    // [B] is added below.
                    lastRssiSerieDataOfNewChart.Datas.AddRange(lastRssiSerieDataOfActualChart.Datas);
                    rssiChart.DeductTransitionRssiSeries();
                    rssiChart.DeductRssiRecords();

                    // The merged serie is removed so its records are not added a second time.
                    newRssiSeries.RemoveAt(0);
                }

                // The derived series are recomputed once more after the remaining series are
                // appended.
                rssiChart.RssiSeries.AddRange(newRssiSeries);
                rssiChart.DeductTransitionRssiSeries();
                rssiChart.DeductRssiRecords();
            }
        }
        #endregion

        #region ApexCharts methods
        // Grouping each display record from the same Bssid in an individual serie
        private System.Collections.Generic.List<FunctionRecordSerieDTO> GetSeriesGroupedByRoamingBssid(FunctionRecordSerieDTO functionRecordSerieDTO)
        {
            // Groups consecutive records, so a Bssid that comes back later starts a new serie.
            // Example: A,A,B,A gives three series of 2, 1 and 1 records; an empty input gives an
            // empty list.
            var functionRecordSeriesByBssid = new System.Collections.Generic.List<FunctionRecordSerieDTO>();

            // The null check on the current serie forces a new serie for the first record even
            // when its Bssid equals this initial empty string.
            string? currentBssid = string.Empty;
            FunctionRecordSerieDTO? currentFunctionRecordSerieDTO = null;

            foreach (var record in functionRecordSerieDTO.Datas)
            {
                // New Bssid, new serie
                if ((currentFunctionRecordSerieDTO == null) || (currentBssid != record.BSsid))
                {
                    currentFunctionRecordSerieDTO = new FunctionRecordSerieDTO();
                    functionRecordSeriesByBssid.Add(currentFunctionRecordSerieDTO);

                    // Transferring inherited properties to subcollections
                    currentFunctionRecordSerieDTO.ProductId = functionRecordSerieDTO.ProductId;
                    currentFunctionRecordSerieDTO.FunctionId = functionRecordSerieDTO.FunctionId;

                    // A serie takes its colour and Bssid from its first record.
                    currentFunctionRecordSerieDTO.ChartColor = record.BSsidChartColor;
                    currentFunctionRecordSerieDTO.Bssid = record.BSsid;
                    // Keep track of the catgeory lable (new  cat, new serie for this category (BSSID))
                    currentBssid = record.BSsid;
                }

                currentFunctionRecordSerieDTO.Datas.Add(record);
            }

            return functionRecordSeriesByBssid;
        }

        // To be executed when chart creation or full options rebuilding
        private ApexChartOptions<FunctionRecordDTO> BuildAndGetApexChartOptions(string groupName, bool withToolbarSelectionZoomTools)
        {
            // The legend is shown only in grouped mode, where each line is one product.
            var apexChartOptions = new ApexChartOptions<FunctionRecordDTO>
            {
                Chart = new Chart
                {
                    Group = groupName,
                },
                Legend = new ApexCharts.Legend
                {
                    Show = !_isRoamingDisplayEnabled,
                    Position = LegendPosition.Bottom,
                    HorizontalAlign = Align.Center
                },
            };

            // Options only updated in options reccord
            apexChartOptions.Yaxis = new System.Collections.Generic.List<YAxis>()
            {
                new YAxis
                {
                    // TickAmount uses integer division. Example: min -100 and max 0 give 10 ticks,
                    // while min -100 and max -25 give 7.
                    Min = _minYaxis,
                    Max = _maxYaxis,
                    TickAmount = (_maxYaxis - _minYaxis) / 10,
                    ForceNiceScale = true,
                    Title = new AxisTitle { Text = "dBm" },
                },
            };

            // The X range is pinned to the display window so the chart spans the whole period even
            // where records are missing.
            apexChartOptions.Xaxis = new XAxis
            {
                Min = _fromDateTime.ToUnixTimeMilliseconds(),
                Max = _toDateTime.ToUnixTimeMilliseconds()
            };

            // The Y formatter is JavaScript source run by ApexCharts in the browser, appending "
            // dBm" to the localized number.
            apexChartOptions.Tooltip = new ApexCharts.Tooltip
            {
                X = new TooltipX { Format = "dd/MM/yy HH:mm:ss" },
                Y = new TooltipY { Formatter = "function (value) { return Number(value).toLocaleString() + ' dBm';}" },
            };

            // Download is always available; selection, zoom and pan follow the flag passed by the
            // caller.
            apexChartOptions.Chart.Toolbar = new Toolbar
            {
                Show = true,
                Tools = new ApexCharts.Tools
                {
                    // Not allowed in Zoom chart foe the apex chart library
                    Download = true,
                    Selection = withToolbarSelectionZoomTools,
                    Zoom = withToolbarSelectionZoomTools,
                    Zoomin = withToolbarSelectionZoomTools,
                    Zoomout = withToolbarSelectionZoomTools,
                    Pan = withToolbarSelectionZoomTools,
                    Reset = withToolbarSelectionZoomTools
                }
            };

            return apexChartOptions;
        }

        // To be executed after any display parameter changes
        private async Task UpdateApexChartAsync(ApexChart<FunctionRecordDTO> apexChart, ApexChartOptions<FunctionRecordDTO> apexChartOptions)
        {
            // The options object is updated before the refresh so the refresh pushes the new axis
            // ranges and legend.
            UpdateApexChartOptions(apexChartOptions);

            await RefreshApexChartAsync(apexChart);
        }

        // Clear all annotations from the chart
        private async Task ClearApexChartOptions(ApexChart<FunctionRecordDTO> apexChart)
        {
            // Skipped until a chart reference with series exists. Errors are written to the
            // console and swallowed so the rest of the display update still runs.
            if ((apexChart != null) && apexChart.Series.Count > 0)
            {
                try
                {
                    await apexChart.ClearAnnotationsAsync();
                    // Refreshes right after clearing so the removed annotations disappear before
                    // the thresholds are added again.
                    await RefreshApexChartAsync(apexChart);
                }
                catch (Exception exeception)
                {
                    Console.WriteLine("Exception during clearing chart annotations error is : " + exeception.Message);
                }
            }
        }

        private async Task AddApexChartThresholdAnnotationsAsync(ApexChart<FunctionRecordDTO> apexChart)
        {
            // Each threshold is a band from the value down to the value minus 1, one dBm high.
            // Example: a high threshold of -30 draws a band from -31 to -30 in the high threshold
            // colour.
            if ((apexChart != null) && apexChart.Series.Count > 0)
            {
                // Adding thresholds
                var annotationMax = new AnnotationsYAxis
                {
                    Y = _highThresholdValue,
                    // Line width of 1
                    Y2 = _highThresholdValue - 1,

                    BorderColor = _highThresholdColor,
                    // BGColor while Opacity 0
                    FillColor = _highThresholdColor,
                    // Opacity caso line
                    Opacity = ANOTATION_CHART_THRESHOLD_OPACITY,
                    Label = new Label
                    {
                        Text = _localize["Max Threshold Value"].Value,
                        Style = new Style { Color = _highThresholdColor, FontSize = ANOTATION_CHART_FONT_SIZE, FontWeight = ANOTATION_CHART_FONT_WEIGHT },
                    },
                };

                var annotationMin = new AnnotationsYAxis
                {
                    Y = _lowThresholdValue,
                    // Line width of 1
                    Y2 = _lowThresholdValue - 1,

                    BorderColor = _lowThresholdColor,
                    // BGColor while Opacity 0
                    FillColor = _lowThresholdColor,
                    // Opacity caso line
                    Opacity = ANOTATION_CHART_THRESHOLD_OPACITY,
                    Label = new Label
                    {
                        Text = _localize["Min Threshold Value"].Value,
                        Style = new Style { Color = _lowThresholdColor, FontSize = ANOTATION_CHART_FONT_SIZE, FontWeight = ANOTATION_CHART_FONT_WEIGHT },
                    },
                };

                try
                {
                    // Each add redraws the chart. A failure is logged and skips any annotation not
                    // yet added.
                    await apexChart.AddYAxisAnnotationAsync(annotationMax, redraw: true);
                    await apexChart.AddYAxisAnnotationAsync(annotationMin, redraw: true);
                }
                catch (Exception exeception)
                {
                    Console.WriteLine("Exception during updating chart threshold axis error is : " + exeception.Message);
                }
            }
        }

        private async Task AddApexChartRoamingAnnotationsAsync(RssiChart rssiChart)
        {
            // One vertical band per Bssid serie, from its first to its last record in local-time
            // milliseconds, tinted with the serie colour at 0.05 opacity and labelled with the
            // Bssid.
            if ((rssiChart.RssiApexChart != null) && rssiChart.RssiApexChart.Series.Count > 0)
            {
                foreach (var rssiSerie in rssiChart.RssiSeries)
                {
                    var annotationsXAxis = new AnnotationsXAxis
                    {
                        X = rssiSerie.Datas.FirstOrDefault()?.ProductionDateTime_Utc.ToLocalTime().ToUnixTimeMilliseconds(),
                        X2 = rssiSerie.Datas.LastOrDefault()?.ProductionDateTime_Utc.ToLocalTime().ToUnixTimeMilliseconds(),

                        BorderColor = rssiSerie.ChartColor,
                        // BGColor while Opacity 0
                        FillColor = rssiSerie.ChartColor,
                        // Opacity caso line
                        Opacity = ANOTATION_CHART_ROAMING_OPACITY,
                        Label = new Label
                        {
                            Text = rssiSerie.Bssid,
                            Style = new Style { Color = rssiSerie.ChartColor, FontSize = ANOTATION_CHART_FONT_SIZE, FontWeight = ANOTATION_CHART_FONT_WEIGHT },
                        },
                    };

                    try
                    {
                        await rssiChart.RssiApexChart.AddXAxisAnnotationAsync(annotationsXAxis, redraw: true);
                    }
                    catch (Exception exeception)
                    {
                        Console.WriteLine("Exception during updating chart bssid color annotation error is : " + exeception.Message);
                    }
                }
            }
        }

        // Set/Reset range axis value of the chart
        private void UpdateApexChartOptions(ApexChartOptions<FunctionRecordDTO> apexChartOptions)
        {
            try
            {
                // Legend and Y axis are replaced with new objects, but the X axis is edited in
                // place and so must already exist, as BuildAndGetApexChartOptions ensures. Any
                // exception is logged and leaves the options partly updated.
                apexChartOptions.Legend = new ApexCharts.Legend
                {
                    Show = !_isRoamingDisplayEnabled,
                    Position = LegendPosition.Bottom,
                    HorizontalAlign = Align.Center
                };

                // Options only updated in options reccord
                apexChartOptions.Yaxis = new System.Collections.Generic.List<YAxis>()
                {
                    new YAxis
                    {
                        Min = _minYaxis,
                        Max = _maxYaxis,
                        TickAmount = (_maxYaxis - _minYaxis) / 10,
                        ForceNiceScale = true,
                        Title = new AxisTitle { Text = "dbm" },
                    },
                };

                // Applies the current display window so live refreshes scroll the chart forward.
                apexChartOptions.Xaxis.Min = _fromDateTime.ToUnixTimeMilliseconds();
                apexChartOptions.Xaxis.Max = _toDateTime.ToUnixTimeMilliseconds();

            }
            catch (Exception exeception)
            {
                Console.WriteLine("Exception during updating chart options error is : " + exeception.Message);
            }
        }

        // Reset the charts with new axis
        private async Task RefreshApexChartAsync(ApexChart<FunctionRecordDTO> apexChart)
        {
            if ((apexChart != null) && apexChart.Series.Count > 0)
            {
                try
                {
                    // Pushes the options without redrawing paths, animating or updating the linked
                    // charts in the group.
                    await apexChart?.UpdateOptionsAsync(redrawPaths: false, animate: false, updateSyncedCharts: false, zoomOptions: null );
                }
                catch (Exception exeception)
                {
                    Console.WriteLine("Exception during refreshing chart error is : " + exeception.Message);
                }
            }
        }
        #endregion

        #region IDisposable methods
        /// <summary>
        /// Stopping the timer prevents further ticks from calling RefreshRecordsAsync on a page
        /// that has been disposed.
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribed to all notifications
            _refreshTimer?.Stop();
            _refreshTimer = null;
        }
        #endregion

        #region Rendering
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diff matches the same element across
            // renders.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-column fullscreen");
            builder.AddAttribute(2, "style", "width:100%");

            // Page title and product summary
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "my-2 d-flex flex-row align-items-center");
            builder.OpenElement(5, "h1");
            builder.AddAttribute(6, "class", "m-3");
            builder.AddAttribute(7, "style", "font-variant:small-caps");
            builder.AddContent(8, _localize["Rssi monitor"].Value);
            builder.CloseElement();
            // The product card appears only when a single product is resolved, either from one
            // selected product or from the route's function.
            if (_isProductInformationDisplayed)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "ml-auto mr-2 d-none d-md-block");
                builder.OpenComponent<ProductSumarryCardComponent>(11);
                builder.AddComponentParameter(12, "ProductId", _productId);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "container-fluid overflow-auto");
            builder.AddAttribute(16, "style", "flex:1 1 auto;");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "row");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "col-12 d-flex flex-column");

            // Spinner until the first load completes, and again after every reset.
            if (_function2RssiCharts == null)
            {
                builder.OpenComponent<SpinnerComponent>(21);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "card mb-0");
                builder.AddAttribute(24, "style", "height:98%");

                // The toolbar exists only once charts exist, which is also after the client
                // settings behind the threshold inputs have loaded.
                BuildToolbar(builder);
                BuildChartsBody(builder);

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Card header holding the display mode, date/time range, axis and threshold settings
        private void BuildToolbar(RenderTreeBuilder builder)
        {
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "card-header");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "d-flex flex-column");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "d-flex flex-row align-items-center");

            // Play / pause
            builder.OpenElement(31, "div");
            // Both buttons call the same toggle; only the icon and tooltip differ with the mode.
            if (_isLive)
            {
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "class", "btn btn-default mt-2 mr-1");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLiveDisplayModeChanged));
                builder.AddAttribute(35, "title", _localize["Pause"].Value);
                builder.AddMarkupContent(36, "<i class=\"fas fa-pause\"></i>");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "class", "btn btn-default mt-2 mr-1");
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLiveDisplayModeChanged));
                builder.AddAttribute(40, "title", _localize["Play"].Value);
                builder.AddMarkupContent(41, "<i class=\"fas fa-play\"></i>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(43, "<div style=\"margin-top:16px\">&nbsp&nbsp</div>");

            // From date/time
            builder.OpenElement(44, "div");
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "custom");
            builder.AddAttribute(47, "id", "fromDateTime");
            // The start date can be edited only when paused and idle. The binder writes
            // _fromDateTime, which takes effect only on Go.
            builder.AddAttribute(48, "disabled", _isLive || _isLoadingInProgress);
            builder.AddAttribute(49, "placeholder", "dd-MM-yyyy HH:mm");
            builder.AddAttribute(50, "class", "form-control mt-2 mr-1");
            builder.AddAttribute(51, "type", "datetime-local");
            // Formatted in the invariant yyyy-MM-ddTHH:mm:ss form that a datetime-local input
            // accepts, independent of the browser culture.
            builder.AddAttribute(52, "value", BindConverter.FormatValue(_fromDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => _fromDateTime = value, _fromDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(55, "<div style=\"margin-top:16px\">&nbsp&nbsp</div>");

            // Date/time range
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "d-none d-md-block");
            builder.OpenElement(58, "select");
            builder.AddAttribute(59, "id", "rangevalue");
            // Options carry the enum's integer value, which OnRangeDateSelected parses back.
            builder.AddAttribute(60, "value", (int)_rangeDateSelector);
            builder.AddAttribute(61, "disabled", _isLive || _isLoadingInProgress);
            builder.AddAttribute(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnRangeDateSelected));
            builder.AddAttribute(63, "class", "form-control mt-2 mr-1");
            // One option per enum value, labelled by looking up the value's description in the
            // localizer.
            foreach (EChartDateTimeRange range in Enum.GetValues(typeof(EChartDateTimeRange)))
            {
                builder.OpenElement(64, "option");
                builder.AddAttribute(65, "value", (int)range);
                builder.AddAttribute(66, "selected", _rangeDateSelector == range);
                builder.AddContent(67, _localize[range.GetDescription()].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Go button
            builder.OpenElement(69, "div");
            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "class", "btn btn-default mt-2 mr-1");
            // Go reloads with the paused settings, so it is disabled in live mode and while
            // loading.
            builder.AddAttribute(72, "disabled", _isLive || _isLoadingInProgress);
            builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoButtonClicked));
            builder.AddAttribute(74, "title", _localize["Display records for the selected datetime configuration"].Value);
            builder.AddMarkupContent(75, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"32\" height=\"32\" fill=\"currentColor\" class=\"bi bi-arrow-bar-right\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M6 8a.5.5 0 0 0 .5.5h5.793l-2.147 2.146a.5.5 0 0 0 .708.708l3-3a.5.5 0 0 0 0-.708l-3-3a.5.5 0 0 0-.708.708L12.293 7.5H6.5A.5.5 0 0 0 6 8Zm-2.5 7a.5.5 0 0 1-.5-.5v-13a.5.5 0 0 1 1 0v13a.5.5 0 0 1-.5.5Z\"></path></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // Axis, thresholds and AP details settings
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "ml-auto d-flex flex-row align-items-center");

            builder.AddMarkupContent(79, "<div style=\"margin-top:16px\">&nbspYMin&nbsp</div>");
            // Binds _minYaxis; the min, max and step attributes only constrain the browser
            // control, and the new bound is applied on the next display update.
            builder.OpenElement(80, "input");
            builder.AddAttribute(81, "id", "maxYaxis");
            builder.AddAttribute(82, "class", "form-control mt-2 mr-1");
            builder.AddAttribute(83, "type", "number");
            builder.AddAttribute(84, "max", "0");
            builder.AddAttribute(85, "min", "-110");
            builder.AddAttribute(86, "step", "10");
            builder.AddAttribute(87, "Style", "width: 5em;");
            builder.AddAttribute(88, "disabled", _isLive || _isLoadingInProgress);
            builder.AddAttribute(89, "value", BindConverter.FormatValue(_minYaxis, CultureInfo.InvariantCulture));
            builder.AddAttribute(90, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _minYaxis = value, _minYaxis, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(92, "<div style=\"margin-top:16px\">&nbspYMax&nbsp</div>");
            // Binds _maxYaxis with the same browser-side limits as the lower bound.
            builder.OpenElement(93, "input");
            builder.AddAttribute(94, "id", "minYaxis");
            builder.AddAttribute(95, "class", "form-control mt-2 mr-1");
            builder.AddAttribute(96, "type", "number");
            builder.AddAttribute(97, "max", "0");
            builder.AddAttribute(98, "min", "-110");
            builder.AddAttribute(99, "step", "10");
            builder.AddAttribute(100, "Style", "width: 5em;");
            builder.AddAttribute(101, "disabled", _isLive || _isLoadingInProgress);
            builder.AddAttribute(102, "value", BindConverter.FormatValue(_maxYaxis, CultureInfo.InvariantCulture));
            builder.AddAttribute(103, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _maxYaxis = value, _maxYaxis, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(105, "<div style=\"margin-top:16px\">&nbspThreshold&nbspBottom&nbsp</div>");
            // Assigning through the low threshold property persists the client setting
            // immediately; the placeholder is a localized string.
            builder.OpenElement(106, "input");
            builder.AddAttribute(107, "id", "dtthresholdBottom");
            builder.AddAttribute(108, "class", "form-control mt-2 mr-1");
            builder.AddAttribute(109, "type", "number");
            builder.AddAttribute(110, "max", "0");
            builder.AddAttribute(111, "min", "-110");
            builder.AddAttribute(112, "Style", "width: 5em;");
            builder.AddAttribute(113, "disabled", _isLive || _isLoadingInProgress);
            builder.AddAttribute(114, "placeholder", _localize["-30"].Value);
            builder.AddAttribute(115, "value", BindConverter.FormatValue(_lowThresholdValue, CultureInfo.InvariantCulture));
            builder.AddAttribute(116, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _lowThresholdValue = value, _lowThresholdValue, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(118, "<div style=\"margin-top:16px\">&nbspThreshold&nbspUp&nbsp</div>");
            // Assigning through the high threshold property persists the client setting
            // immediately.
            builder.OpenElement(119, "input");
            builder.AddAttribute(120, "id", "dtthresholdUp");
            builder.AddAttribute(121, "class", "form-control mt-2 mr-1");
            builder.AddAttribute(122, "type", "number");
            builder.AddAttribute(123, "max", "0");
            builder.AddAttribute(124, "min", "-110");
            builder.AddAttribute(125, "Style", "width: 5em;");
            builder.AddAttribute(126, "disabled", _isLive || _isLoadingInProgress);
            builder.AddAttribute(127, "placeholder", _localize["-80"].Value);
            builder.AddAttribute(128, "value", BindConverter.FormatValue(_highThresholdValue, CultureInfo.InvariantCulture));
            builder.AddAttribute(129, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _highThresholdValue = value, _highThresholdValue, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(131, "<div style=\"margin-top:16px\">&nbspAP details&nbsp</div>");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "style", "margin-top:18px");
            // Switches to one chart per function. The checkbox is enabled only when paused.
            builder.OpenElement(134, "input");
            builder.AddAttribute(135, "type", "checkbox");
            builder.AddAttribute(136, "checked", _isRoamingDisplayEnabled);
            builder.AddAttribute(137, "disabled", _isLive || _isLoadingInProgress);
            builder.AddAttribute(138, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnRoamingDisplayModeChanged));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Card body holding either one chart per function (AP details) or one grouped chart
        private void BuildChartsBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(140, "div");
            builder.AddAttribute(141, "class", "card-body");
            builder.AddAttribute(142, "style", "height:100%");

            // An empty dictionary means the load finished without any records, so a hint is shown
            // instead of a chart.
            if (_function2RssiCharts.Any())
            {
                builder.OpenElement(143, "div");
                builder.AddAttribute(144, "id", "divRssi");
                builder.AddAttribute(145, "class", "graphcnter");
                builder.AddAttribute(146, "style", "height:100%");

                // Roaming mode draws one chart per function: each Bssid serie as a solid line, and
                // its transition series dashed.
                if (_isRoamingDisplayEnabled)
                {
                    foreach (RssiChart rssiChart in _function2RssiCharts.Values)
                    {
                        builder.OpenComponent<ApexChart<FunctionRecordDTO>>(147);
                        builder.AddComponentParameter(148, "Options", rssiChart.RssiApexChartOptions);
                        builder.AddComponentParameter(149, "XAxisType", (XAxisType?)XAxisType.Datetime);
                        builder.AddComponentParameter(150, "Height", 400);
                        builder.AddComponentParameter(151, "Title", rssiChart.Title);
                        builder.AddComponentParameter(152, "OnZoomed", EventCallback.Factory.Create<ZoomedData<FunctionRecordDTO>>(this, OnChartZoomed));
                        builder.AddAttribute(153, "ChildContent", (RenderFragment)(seriesBuilder =>
                        {
                            foreach (FunctionRecordSerieDTO rssiSerie in rssiChart.RssiSeries)
                            {
                                // Each call uses seven sequence numbers, 154 to 160 here and 161
                                // to 167 below, so the two calls never overlap.
                                AddRssiPointSeries(seriesBuilder, 154, rssiSerie.Bssid, rssiSerie.Datas, rssiSerie.ChartColor, 0);
                            }

                            // Transitions between access points are dashed
                            foreach (FunctionRecordSerieDTO transitionSerie in rssiChart.TransitionRssiSeries)
                            {
                                AddRssiPointSeries(seriesBuilder, 161, transitionSerie.Bssid, transitionSerie.Datas, transitionSerie.ChartColor, 5);
                            }
                        }));
                        // The captured reference is what UpdateDisplayAsync uses for annotations
                        // and option updates on this chart.
                        builder.AddComponentReferenceCapture(168, value => rssiChart.RssiApexChart = (ApexChart<FunctionRecordDTO>)value);
                        builder.CloseComponent();
                    }
                }
                else
                {
                    // Grouped mode draws one line per function, named by product id and drawn from
                    // the chart's RssiRecords.
                    builder.OpenComponent<ApexChart<FunctionRecordDTO>>(169);
                    builder.AddComponentParameter(170, "Options", _groupedApexChartOptions);
                    builder.AddComponentParameter(171, "XAxisType", (XAxisType?)XAxisType.Datetime);
                    builder.AddComponentParameter(172, "Height", 450);
                    builder.AddComponentParameter(173, "OnZoomed", EventCallback.Factory.Create<ZoomedData<FunctionRecordDTO>>(this, OnChartZoomed));
                    builder.AddAttribute(174, "ChildContent", (RenderFragment)(seriesBuilder =>
                    {
                        foreach (RssiChart rssiChart in _function2RssiCharts.Values)
                        {
                            AddRssiPointSeries(seriesBuilder, 175, rssiChart.ProductId, rssiChart.RssiRecords, rssiChart.Color, 0);
                        }
                    }));
                    // Captures the grouped chart reference that UpdateDisplayAsync works on in
                    // grouped mode.
                    builder.AddComponentReferenceCapture(182, value => _groupedApexChart = (ApexChart<FunctionRecordDTO>)value);
                    builder.CloseComponent();
                }

                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(183, "h4");
                builder.AddContent(184, _localize["No RSSI data to display"].Value);
                builder.CloseElement();
                builder.OpenElement(186, "p");
                builder.AddContent(187, _localize["Please enable wireless info statistics and synchronize router clock with the WaveManager service clock"].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // One line serie of rssi records, the sequence numbers used are [sequence, sequence + 6]
        private static void AddRssiPointSeries(RenderTreeBuilder builder, int sequence, string name, System.Collections.Generic.IEnumerable<FunctionRecordDTO> records, string color, int dashSpace)
        {
            builder.OpenComponent<ApexPointSeries<FunctionRecordDTO>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Name", name);
            builder.AddComponentParameter(sequence + 2, "Items", records);
            builder.AddComponentParameter(sequence + 3, "SeriesType", SeriesType.Line);
            // X is the record time converted to local time in Unix milliseconds, matching the
            // local-time window used for the axis range.
            builder.AddComponentParameter(sequence + 4, "XValue", new Func<FunctionRecordDTO, object>(record => record.ProductionDateTime_Utc.ToLocalTime().ToUnixTimeMilliseconds()));
            builder.AddComponentParameter(sequence + 5, "YValue", new Func<FunctionRecordDTO, decimal?>(record => (decimal?)record.Value));
            // A dashSpace of 0 draws a solid line; the transition series pass 5 to get dashes.
            builder.AddComponentParameter(sequence + 6, "Stroke", new SeriesStroke { Color = color, Width = 2, DashSpace = dashSpace });
            builder.CloseComponent();
        }
        #endregion
    }
}
