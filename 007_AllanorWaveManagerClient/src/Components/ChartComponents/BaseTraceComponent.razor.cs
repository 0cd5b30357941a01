/*
 * Renders a collapsible card of line charts that show timestamped record values for a set of
 * product items over a time window, and leaves data loading, titles and axis settings to
 * subclasses. Initialisation resolves the involved items, then runs a full reset: it recomputes
 * the window, drops the charts and has the subclass load one serie per item. Later refreshes are
 * incremental. Each item's request starts at its newest loaded record, the new records are merged
 * into the existing TraceChart, and records older than the window start are trimmed. After each
 * non-first render, unless the user has zoomed or a load is running, the window and y-ranges are
 * written into the chart options and pushed to the rendered ApexCharts instances. The item,
 * new-from-date and chart dictionaries all share one type-plus-id key.
 */
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.ChartComponents.Enums;
using EChartDateTimeRange = Allanor.WaveManager.Client.Components.ChartComponents.Enums.EChartDateTimeRange;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Client.Components.ChartComponents
{
    /// <summary>
    /// Subclasses supply the data loader, titles and axis settings through the abstract members and
    /// may override the virtual hooks. Windowing, incremental loading, merging of new records and
    /// chart refreshing are all handled here.
    /// </summary>
    public abstract class BaseTraceComponent : WMComponentBase
    {

        #region INJECT

        [Inject]
        IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Supplies the selected product ids used to resolve items when no TraceInvolvedItems
        /// parameter is given.
        /// </summary>
        [Inject]
        LocalStoreService _localStoreService { get; set; }

        /// <summary>
        /// Looked up by product id to build each chart title from the product's hostname and
        /// description.
        /// </summary>
        [Inject]
        ProductService _productService { get; set; }

        [Inject]
        IStringLocalizer<BaseTraceComponent> _localize { get; set; }

        [Inject]
        CollectSettingService _collectSettingService { get; set; }

        #endregion

        #region PARAMETERS

        /// <summary>
        /// When set, these items replace the product selection from local storage as the set of
        /// items to trace.
        /// </summary>
        [Parameter]
        public List<TraceInvolvedItem> TraceInvolvedItems { get; set; }

        /// <summary>
        /// CSS class of the outer div, which wraps both the card and the subclass detail
        /// presentation.
        /// </summary>
        [Parameter]
        public string CssClass { get; set; } = "col-12";

        #endregion

        #region PRIVATE PROPERTIES

        /// <summary>
        /// Reference captured when the grouped chart renders; it is null before that, and
        /// RefreshApexChartAsync and ClearApexChartOptions skip a null chart.
        /// </summary>
        private ApexChart<IRecordVM> _groupedApexChart;

        /// <summary>
        /// Built once in OnInitializedAsync and afterwards mutated in place by
        /// UpdateApexChartOptions on every display update.
        /// </summary>
        private ApexChartOptions<IRecordVM> _groupedApexChartOptions;

        private CollectSettingDTO _currentCollectSettingDTO;

        /// <summary>
        /// Switches the chart area between one grouped chart holding every item and one chart per
        /// TraceChart.
        /// </summary>
        private bool _isAdvancedDisplayEnabled;

        private bool _isAdvancedZonesEnabled;

        /// <summary>
        /// True while LoadRecordsAsync runs; it disables every control in the tool row and stops
        /// OnAfterRenderAsync from pushing option updates mid-load.
        /// </summary>
        private bool _isLoadingInProgress;

        /// <summary>
        /// Set by a zoom event from any chart so that after-render updates don't overwrite the
        /// user's zoomed axes; RefreshRecordsAsync clears it.
        /// </summary>
        private bool _isZoomed;

        /// <summary>
        /// Window start and end in local time, recomputed by UpdateDateTimeFields and used for
        /// requests, trimming and x-axis bounds.
        /// </summary>
        private DateTime _fromDateTime;

        /// <summary>
        /// Values edited through the custom inputs; they only take effect when UpdateDateTimeFields
        /// copies them while the Custom range is selected.
        /// </summary>
        private DateTime _customFromDateTime;

        private DateTime _toDateTime;

        private DateTime _customToDateTime;

        /// <summary>
        /// For every value except Custom, the integer value of this range is used as the window
        /// length in minutes.
        /// </summary>
        private EChartDateTimeRange _chartDateTimeRange { get; set; }

        /// <summary>
        /// Per item key, the local time of the newest record loaded so far. A null or missing entry
        /// means the next request starts at the window start.
        /// </summary>
        private Dictionary<string, DateTime?> _itemFormattedId2NewFromDateTimes = new Dictionary<string, DateTime?>();

        /// <summary>
        /// ProductItemId to InvolvedItem
        /// </summary>
        private ConcurrentDictionary<string, TraceInvolvedItem> _itemId2InvolvedItems = new ConcurrentDictionary<string, TraceInvolvedItem>();

        /// <summary>
        /// Formatted product item id (type and id) to TraceChart
        /// </summary>
        private Dictionary<string, TraceChart> _itemId2TraceCharts;
        
        #endregion

        #region PROTECTED PROPERTIES

        /// <summary>
        /// Group names are built from the trace name, so all charts of one trace share an
        /// ApexCharts group and are synchronised by the library.
        /// </summary>
        public const string GROUPED_CHART_GOUP_NAME_FORMAT = "GroupedChartGroupFor_{0}";

        public const string ADVANCED_CHART_GOUP_NAME_FORMAT = "AdvancedChartGroupFor_{0}";

        #endregion

        #region ABSTRACT METHODS

        protected abstract string GetChartTitle();

        protected abstract string GetTraceName();

        /// <summary>
        /// Called once per selected product, only when no TraceInvolvedItems parameter is set.
        /// </summary>
        protected abstract Task<List<TraceInvolvedItem>> GetTraceInvolvedItemsAsync(string productId);

        /// <summary>
        /// Receives one request per involved item. The ProductItemType and ProductItemId of each
        /// returned serie are what map it back to its new-from date and its chart.
        /// </summary>
        protected abstract Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests);

        protected abstract string GetTraceYAxisTitle();

        protected abstract string GetTraceTooltipFormatter();

        protected abstract string GetNoDataDescription();

        /// <summary>
        /// Used only for the grouped chart's initial y-axis range; per-item charts start from their
        /// own computed minimum and maximum.
        /// </summary>
        protected abstract decimal GetDefaultYAxisMinimum();

        protected abstract decimal GetDefaultYAxisMaximum();

        /// <summary>
        /// Compared with TraceConstants.TICK_AMOUNT_AUTOMATIC_VALUE to decide whether ApexCharts
        /// forces a nice scale.
        /// </summary>
        protected abstract int GetTraceTickAmount();

        #endregion

        #region OVERRIDES METHODS

        /// <summary>
        /// Publishes a signal asking any open product detail view to close as this chart
        /// initialises.
        /// </summary>
        protected override void OnInitialized()
        {
            // LAUNCH THE REQUEST TO CLOSE THE DETAIL PRODUCT VIEW ON THE HOME PAGE IF EXISTS
            _signalManager.PublishWebAssemblySignal<CloseProductDetailRequestedWebAssemblySignal>(new CloseProductDetailRequestedWebAssemblySignal());
            
            base.OnInitialized();
        }

        /// <summary>
        /// Runs the first full load. Any exception, including one from the subclass loader, is only
        /// logged, which can leave _itemId2TraceCharts null so the spinner keeps showing.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                _currentCollectSettingDTO = await _collectSettingService.GetCurrentItemAsync();
                // Every instance starts on this preset with grouped display and advanced zones
                // off.
                _chartDateTimeRange = EChartDateTimeRange.Last15Minutes;
                _isAdvancedDisplayEnabled = false;
                _isAdvancedZonesEnabled = false;
                decimal minYaxis = GetDefaultYAxisMinimum();
                decimal maxYaxis = GetDefaultYAxisMaximum();
                // The grouped options are built before any window is computed, so their x-axis
                // bounds are only right once UpdateApexChartOptions runs after a later render.
                // This chart always gets the zoom and selection tools.
                _groupedApexChartOptions = BuildAndGetApexChartOptions(string.Format(GROUPED_CHART_GOUP_NAME_FORMAT, GetTraceName()), true, minYaxis, maxYaxis);
                // Items must be resolved first, because ResetRecordsAsync builds one request per
                // resolved item.
                await UpdateInvolvedItemsAsync();
                await ResetRecordsAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during intiating chart trace data error is : " + ex.Message);
            }
        }

        /// <summary>
        /// Adds items from the parameter to the map. TryAdd keeps the existing entry for a known
        /// key and nothing is removed, so items dropped from the parameter stay traced until
        /// UpdateInvolvedItemsAsync runs again.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            try
            {
                if (TraceInvolvedItems != null)
                {
                    foreach (TraceInvolvedItem involvedItem in TraceInvolvedItems)
                    {
                        _itemId2InvolvedItems.TryAdd(GetProductItemFormattedId(involvedItem.ProductItemType, involvedItem.ProductItemId), involvedItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during setting chart trace parameters error is : " + ex.Message);
            }
        }

        /// <summary>
        /// Chart references only exist after rendering, so the window and y-ranges are pushed here
        /// on every later render. The push is skipped during a load and while the user is zoomed.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (!firstRender && !_isZoomed && !_isLoadingInProgress)
                {
                    await UpdateDisplayAsync();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during refreshing chart trace error is : " + ex.Message);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", CssClass);

            builder.OpenElement(2, "div");
            // The card is collapsed only when it is reduced and not extended; the same test
            // decides whether the tool row below is shown.
            builder.AddAttribute(3, "class", "card  m-0 p-0 " + (_isExtanded || !_isReduced ? "" : "collapsed-card"));

            // HEADER WITH TITLE AND CARD TOOLS
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header d-flex flex-row align-items-center");
            builder.OpenElement(6, "h3");
            builder.AddAttribute(7, "class", "smallcaps");
            builder.AddContent(8, GetChartTitle());
            builder.CloseElement();
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "card-tools ms-auto d-flex flex-row align-items-center");
            // The collapse button is hidden in extended mode, leaving only the maximize button.
            if (!_isExtanded)
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "class", "btn btn-tool");
                builder.AddAttribute(15, "data-card-widget", "collapse");
                builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReduceModeChanged));
                builder.AddMarkupContent(17, "<i class=\"fas fa-minus\"></i>");
                builder.CloseElement();
            }
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "btn btn-tool");
            builder.AddAttribute(21, "data-card-widget", "maximize");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExtandModeChanged));
            builder.AddMarkupContent(23, "<i class=\"fas fa-expand\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // TIME RANGE AND DISPLAY MODE TOOLS
            if (!_isReduced || _isExtanded)
            {
                // Tool row: the range selector, then either the custom from/to inputs with an
                // apply button or a refresh button, and on the right the advanced display
                // checkbox.
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "card-header d-flex");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "d-flex flex-row align-items-center");

                builder.OpenElement(28, "select");
                builder.AddAttribute(29, "id", "chartTypeSelect");
                builder.AddAttribute(30, "value", (int)_chartDateTimeRange);
                builder.AddAttribute(31, "disabled", _isLoadingInProgress);
                builder.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnTraceScaleSelected));
                builder.AddAttribute(33, "class", "form-select");
                // One option per enum member, labelled by localising the member's description.
                foreach (EChartDateTimeRange dateTimeRange in Enum.GetValues<EChartDateTimeRange>())
                {
                    builder.OpenElement(34, "option");
                    builder.AddAttribute(35, "value", (int)dateTimeRange);
                    builder.AddAttribute(36, "selected", _chartDateTimeRange == dateTimeRange);
                    builder.AddContent(37, _localize[dateTimeRange.GetDescription()].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Editing the custom inputs only updates the _custom fields; data reloads only
                // when the apply button is clicked.
                if (_chartDateTimeRange == EChartDateTimeRange.Custom)
                {
                    builder.OpenElement(38, "div");
                    builder.AddAttribute(39, "class", "d-flex flex-row align-items-center mx-3");

                    builder.OpenElement(40, "label");
                    builder.AddAttribute(41, "class", "my-0 me-2");
                    builder.AddAttribute(42, "for", "customFromDatetime");
                    builder.AddContent(43, _localize["From"].Value);
                    builder.CloseElement();

                    builder.OpenElement(45, "input");
                    builder.AddAttribute(46, "custom");
                    builder.AddAttribute(47, "disabled", _isLoadingInProgress);
                    builder.AddAttribute(48, "id", "customFromDatetime");
                    builder.AddAttribute(49, "placeholder", "dd-MM-yyyy HH:mm");
                    builder.AddAttribute(50, "class", "form-control me-2");
                    builder.AddAttribute(51, "type", "datetime-local");
                    // Formatted in the invariant yyyy-MM-ddTHH:mm:ss form that a datetime-local
                    // input expects; the binder below parses the value back with the same format
                    // and culture.
                    builder.AddAttribute(52, "value", BindConverter.FormatValue(_customFromDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, value => _customFromDateTime = value, _customFromDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    // Tells the renderer that the change event updates the value attribute, so the
                    // binder and the diff agree on the input's current value.
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();

                    builder.OpenElement(55, "label");
                    builder.AddAttribute(56, "class", "my-0 me-2");
                    builder.AddAttribute(57, "for", "customToDatetime");
                    builder.AddContent(58, _localize["To"].Value);
                    builder.CloseElement();

                    builder.OpenElement(60, "input");
                    builder.AddAttribute(61, "custom");
                    builder.AddAttribute(62, "disabled", _isLoadingInProgress);
                    builder.AddAttribute(63, "id", "customToDatetime");
                    builder.AddAttribute(64, "placeholder", "dd-MM-yyyy HH:mm");
                    builder.AddAttribute(65, "class", "form-control me-2");
                    builder.AddAttribute(66, "type", "datetime-local");
                    builder.AddAttribute(67, "value", BindConverter.FormatValue(_customToDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    builder.AddAttribute(68, "onchange", EventCallback.Factory.CreateBinder(this, value => _customToDateTime = value, _customToDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();

                    // The apply button runs a full reset, so the whole custom window is fetched
                    // again and all charts are rebuilt.
                    builder.OpenElement(70, "button");
                    builder.AddAttribute(71, "class", "text-nowrap btn btn-primary");
                    builder.AddAttribute(72, "disabled", _isLoadingInProgress);
                    builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnApplyAbsoluteTimeRangeButtonClicked));
                    builder.AddAttribute(74, "title", _localize["Apply time range"].Value);
                    builder.OpenElement(75, "i");
                    builder.AddContent(76, _localize["Apply time range"].Value);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    // For a preset range, refreshing keeps the charts and only fetches records
                    // newer than those already loaded.
                    builder.OpenElement(77, "button");
                    builder.AddAttribute(78, "class", "text-nowrap btn border-0");
                    builder.AddAttribute(79, "disabled", _isLoadingInProgress);
                    builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRefreshButtonClicked));
                    builder.AddAttribute(81, "title", _localize["Refresh data for the chosen date and time range"].Value);
                    builder.AddMarkupContent(82, "<i class=\"fas fa-sync\"></i>");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(84, "div");
                builder.AddAttribute(85, "class", "card-tools ms-auto d-flex flex-row align-items-center");
                builder.OpenElement(86, "label");
                builder.AddAttribute(87, "class", "text-nowrap my-0 me-2");
                builder.AddContent(88, GetAdvancedDescription());
                builder.CloseElement();
                builder.OpenElement(90, "input");
                builder.AddAttribute(91, "type", "checkbox");
                builder.AddAttribute(92, "disabled", _isLoadingInProgress);
                builder.AddAttribute(93, "checked", _isAdvancedDisplayEnabled);
                builder.AddAttribute(94, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnAdvancedDisplayModeChanged));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            // CHARTS
            builder.OpenElement(95, "div");
            // The card body gets a fixed height only in extended mode.
            builder.AddAttribute(96, "class", "card-body m-0 p-0");
            builder.AddAttribute(97, "style", _isExtanded ? "height:450px;" : "");
            // Null means a load is pending at start or after a reset. An empty dictionary means
            // the load returned no serie with records and shows the no-data message.
            if (!AreTraceChartsIntiated())
            {
                builder.OpenComponent<SpinnerComponent>(98);
                builder.CloseComponent();
            }
            else if (_itemId2TraceCharts.Any())
            {
                if (_isAdvancedDisplayEnabled)
                {
                    foreach (TraceChart chart in _itemId2TraceCharts.Values)
                    {
                        builder.OpenComponent<ApexChart<IRecordVM>>(99);
                        builder.AddComponentParameter(100, "Options", chart.ApexChartOptions);
                        builder.AddComponentParameter(101, "XAxisType", (XAxisType?)XAxisType.Datetime);
                        builder.AddComponentParameter(102, "Width", "100%");
                        // In extended mode, per-item charts are 350 high against 450 for the
                        // grouped chart.
                        builder.AddComponentParameter(103, "Height", _isExtanded ? 350 : 225);
                        builder.AddComponentParameter(104, "Title", chart.Title);
                        builder.AddComponentParameter(105, "OnZoomed", EventCallback.Factory.Create<ZoomedData<IRecordVM>>(this, OnChartZoomed));
                        builder.AddAttribute(106, "ChildContent", (RenderFragment)(seriesBuilder =>
                        {
                            // Non-aggregated charts draw each grouped serie plus its transition
                            // series; aggregated charts draw their precomputed Records as a single
                            // line.
                            if (!chart.IsDataAggregated)
                            {
                                foreach (IRecordSerieVM recordSerieVM in chart.Series)
                                {
                                    // BuildPointSeries uses its base number and the six following
                                    // ones, so bases 107, 114 and 121 here and 136 below never
                                    // overlap.
                                    BuildPointSeries(seriesBuilder, 107, recordSerieVM.Description, recordSerieVM.Datas, recordSerieVM.ChartColor, 0);
                                }
                                foreach (IRecordSerieVM transitionSerieVM in chart.TransitionSeries)
                                {
                                    // Transition series are drawn with a dash space of 5 and with
                                    // 70 appended to the serie's colour string.
                                    BuildPointSeries(seriesBuilder, 114, transitionSerieVM.Description, transitionSerieVM.Datas, transitionSerieVM.ChartColor + "70", 5);
                                }
                            }
                            else
                            {
                                BuildPointSeries(seriesBuilder, 121, chart.Title, chart.Records, chart.ChartColor, 0);
                            }
                        }));
                        // Replaces the placeholder ApexChart created in AddNewChartAsync with the
                        // rendered instance, so UpdateDisplayAsync works on the live chart.
                        builder.AddComponentReferenceCapture(128, reference => chart.ApexChart = (ApexChart<IRecordVM>)reference);
                        builder.CloseComponent();
                    }
                }
                else
                {
                    builder.OpenComponent<ApexChart<IRecordVM>>(129);
                    builder.AddComponentParameter(130, "Options", _groupedApexChartOptions);
                    builder.AddComponentParameter(131, "XAxisType", (XAxisType?)XAxisType.Datetime);
                    builder.AddComponentParameter(132, "Width", "100%");
                    builder.AddComponentParameter(133, "Height", _isExtanded ? 450 : 225);
                    builder.AddComponentParameter(134, "OnZoomed", EventCallback.Factory.Create<ZoomedData<IRecordVM>>(this, OnChartZoomed));
                    builder.AddAttribute(135, "ChildContent", (RenderFragment)(seriesBuilder =>
                    {
                        // Grouped mode draws each chart's Records as one line, all sharing one
                        // y-axis.
                        foreach (TraceChart chart in _itemId2TraceCharts.Values)
                        {
                            BuildPointSeries(seriesBuilder, 136, chart.Title, chart.Records, chart.ChartColor, 0);
                        }
                    }));
                    builder.AddComponentReferenceCapture(143, reference => _groupedApexChart = (ApexChart<IRecordVM>)reference);
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenElement(144, "div");
                builder.AddAttribute(145, "class", "p-3");
                builder.OpenElement(146, "h4");
                builder.AddContent(147, _localize["No data to display"].Value);
                builder.CloseElement();
                builder.OpenElement(149, "p");
                builder.AddContent(150, GetNoDataDescription());
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();

            // The subclass detail fragment is rendered inside the outer div, after the card.
            builder.AddContent(152, GetDetailedDataPresentation());
            builder.CloseElement();
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Adds one line series. Points are placed at the record's UTC time converted to local time
        /// in Unix milliseconds, the same local basis as the x-axis bounds taken from the window.
        /// </summary>
        private static void BuildPointSeries(RenderTreeBuilder builder, int sequence, string name, IEnumerable<IRecordVM> items, string color, int dashSpace)
        {
            builder.OpenComponent<ApexPointSeries<IRecordVM>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Name", name);
            builder.AddComponentParameter(sequence + 2, "Items", items);
            builder.AddComponentParameter(sequence + 3, "SeriesType", SeriesType.Line);
            builder.AddComponentParameter(sequence + 4, "XValue", new Func<IRecordVM, object>(record => record.DateTime_Utc.ToLocalTime().ToUnixTimeMilliseconds()));
            builder.AddComponentParameter(sequence + 5, "YValue", new Func<IRecordVM, decimal?>(record => record.Value));
            builder.AddComponentParameter(sequence + 6, "Stroke", new SeriesStroke { Color = color, Width = 2, DashSpace = dashSpace });
            builder.CloseComponent();
        }

        /// <summary>
        /// Incremental refresh: the window end moves to now, and each item's request starts at its
        /// newest loaded record.
        /// </summary>
        private async Task OnRefreshButtonClicked()
        {
            await RefreshRecordsAsync();
        }

        private async Task OnApplyAbsoluteTimeRangeButtonClicked()
        {
            await ResetRecordsAsync();
        }

        /// <summary>
        /// The option value is the enum's integer as a string. Choosing Custom seeds the custom
        /// inputs with the window currently shown before the full reset.
        /// </summary>
        private async Task OnTraceScaleSelected(ChangeEventArgs e)
        {
            _chartDateTimeRange = (EChartDateTimeRange) int.Parse((string) e.Value);
            if (_chartDateTimeRange == EChartDateTimeRange.Custom)
            {
                _customFromDateTime = _fromDateTime;
                _customToDateTime = _toDateTime;
            }
            await ResetRecordsAsync();
        }

        /// <summary>
        /// Only switches the layout. The loaded charts are reused and no data is requested.
        /// </summary>
        private async Task OnAdvancedDisplayModeChanged()
        {
            _isAdvancedDisplayEnabled = !_isAdvancedDisplayEnabled;
            StateHasChanged();
        }

        private void OnChartZoomed(ZoomedData<IRecordVM> zoomedData)
        {
            _isZoomed = true;
        }

        /// <summary>
        /// With mustReloadAllData true, every involved item's new-from date is set to null so the
        /// next load requests the full window. For a preset whose value is 60, at 10:00 local time
        /// the window becomes 09:00 to 10:00.
        /// </summary>
        private void UpdateDateTimeFields(bool mustReloadAllData)
        {
            if (mustReloadAllData)
            {
                foreach (TraceInvolvedItem involvedItem in _itemId2InvolvedItems.Values)
                {
                    _itemFormattedId2NewFromDateTimes[GetProductItemFormattedId(involvedItem.ProductItemType, involvedItem.ProductItemId)] = null;
                }
            }
            // Custom windows are copied exactly as entered.
            if(_chartDateTimeRange == EChartDateTimeRange.Custom)
            {
                _fromDateTime = _customFromDateTime;
                _toDateTime = _customToDateTime;
            }
            else
            {
                _toDateTime = DateTime.Now;
                _fromDateTime = _toDateTime.AddMinutes(-(int)_chartDateTimeRange);
            }
        }

        /// <summary>
        /// Rebuilds the item map from scratch, from the parameter list when given and otherwise
        /// from the subclass's items for each selected product. Duplicate keys keep the first item,
        /// and any failure leaves the map empty, which leads to the no-data message.
        /// </summary>
        private async Task UpdateInvolvedItemsAsync()
        {
            try
            {
                _itemId2InvolvedItems.Clear();
                if (TraceInvolvedItems != null)
                {
                    foreach (TraceInvolvedItem involvedItem in TraceInvolvedItems)
                    {
                        _itemId2InvolvedItems.TryAdd(GetProductItemFormattedId(involvedItem.ProductItemType, involvedItem.ProductItemId), involvedItem);
                    }
                }
                else
                {
                    List<string> selectedProductIds = (await _localStoreService.GetFormattedSelectedProductIdsAsync()).ToList();
                    foreach (string productId in selectedProductIds)
                    {
                        List<TraceInvolvedItem> involvedItems = await GetTraceInvolvedItemsAsync(productId);
                        foreach (TraceInvolvedItem involvedItem in involvedItems)
                        {
                            _itemId2InvolvedItems.TryAdd(GetProductItemFormattedId(involvedItem.ProductItemType, involvedItem.ProductItemId), involvedItem);
                        }
                    }
                }
            }
            catch (Exception)
            {
                _itemId2InvolvedItems.Clear();
            }
        }

        /// <summary>
        /// Full reload: it clears every new-from date and drops the charts so AddNewChartAsync
        /// rebuilds them with fresh options. Any render before the load finishes shows the spinner.
        /// </summary>
        private async Task ResetRecordsAsync()
        {
            UpdateDateTimeFields(true);
            _itemId2TraceCharts = null;
            await RefreshRecordsAsync();
        }

        /// <summary>
        /// Even when the load throws, _isLoadingInProgress is cleared and a render is requested;
        /// the exception still reaches the caller.
        /// </summary>
        private async Task RefreshRecordsAsync()
        {
            // A new load drops the zoom state so the axes follow the new window.
            _isZoomed = false;
            try
            {
                await LoadRecordsAsync();
            }
            finally
            {
                _isLoadingInProgress = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Example with a preset whose value is 15: a first load at 10:00 requests 09:45 to 10:01
        /// and stores the newest record at 09:59:30. A refresh at 10:05 then requests 09:59:30 to
        /// 10:06, merges the new records and trims those before 09:50.
        /// </summary>
        private async Task LoadRecordsAsync()
        {
            _isLoadingInProgress = true;
            // Move the window end to now for preset ranges before building the requests.
            UpdateDateTimeFields(false);
            
            // One request per involved item; an item without a stored new-from date starts at the
            // window start.
            IEnumerable<IRecordSerieVM> recordSerieVMs = await LoadRecordSerieVMsAsync(_itemId2InvolvedItems.Values.Select(involvedItem => {
                TraceInvolvedItemRecordRequest request = new TraceInvolvedItemRecordRequest { TraceInvolvedItem = involvedItem };
                DateTime? newFromDateTime = _itemFormattedId2NewFromDateTimes.GetValueOrDefault(GetProductItemFormattedId(involvedItem.ProductItemType, involvedItem.ProductItemId));
                request.DateFrom = (newFromDateTime.HasValue ? newFromDateTime.Value : _fromDateTime).ToUniversalTime();
                request.DateTo = _toDateTime.AddMinutes(1).ToUniversalTime(); // REMINDER: FOR THE MOMENT WE TAKE A MINUTE OFFSET AS A REFRESH INTEVAL
                return request;
            }).ToList());

            // UPDATE CURRENT FROM DATE TIME
            foreach (IRecordSerieVM recordSerieVM in recordSerieVMs)
            {
                // Only series with records advance their item's new-from date, so an item with no
                // new data keeps its previous start on the next request.
                if (recordSerieVM.Datas.Any())
                {
                    _itemFormattedId2NewFromDateTimes[GetProductItemFormattedId(recordSerieVM.ProductItemType, recordSerieVM.ProductItemId)] = recordSerieVM.Datas.OrderBy(record => record.DateTime_Utc).Last().DateTime_Utc.ToLocalTime();
                }
            }

            // Existing charts get the new records merged in. A serie whose item has no chart yet,
            // such as one that had no records before, gets a new chart.
            if (_itemId2TraceCharts != null)
            {
                foreach (IRecordSerieVM recordSerieVM in recordSerieVMs)
                {
                    // Charts are keyed like the involved items and new-from dates, by the
                    // type-plus-id formatted key.
                    if (_itemId2TraceCharts.ContainsKey(GetProductItemFormattedId(recordSerieVM.ProductItemType, recordSerieVM.ProductItemId)))
                    {
                        await UpdateChartAsync(_itemId2TraceCharts[GetProductItemFormattedId(recordSerieVM.ProductItemType, recordSerieVM.ProductItemId)], recordSerieVM);
                    }
                    else
                    {
                        await AddNewChartAsync(recordSerieVM);
                    }
                }

                // TO AVOID COMPUTE AND SORT RECORDS FOR RENDER FOR EACH RECORD ADD WE INIT THEM HERE
                foreach (TraceChart chart in _itemId2TraceCharts.Values)
                {
                    foreach (IRecordSerieVM recordSerieVM in chart.Series)
                    {
                        // REMOVE ALL RECORDS BEFORE REQUIRE FROM DATE 
                        recordSerieVM.Datas.RemoveAll(record => record.DateTime_Utc < _fromDateTime.ToUniversalTime());
                    }
                    // The derived data is recomputed after trimming, because UpdateChartAsync ran
                    // these steps before the old records were removed.
                    chart.DeductTransitionSeries();
                    chart.DeductRecords();
                    chart.DeductMinimimMaximum();
                }
            }
            else
            {
                // First load after a reset or at start; only series with records produce charts.
                _itemId2TraceCharts = new();
                foreach (IRecordSerieVM recordSerieVM in recordSerieVMs)
                {
                    await AddNewChartAsync(recordSerieVM);
                }
            }

            // Recomputed after the awaits so that, for presets, the axis bounds use the time after
            // loading; the trimming above used the earlier window start.
            UpdateDateTimeFields(false);
            _isLoadingInProgress = false;
        }

        /// <summary>
        /// For each chart: clear the annotations and refresh, let the subclass add threshold
        /// annotations, then write the window and y-range into the options and refresh again.
        /// </summary>
        private async Task UpdateDisplayAsync()
        {
            if (_itemId2TraceCharts != null && _itemId2TraceCharts.Any())
            {
                if (_isAdvancedDisplayEnabled)
                {
                    foreach (TraceChart chart in _itemId2TraceCharts.Values)
                    {
                        await ClearApexChartOptions(chart.ApexChart);
                        await AddApexChartThresholdAnnotationsAsync(chart.ApexChart);
                        await UpdateApexChartAsync(chart.ApexChart, chart.ApexChartOptions, chart.MinimumValue, chart.MaximumValue);
                    }
                }
                else
                {
                    await ClearApexChartOptions(_groupedApexChart);
                    await AddApexChartThresholdAnnotationsAsync(_groupedApexChart);
                    // The grouped y-range spans all charts: minimums 2 and -1 with maximums 8 and
                    // 5 give a range of -1 to 8.
                    decimal minYaxis = _itemId2TraceCharts.Values.Select(x => x.MinimumValue).Min();
                    decimal maxYaxis = _itemId2TraceCharts.Values.Select(x => x.MaximumValue).Max();
                    await UpdateApexChartAsync(_groupedApexChart, _groupedApexChartOptions, minYaxis, maxYaxis);
                }
            }
            
        }

        /// <summary>
        /// A serie without records is ignored, so no chart is created for it.
        /// </summary>
        private async Task AddNewChartAsync(IRecordSerieVM recordSerie)
        {
            if (recordSerie.Datas.Any())
            {
                // CREATE THE NAME OF THE SERIE WITH PRODUCT NAME EVEN IF IT s ONLY "Lecteur"
                ProductDTO productDTO = (await _productService.GetFilteredItemsAsync(product => product.Id == recordSerie.ProductId)).FirstOrDefault();
                // Title example: hostname A, description B and item description C give "A (B) -
                // C", plus " - Aggregated view" for aggregated data. Without a product hostname,
                // the product id is used instead.
                string traceName = recordSerie.ProductId;
                if (productDTO != null && !string.IsNullOrEmpty(productDTO.Hostname))
                {
                    traceName = productDTO.Hostname;
                    if (productDTO.Description != "User-definable")
                    {
                        traceName += $" ({productDTO.Description})";
                    }
                }
                TraceInvolvedItem? involvedItem = _itemId2InvolvedItems.Values.FirstOrDefault(item => item.ProductItemId == recordSerie.ProductItemId && item.ProductItemType == recordSerie.ProductItemType);
                if (involvedItem != null && !string.IsNullOrEmpty(involvedItem.ProductItemDescription))
                {
                    traceName += $" - {involvedItem.ProductItemDescription}";
                }
                if (recordSerie.IsDataAggregated)
                {
                    traceName += $" - Aggregated view";
                }

                TraceChart traceChart = new TraceChart { ProductId = recordSerie.ProductId, ItemId = recordSerie.ProductItemId, ChartColor = recordSerie.ChartColor, Title = traceName, IsDataAggregated = recordSerie.IsDataAggregated};
                // Subclasses with an advanced presentation get the serie split into one serie per
                // serie identifier; otherwise the whole serie is kept as one.
                if (DoesTraceHaveAdvancedPresentation())
                {
                    traceChart.Series = recordSerie.GetSeriesGroupedBySerieIdentifier();
                }
                else
                {
                    traceChart.Series = new List<IRecordSerieVM> { recordSerie };
                }

                // ORDERING RECORDS AND COMPUTING TRANSITION AND MIN/MAX VALUES TO SKIP THIS ACTION DURING RENDERING PROCESS
                traceChart.DeductTransitionSeries();
                traceChart.DeductRecords();
                traceChart.DeductMinimimMaximum();
                // Placeholder until the reference capture in BuildRenderTree assigns the rendered
                // chart.
                traceChart.ApexChart = new ApexChart<IRecordVM>();
                // Only a chart added while the dictionary is empty gets the selection and zoom
                // tools, and all per-item charts share one group name. The window and legend
                // setting in force at this moment are baked into the options.
                traceChart.ApexChartOptions = BuildAndGetApexChartOptions(string.Format(ADVANCED_CHART_GOUP_NAME_FORMAT, GetTraceName()), !_itemId2TraceCharts.Any(), traceChart.MinimumValue, traceChart.MaximumValue);

                _itemId2TraceCharts[GetProductItemFormattedId(recordSerie.ProductItemType, recordSerie.ProductItemId)] = traceChart;                
            }
        }

        /// <summary>
        /// Appends new records to the chart's existing series; the caller trims old records
        /// afterwards.
        /// </summary>
        private async Task UpdateChartAsync(TraceChart chart, IRecordSerieVM recordSerie)
        {
            // ADD ONLY IF WE HAVE THE NEW DATAS
            if (recordSerie.Datas.Any())
            {
                if (DoesTraceHaveAdvancedPresentation())
                {
                    // IF THE FIRST DATAS OF THE SERIES MATCHE WITH THE LAST ADD THEM IN THE LAST
                    List<IRecordSerieVM> recordSeriesToAdd = recordSerie.GetSeriesGroupedBySerieIdentifier();
                    IRecordSerieVM firstRecordSerieToAdd = recordSeriesToAdd.FirstOrDefault();
                    IRecordSerieVM lastChartRecordSerie = chart.Series.LastOrDefault();
                    // If the first new group has the same identifier as the last existing group,
                    // its records are appended to that group rather than starting a new serie.
                    if (firstRecordSerieToAdd is not null &&
                        lastChartRecordSerie is not null && lastChartRecordSerie.Datas.Any() &&
                        lastChartRecordSerie.Datas.Any() && firstRecordSerieToAdd.Datas.First().SerieIdentifier == lastChartRecordSerie.Datas.First().SerieIdentifier)
                    {
                        lastChartRecordSerie.Datas.AddRange(firstRecordSerieToAdd.Datas);
                        recordSeriesToAdd.RemoveAt(0);
                    }
                    chart.Series.AddRange(recordSeriesToAdd);
                }
                else
                {
                    // Without the advanced presentation the chart holds a single serie, which
                    // receives all the new records.
                    IRecordSerieVM chartRecordSerie = chart.Series.LastOrDefault();
                    if (chartRecordSerie != null)
                    {
                        chartRecordSerie.Datas.AddRange(recordSerie.Datas);
                    }
                }

                // ORDERING RECORDS AND COMPUTING TRANSITION AND MIN/MAX VALUES TO SKIP THIS ACTION DURING RENDERING PROCESS
                chart.DeductTransitionSeries();
                chart.DeductRecords();
                chart.DeductMinimimMaximum();
            }
        }

        /// <summary>
        /// A nice scale is forced only when the subclass asks for an automatic tick amount.
        /// </summary>
        private bool GetTraceYAxisForceNiceScale()
        {
            return GetTraceTickAmount() == TraceConstants.TICK_AMOUNT_AUTOMATIC_VALUE;
        }

        /// <summary>
        /// The y-axis settings come from the subclass hooks and the x-axis starts at the current
        /// window. The legend is shown only if grouped display is active when the options are
        /// built; later toggles don't rebuild it.
        /// </summary>
        private ApexChartOptions<IRecordVM> BuildAndGetApexChartOptions(string groupName, bool withToolbarSelectionZoomTools, decimal minYaxis, decimal maxYaxis)
        {
            ApexChartOptions <IRecordVM> chartOptions = new ApexChartOptions<IRecordVM>
            {
                Chart = new Chart
                {
                    Group = groupName
                },
                Legend = new Legend
                {
                    Show = !_isAdvancedDisplayEnabled,
                    Position = LegendPosition.Bottom,
                    HorizontalAlign = Align.Center
                },
                Yaxis = new List<YAxis>
                {
                    new YAxis
                    {
                        Min = minYaxis,
                        Max = maxYaxis,
                        TickAmount = GetTraceTickAmount(),
                        ForceNiceScale = GetTraceYAxisForceNiceScale(),
                        Labels = GetTraceYAxisLabels(),
                        Title = new AxisTitle { Text = GetTraceYAxisTitle() }
                    }
                },
                Xaxis = new XAxis
                {
                    Min = _fromDateTime.ToUnixTimeMilliseconds(),
                    Max = _toDateTime.ToUnixTimeMilliseconds()
                },
                Tooltip = new Tooltip
                {
                    X = new TooltipX { Format = "dd/MM/yy HH:mm:ss" },
                    Y = new TooltipY { Formatter = GetTraceTooltipFormatter() }
                }
            };
            // Download stays available in every case; the selection, zoom, pan and reset tools
            // follow withToolbarSelectionZoomTools.
            chartOptions.Chart.Toolbar = new Toolbar
            {
                Show = true,
                Tools = new ApexCharts.Tools
                {
                    // TO DOWNLOAD AS PNG/SVG/CSV
                    Download = true,
                    // TO AUTORIZE TO FIELD SELECTION INTO CHART
                    Selection = withToolbarSelectionZoomTools,
                    // TO AUTORIZE TO ZOOM FEATURES INTO CHART
                    Zoom = withToolbarSelectionZoomTools,
                    Zoomin = withToolbarSelectionZoomTools,
                    Zoomout = withToolbarSelectionZoomTools,
                    // TO AUTORIZE TO MOVE INTO CHART
                    Pan = withToolbarSelectionZoomTools,
                    // TO AUTORIZE TO RESET CHART ON NEW FIELD SELECTION
                    Reset = withToolbarSelectionZoomTools
                }
            };
            chartOptions.Stroke = GetTraceStroke();
            return chartOptions;
        }

        /// <summary>
        /// Mutates the options object the chart was rendered with, then asks the chart to reapply
        /// it.
        /// </summary>
        private async Task UpdateApexChartAsync(ApexChart<IRecordVM> apexChart, ApexChartOptions<IRecordVM> apexChartOptions, decimal minYaxis, decimal maxYaxis)
        {
            UpdateApexChartOptions(apexChartOptions, minYaxis, maxYaxis);
            await RefreshApexChartAsync(apexChart);
        }

        /// <summary>
        /// Removes all annotations before AddApexChartThresholdAnnotationsAsync adds them again, so
        /// repeated display updates don't stack them. Failures are logged and ignored.
        /// </summary>
        private async Task ClearApexChartOptions(ApexChart<IRecordVM> apexChart)
        {
            if (apexChart != null && apexChart.Series.Count > 0)
            {
                try
                {
                    await apexChart.ClearAnnotationsAsync();
                    await RefreshApexChartAsync(apexChart);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception during clearing chart annotations error is : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Only the first y-axis is updated. An exception is logged, and the caller still refreshes
        /// the chart.
        /// </summary>
        private void UpdateApexChartOptions(ApexChartOptions<IRecordVM> apexChartOptions, decimal minYaxis, decimal maxYaxis)
        {
            try
            {
                YAxis yAxis = apexChartOptions.Yaxis.First();
                yAxis.Min = minYaxis;
                yAxis.Max = maxYaxis;
                apexChartOptions.Xaxis.Min = _fromDateTime.ToUnixTimeMilliseconds();
                apexChartOptions.Xaxis.Max = _toDateTime.ToUnixTimeMilliseconds();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during updating chart options error is : " + ex.Message);
            }
        }

        /// <summary>
        /// Skipped for a null reference or a chart with no series; errors from the update call are
        /// only logged.
        /// </summary>
        private async Task RefreshApexChartAsync(ApexChart<IRecordVM> apexChart)
        {
            if (apexChart != null && apexChart.Series.Count > 0)
            {
                try
                {
                    await apexChart?.UpdateOptionsAsync(false, false, false, null);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception during refreshing chart error is : " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Needed to display chart and just one
        /// </summary>
        /// <returns></returns>
        protected bool AreTraceChartsIntiated()
        {
            // Null marks the time between a reset and the end of its first load; an empty
            // dictionary still counts as initiated.
            return _itemId2TraceCharts != null;
        }

        /// <summary>
        /// Hook called on every display update right after the annotations are cleared; the default
        /// adds none.
        /// </summary>
        protected virtual async Task AddApexChartThresholdAnnotationsAsync(ApexChart<IRecordVM> apexChart)
        {
            await Task.CompletedTask;
        }

        protected virtual async Task AddApexChartAdvancedAnnotationsAsync(TraceChart chart)
        {
            await Task.CompletedTask;
        }

        /// <summary>
        /// The default detail presentation is an empty paragraph.
        /// </summary>
        protected virtual RenderFragment GetDetailedDataPresentation()
        {
            return builder =>
            {
                builder.OpenElement(0, "p");
                builder.CloseElement();
            };
        }

        protected virtual YAxisLabels GetTraceYAxisLabels()
        {
            return new YAxisLabels();
        }

        protected virtual Stroke GetTraceStroke()
        {
            // Smooth curves by default.
            return new ApexCharts.Stroke { Curve =  Curve.Smooth};
        }

        protected virtual string GetAdvancedDescription()
        {
            // Label text shown next to the advanced display checkbox.
            return _localize["Individual trace"];
        }

        /// <summary>
        /// Subclasses returning true get their series split and merged per serie identifier in
        /// AddNewChartAsync and UpdateChartAsync.
        /// </summary>
        protected virtual bool DoesTraceHaveAdvancedPresentation()
        {
            return false;
        }

        /// <summary>
        /// Get the current list of displayed TraceInvolvedItem
        /// </summary>
        /// <returns>List of TraceInvolvedItem</returns>
        protected List<TraceInvolvedItem> GetCurrentTraceInvolvedItemsAsync()
        {
            // Returns a new list of the map's current values.
            return _itemId2InvolvedItems.Values.ToList();
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Key shared by all three item dictionaries: the enum member name, an underscore and the
        /// id, so equal ids of different item types stay separate.
        /// </summary>
        private static string GetProductItemFormattedId(EProductItemType productItemType, int productItemId)
        {
            return $"{productItemType}_{productItemId}";
        }

        #endregion

    }
}
