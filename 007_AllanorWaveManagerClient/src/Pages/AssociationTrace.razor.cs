/*
 * Shows a trace page for one function: a line chart of its recorded values over a time window, and
 * a table of the clients currently associated with it. After initialization, two
 * System.Timers.Timer instances drive the page. One rebuilds the association list every two
 * seconds; the other reloads records at the configured data-collection interval. Record loading is
 * incremental: LoadRecordsAsync fetches only records newer than the last one seen, appends them,
 * and drops those older than the window start. The record timer is stopped before each load and
 * restarted through OnAfterRenderAsync and UpdateDisplayAsync, so a new load is scheduled only
 * after the previous result has rendered, and only while live.
 */
using ApexCharts;

using Blazored.LocalStorage;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using System.Globalization;
using System.Timers;

using Allanor.WaveManager.Client.Components.CurrentAssociationComponents;
using Allanor.WaveManager.Client.Components.CurrentAssociationComponents.ViewModels;
using Allanor.WaveManager.Client.Components.ProductViewComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Pages;

/// <summary>
/// ProductId is passed only to the product summary card; FunctionId selects the function whose
/// records and associations are loaded.
/// </summary>
[Route("/AssociationTrace/{ProductId}/{FunctionId:int}")]
public class AssociationTracePage : WMComponentBase
{

    /// <summary>
    /// Y-axis bounds, editable through the YMin/YMax inputs while paused; both chart-option methods
    /// read them, and their difference divided by 10 gives the tick count (0 to 60 gives 6).
    /// </summary>
    private int _minYaxis = 0;
    private int _maxYaxis = 60;

    /// <summary>
    /// Supplies DataCollectionInterval_S, which sets the record timer's period.
    /// </summary>
    private OperationalSettingDTO _currentOperationalSettingDTO;
    /// <summary>
    /// Gives the chart series its name (BSsid) and line colour; null if no function matched
    /// FunctionId, in which case both fall back to empty strings.
    /// </summary>
    private FunctionDTO _functionDTO;
    /// <summary>
    /// Raises Elapsed every two seconds with AutoReset left at its default, rebuilding the
    /// association list; started in OnInitializedAsync and stopped in Dispose.
    /// </summary>
    private System.Timers.Timer _refreshCurrentAssociationsTimer = new();
    /// <summary>
    /// Null until the first association refresh completes; a spinner is shown in its place until
    /// then.
    /// </summary>
    private List<CurrentAssociationVM> _currentAssociationVMs;


    /// <summary>
    /// Used as a one-shot: RefreshRecordsAsync stops it at the start of each load and
    /// UpdateDisplayAsync restarts it after the next render when live.
    /// </summary>
    private System.Timers.Timer _refreshRecordsTimer = new();
    /// <summary>
    /// Null means not loaded yet (spinner shown) or a full reload requested by ResetRecordsAsync;
    /// otherwise it accumulates records incrementally and is handed to the chart series as its
    /// items.
    /// </summary>
    private List<FunctionRecordDTO> _functionRecordDTOs;

    [Parameter]
    public string ProductId { get; set; }

    [Parameter]
    public int FunctionId { get; set; }

    /*******************************************************/
    /* Apex Chart Associations                             */
    /*******************************************************/

    private ApexChart<FunctionRecordDTO> _apexChart;
    /// <summary>
    /// Created once in OnInitializedAsync and then mutated in place by UpdateApexChartOptions
    /// before each chart refresh.
    /// </summary>
    private ApexChartOptions<FunctionRecordDTO> _apexChartOptions;



    /*******************************************************/
    /* Display configuration                               */
    /*******************************************************/


    /// <summary> Live mode      => display data in real time.
    /// <br/>     Not Live mode  => display data between _fromDateTime and _toDateTime. </summary> 
    private bool _isLive;


    /// <summary> RangeDateTimeSelector is used to compute    _fromDateTime and/or    _toDateTime  </summary> 
    private EChartDateTimeRange _rangeDateSelector { get; set; }
    /// <summary>
    /// True while LoadRecordsAsync awaits the service; together with _isLive it disables the date,
    /// range, Go and Y-axis inputs in any render that happens meanwhile.
    /// </summary>
    private bool _isLoadingInProgress;
    /// <summary>
    /// Set by OnChartZoomed so the next OnAfterRenderAsync skips UpdateDisplayAsync, which would
    /// otherwise overwrite the user's zoom with the stored x-axis bounds.
    /// </summary>
    private bool _isZoomed;

    /// <summary> begin date for which the data has been loaded. Begin datetime and end datetime can be auto adjusted in accordance with _rangeDateSelector @see _fromDateTime </summary> 
    private DateTime _fromDateTime;

    /// <summary> end date for which the data has been loaded. Begin datetime and end datetime can be auto adjusted in accordance with _rangeDateSelector @see _toDateTime </summary> 
    private DateTime _toDateTime;


    /// <summary>
    /// Local time of the newest record loaded so far; when set, LoadRecordsAsync requests only from
    /// this point instead of from _fromDateTime. UpdateDateTimeFields(true) clears it to force a
    /// full reload.
    /// </summary>
    private DateTime? _newFromDateTime;



    /*******************************************************/
    /* Services injections                                 */
    /*******************************************************/

    [Inject]
    private IStringLocalizer<AssociationTracePage> _localize { get; set; }

    [Inject]
    private ProductService _productService { get; set; }

    [Inject]
    private ElementService _elementService { get; set; }

    [Inject]
    private FunctionService _functionService { get; set; }

    [Inject] 
    private FunctionRecordService _functionRecordService { get; set; }

    [Inject] 
    private OperationalSettingService _operationalSettingService { get; set; }

    /// <summary>
    /// Publishes the close-product-detail signal before the base initialization runs.
    /// </summary>
    protected override void OnInitialized() {
        _signalManager.PublishWebAssemblySignal<CloseProductDetailRequestedWebAssemblySignal>(new CloseProductDetailRequestedWebAssemblySignal());

        base.OnInitialized();
    }

    

    protected override async Task OnInitializedAsync()
    {

        // Settings and the function are loaded first, because the record timer interval and the
        // chart series both depend on them.
        _currentOperationalSettingDTO = await _operationalSettingService.GetCurrentItemAsync();

        var funcs = await _functionService.GetFilteredItemsAsync(function => function.Id == FunctionId);
        _functionDTO = funcs.FirstOrDefault();

        /*******************************************************/
        /* Display configuration                               */
        /*******************************************************/

        _isLive = true; //by default display is live.
        // Window length; UpdateDateTimeFields casts it to int and uses that number as minutes.
        _rangeDateSelector = EChartDateTimeRange.Next15Minutes;

        /*******************************************************/
        /* Apex Chart Associations                             */
        /*******************************************************/

        _apexChartOptions = BuildAndGetApexChartOptions();
       


        // The timer raises Elapsed on a thread-pool thread and does not wait for the async handler
        // to finish.
        _refreshCurrentAssociationsTimer.Interval = 2000; //2 seconds interval
        _refreshCurrentAssociationsTimer.Elapsed += async (a, c) => await RefreshCurrentAssociationsAsync();



        // Converts the configured seconds to milliseconds, e.g. 30 s gives 30000. The timer is not
        // started here; a later render starts it through UpdateDisplayAsync once records are
        // loaded.
        _refreshRecordsTimer.Interval = _currentOperationalSettingDTO.DataCollectionInterval_S * 1000;
        _refreshRecordsTimer.Elapsed += async (a, c) => await RefreshRecordsAsync();




        // Associations are loaded once before the timer starts, so the table fills without waiting
        // two seconds.
        await RefreshCurrentAssociationsAsync();
        _refreshCurrentAssociationsTimer?.Start();

        // Full initial load of the live window ending now.
        await ResetRecordsAsync();




    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Skips the first render and the render right after a zoom; every other render, including
        // those caused by the association timer, pushes the current window into the chart and,
        // when live, restarts the record timer.
        if (firstRender == false && _isZoomed == false)
        {
            await UpdateDisplayAsync();
        }

        // Cleared after every render, so only the single render following a zoom is skipped.
        _isZoomed = false;
    }

    /// <summary>
    /// Toggles between live and paused. Pausing stops the record timer and re-renders so the inputs
    /// become enabled; resuming reloads the whole window ending now.
    /// </summary>
    private async Task OnLiveDisplayModeChanged()
    {
        if (_isLive)
        {
            _isLive = false;

            if (_refreshRecordsTimer.Enabled)
            {
                _refreshRecordsTimer.Stop();
            }

            StateHasChanged();
        }
        else
        {
            _isLive = true;
            await ResetRecordsAsync();
        }
    }

    /// <summary>
    /// Reloads from the user-chosen start date: with _isLive false, UpdateDateTimeFields sets the
    /// end to the start plus the selected range.
    /// </summary>
    private async Task OnGoButtonClicked()
    {
        await ResetRecordsAsync();
    }

    /// <summary>
    /// The option value is the enum's int value; the new range is only stored here and takes effect
    /// on the next load, for example via Go.
    /// </summary>
    private async Task OnRangeDateSelected(ChangeEventArgs e)
    {
        _rangeDateSelector = (EChartDateTimeRange)Int32.Parse((string) e.Value);
    }

    /// <summary>
    /// When IsZoomed is false (e.g. a zoom reset), live mode is left unchanged, but _isZoomed is
    /// still set, so the next render skips the chart update.
    /// </summary>
    private void OnChartZoomed(ZoomedData<FunctionRecordDTO> zoomedData)
    {
        _isZoomed = true;
        if (zoomedData.IsZoomed)
        {
            if (_refreshRecordsTimer.Enabled)
            {
                _refreshRecordsTimer.Stop();
            }

            // Zooming in freezes the display so incoming records do not redraw the chart over the
            // zoom.
            _isLive = false;
        }
    }

    /// <summary>
    /// Computes the window. Live: the end is now and the start is range minutes earlier, e.g. an
    /// int value of 15 at 10:30 gives 10:15 to 10:30. Paused: the start is kept and the end is
    /// start plus range. mustReloadAllData clears _newFromDateTime so the next load starts at the
    /// window start.
    /// </summary>
    private void UpdateDateTimeFields(bool mustReloadAllData)
    {
        if (mustReloadAllData)
        {
            _newFromDateTime = null;
        }

        if (_isLive)
        {
            _toDateTime = DateTime.Now;
            _fromDateTime = _toDateTime.AddMinutes(-(int)_rangeDateSelector);
        }
        else
        {
            _toDateTime = _fromDateTime.AddMinutes((int)_rangeDateSelector);
        }
    }

    /// <summary>
    /// Clearing the list makes the page show the spinner and makes LoadRecordsAsync replace the
    /// list rather than append to it.
    /// </summary>
    private async Task ResetRecordsAsync()
    {
        UpdateDateTimeFields(true);
        _functionRecordDTOs = null;
        await RefreshRecordsAsync();
    }

    /// <summary>
    /// Rebuilds the association rows from scratch on each call, sorted by MAC address, pairing each
    /// with the product of the element whose MacAddress matches, or with null.
    /// </summary>
    private async Task RefreshCurrentAssociationsAsync()
    {
        var currentAssocations = await _functionService.GetAllCurrentAssociationsAPI(FunctionId);
        // The new list is assigned before it is filled, so a render during the loop's awaits shows
        // only the rows added so far.
        _currentAssociationVMs = new List<CurrentAssociationVM>();

        foreach (var currentAssocation in currentAssocations.OrderBy(o => o.MACAddress))
        {
            // Converts the signal level to a percentage by adding 100, e.g. -65 dBm becomes 35.
            currentAssocation.SignalPrct = 100 + currentAssocation.Signal_dBm;
            
            ProductDTO functionClientProduct = null;
            // Two lookups per association: element by MAC, then product by that element's
            // ProductId; if no element matches, the product stays null.
            var functionClientElement = (await _elementService.GetFilteredItemsAsync(element => element.MacAddress == currentAssocation.MACAddress)).FirstOrDefault();
            if (functionClientElement is not null)
            {
                functionClientProduct = (await _productService.GetFilteredItemsAsync(product => product.Id == functionClientElement.ProductId)).FirstOrDefault();
            }

            _currentAssociationVMs.Add(new CurrentAssociationVM(currentAssocation, functionClientProduct));
           

        }

        StateHasChanged();
    }

    /// <summary>
    /// Stopping first keeps further ticks from starting another load while this one awaits; the
    /// render requested at the end leads to UpdateDisplayAsync, which restarts the timer in live
    /// mode.
    /// </summary>
    private async Task RefreshRecordsAsync()
    {
        if (_refreshRecordsTimer.Enabled)
        {
            _refreshRecordsTimer.Stop();
        }

        await LoadRecordsAsync();

        StateHasChanged();
    }

    private async Task LoadRecordsAsync()
    {
        _isLoadingInProgress = true;
        // Requests from the newest record already held (or the window start on a full reload) to
        // one minute past the window end, converting local times to UTC.
        var filteredFunctionClientRecords = await _functionRecordService.GetFilteredFunctionRecords(new FilteredFunctionRecordRequestDTO
                                                                                              {
                                                                                                  FunctionId = FunctionId,
                                                                                                  DateFrom   = (_newFromDateTime == null ? _fromDateTime : _newFromDateTime.Value).ToUniversalTime(),
                                                                                                  DateTo     = _toDateTime.AddMinutes(1).ToUniversalTime()
                                                                                              });

        if (filteredFunctionClientRecords.Datas.Any())
        {
            // Remembers the newest record's time, in local time, so the next request continues
            // from there.
            _newFromDateTime = filteredFunctionClientRecords.Datas.OrderBy(record => record.ProductionDateTime_Utc).Last().ProductionDateTime_Utc.ToLocalTime();
        }

        // Incremental case: append the new records, then trim those older than the window start.
        // The trim uses the start from before this load, since the window only advances
        // afterwards.
        if (_functionRecordDTOs != null)
        {
            _functionRecordDTOs.AddRange(filteredFunctionClientRecords.Datas);
            _functionRecordDTOs.RemoveAll(record => record.ProductionDateTime_Utc < _fromDateTime.ToUniversalTime());
        }
        else
        {
            // Full reload: the service's list becomes the page list and is appended to on later
            // loads.
            _functionRecordDTOs = filteredFunctionClientRecords.Datas;
        }

        // Advances the window after loading; in live mode the end moves to now, so the axis set
        // during the next render covers the newly loaded records.
        UpdateDateTimeFields(false);

        _isLoadingInProgress = false;
    }

    /// <summary>
    /// Runs after each non-skipped render. The chart is updated only when records exist, but in
    /// live mode the record timer restarts even while the list is still null.
    /// </summary>
    private async Task UpdateDisplayAsync()
    {
        if (_functionRecordDTOs != null)
        {
            await UpdateApexChartAsync(_apexChart, _apexChartOptions);
        }

        if (_isLive)
        {
            _refreshRecordsTimer.Start();
        }
    }

    /// <summary>
    /// Initial chart options. In OnInitializedAsync this runs before the window is first computed,
    /// so the x-axis bounds hold the default DateTime values until UpdateApexChartOptions replaces
    /// them. The tooltip shows dates as dd/MM/yy HH:mm:ss and values with a " client(s)" suffix
    /// through a JavaScript formatter string.
    /// </summary>
    private ApexChartOptions<FunctionRecordDTO> BuildAndGetApexChartOptions()
    {
        return new ApexChartOptions<FunctionRecordDTO>
               {
                   Legend = new Legend
                            {
                                Position        = LegendPosition.Bottom,
                                HorizontalAlign = Align.Center,
                                
                            },
                   Yaxis = new List<YAxis>
                           {
                               new()
                               {
                                   Min = _minYaxis,
                                   Max = _maxYaxis,
                                   TickAmount = (_maxYaxis - _minYaxis) / 10,
                                   ForceNiceScale = true,
                                   Title = new AxisTitle
                                           {
                                               Text = "dBm"
                                           }
                               }
                           },
                   Xaxis = new XAxis
                           {
                               Min = _fromDateTime.ToUnixTimeMilliseconds(),
                               Max = _toDateTime.ToUnixTimeMilliseconds()
                           },
                   Tooltip = new Tooltip
                             {
                                 X = new TooltipX
                                     {
                                         Format = "dd/MM/yy HH:mm:ss"
                                     },
                                 Y = new TooltipY
                                     {
                                         Formatter = "function (value) { return Number(value).toLocaleString() + ' client(s)';}"
                                     }
                             },
                   Chart =
                   {
                       Toolbar = new Toolbar
                                 {
                                     Show = true,
                                     Tools = new ApexCharts.Tools
                                             {
                                                 Download = true,
                                                 Selection = true,
                                                 Zoom = true,
                                                 Zoomin = true,
                                                 Zoomout = true,
                                                 Pan = true,
                                                 Reset = true
                                             }
                                 }
                   }
               };
    }

    /// <summary>
    /// Applies the current fields to the options object, then asks the chart to re-read it.
    /// </summary>
    private async Task UpdateApexChartAsync(ApexChart<FunctionRecordDTO> apexChart, ApexChartOptions<FunctionRecordDTO> apexChartOptions)
    {
        UpdateApexChartOptions(apexChartOptions);

        await RefreshApexChartAsync(apexChart);
    }

    private void UpdateApexChartOptions(ApexChartOptions<FunctionRecordDTO> apexChartOptions)
    {
        // Rebuilds the y-axis from the current bounds on every update with the title "Clients",
        // replacing the "dBm" title set in the initial options.
        apexChartOptions.Yaxis = new List<YAxis>
                                 {
                                     new()
                                     {
                                         Min = _minYaxis,
                                         Max = _maxYaxis,
                                         TickAmount = (_maxYaxis - _minYaxis) / 10,
                                         ForceNiceScale = true,
                                         Title = new AxisTitle
                                                 {
                                                     Text = "Clients"
                                                 }
                                     }
                                 };

        // Pins the x-axis to the current window, so in live mode the view moves forward with each
        // load.
        apexChartOptions.Xaxis.Min = _fromDateTime.ToUnixTimeMilliseconds();
        apexChartOptions.Xaxis.Max = _toDateTime.ToUnixTimeMilliseconds();
    }

    private async Task RefreshApexChartAsync(ApexChart<FunctionRecordDTO> apexChart)
    {
        
        // Runs only when the chart exists and has series; _apexChart stays null until the chart
        // has rendered, which happens only when records are non-empty.
        if (apexChart?.Series.Count > 0)
        {
            // Any exception from the update is caught and discarded, so it does not reach
            // OnAfterRenderAsync or stop UpdateDisplayAsync from restarting the timer.
            try
            {
                await apexChart?.UpdateOptionsAsync();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Stops both timers and drops the references so no further ticks are scheduled for this page.
    /// </summary>
    public override void Dispose() {
        _refreshCurrentAssociationsTimer?.Stop();
        _refreshCurrentAssociationsTimer = null;

        _refreshRecordsTimer?.Stop();
        _refreshRecordsTimer = null;
        
    }

    /*******************************************************/
    /* Layout                                              */
    /*******************************************************/

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Layout: a heading with the product summary card, then the records card and the
        // associations card, each replaced by a spinner while its data is null.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column fullscreen");
        builder.AddAttribute(2, "style", "width:100%");

        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "my-2 d-flex flex-row align-items-center");
        builder.OpenElement(5, "h1");
        builder.AddAttribute(6, "class", "m-3");
        builder.AddAttribute(7, "style", "font-variant:small-caps");
        builder.AddContent(8, _localize["Associations"].Value);
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "ml-auto mr-2 d-none d-md-block");
        // Hidden on small screens by the d-none d-md-block classes of its container.
        builder.OpenComponent<ProductSumarryCardComponent>(11);
        builder.AddComponentParameter(12, "ProductId", ProductId);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "container-fluid overflow-auto");
        builder.AddAttribute(15, "style", "flex:1 1 auto;");
        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "row");
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "col-12 d-flex flex-column");

        if (_functionRecordDTOs == null)
        {
            builder.OpenComponent<SpinnerComponent>(20);
            builder.CloseComponent();
        }
        else
        {
            // Regions give each helper method its own sequence-number scope, so the helpers can
            // start numbering at 0.
            builder.OpenRegion(21);
            BuildRecordsCard(builder);
            builder.CloseRegion();
        }

        builder.AddMarkupContent(22, "<p></p>");

        if (_currentAssociationVMs == null)
        {
            builder.OpenComponent<SpinnerComponent>(23);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenRegion(24);
            BuildCurrentAssociationsCard(builder);
            builder.CloseRegion();
        }

        builder.AddMarkupContent(25, "<p></p>");

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildRecordsCard(RenderTreeBuilder builder)
    {
        // Inputs are editable only while paused and not loading.
        var isEditionDisabled = _isLive || _isLoadingInProgress;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card mb-0");
        builder.AddAttribute(2, "style", "height:98%");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-header");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-column");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "d-flex flex-row align-items-center");

        // Live / pause toggle
        builder.OpenElement(9, "div");
        // The icon and title show the action a click will take: pause while live, play while
        // paused.
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "btn btn-default mt-2 mr-1");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLiveDisplayModeChanged));
        builder.AddAttribute(13, "title", _localize[_isLive ? "Pause" : "Play"].Value);
        builder.AddMarkupContent(14, _isLive ? "<i class=\"fas fa-pause\"></i>" : "<i class=\"fas fa-play\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(15, "<div style=\"margin-top:16px\">&nbsp&nbsp</div>");

        // Begin datetime
        builder.OpenElement(16, "div");
        builder.OpenElement(17, "input");
        builder.AddAttribute(18, "custom");
        builder.AddAttribute(19, "id", "fromDateTime");
        builder.AddAttribute(20, "disabled", isEditionDisabled);
        builder.AddAttribute(21, "placeholder", "dd-MM-yyyy HH:mm");
        builder.AddAttribute(22, "class", "form-control mt-2 mr-1");
        builder.AddAttribute(23, "type", "datetime-local");
        // Two-way binding of _fromDateTime in the datetime-local format with invariant culture;
        // SetUpdatesAttributeName tells the renderer which attribute the browser updates.
        builder.AddAttribute(24, "value", BindConverter.FormatValue(_fromDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.AddAttribute(25, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => _fromDateTime = value, _fromDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(26, "<div style=\"margin-top:16px\">&nbsp&nbsp</div>");

        // Displayed range
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "d-none d-md-block");
        builder.OpenElement(29, "select");
        builder.AddAttribute(30, "id", "rangevalue");
        // Each option value is the enum's int, matching what OnRangeDateSelected parses back.
        builder.AddAttribute(31, "value", (int)_rangeDateSelector);
        builder.AddAttribute(32, "disabled", isEditionDisabled);
        builder.AddAttribute(33, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnRangeDateSelected));
        builder.AddAttribute(34, "class", "form-control mt-2 mr-1");
        foreach (var range in Enum.GetValues<EChartDateTimeRange>())
        {
            builder.OpenElement(35, "option");
            builder.AddAttribute(36, "value", (int)range);
            builder.AddAttribute(37, "selected", _rangeDateSelector == range);
            // Each label is the localized description of the enum value.
            builder.AddContent(38, _localize[range.GetDescription()].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Go button
        builder.OpenElement(39, "div");
        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "class", "btn btn-default mt-2 mr-1");
        builder.AddAttribute(42, "disabled", isEditionDisabled);
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoButtonClicked));
        builder.AddAttribute(44, "title", _localize["Display records for the selected datetime configuration"].Value);
        builder.AddMarkupContent(45, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"32\" height=\"32\" fill=\"currentColor\" class=\"bi bi-arrow-bar-right\" viewBox=\"0 0 16 16\"><path fill-rule=\"evenodd\" d=\"M6 8a.5.5 0 0 0 .5.5h5.793l-2.147 2.146a.5.5 0 0 0 .708.708l3-3a.5.5 0 0 0 0-.708l-3-3a.5.5 0 0 0-.708.708L12.293 7.5H6.5A.5.5 0 0 0 6 8Zm-2.5 7a.5.5 0 0 1-.5-.5v-13a.5.5 0 0 1 1 0v13a.5.5 0 0 1-.5.5Z\"></path></svg>");
        builder.CloseElement();
        builder.CloseElement();

        // Y axis bounds
        builder.OpenElement(46, "div");
        builder.AddAttribute(47, "class", "ml-auto d-flex flex-row align-items-center");
        builder.AddMarkupContent(48, "<div style=\"margin-top:16px\">&nbspYMin&nbsp</div>");
        builder.OpenElement(49, "input");
        builder.AddAttribute(50, "id", "maxYaxis");
        builder.AddAttribute(51, "class", "form-control mt-2 mr-1");
        builder.AddAttribute(52, "type", "number");
        builder.AddAttribute(53, "max", "128");
        builder.AddAttribute(54, "min", "0");
        builder.AddAttribute(55, "step", "10");
        builder.AddAttribute(56, "Style", "width: 5em;");
        builder.AddAttribute(57, "disabled", isEditionDisabled);
        // Binds _minYaxis; a change re-renders the page, and the following OnAfterRenderAsync
        // applies the new bound to the chart.
        builder.AddAttribute(58, "value", BindConverter.FormatValue(_minYaxis, CultureInfo.InvariantCulture));
        builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _minYaxis = value, _minYaxis, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(60, "<div style=\"margin-top:16px\">&nbspYMax&nbsp</div>");
        builder.OpenElement(61, "input");
        builder.AddAttribute(62, "id", "minYaxis");
        builder.AddAttribute(63, "class", "form-control mt-2 mr-1");
        builder.AddAttribute(64, "type", "number");
        builder.AddAttribute(65, "max", "128");
        builder.AddAttribute(66, "min", "0");
        builder.AddAttribute(67, "step", "10");
        builder.AddAttribute(68, "Style", "width: 5em;");
        builder.AddAttribute(69, "disabled", isEditionDisabled);
        // Binds _maxYaxis the same way as the minimum.
        builder.AddAttribute(70, "value", BindConverter.FormatValue(_maxYaxis, CultureInfo.InvariantCulture));
        builder.AddAttribute(71, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _maxYaxis = value, _maxYaxis, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "card-body");
        builder.AddAttribute(74, "style", "height:100%");

        // When records are loaded but empty, a hint is shown instead of the chart; the chart
        // component, and so _apexChart, exists only when records are present.
        if (_functionRecordDTOs.Any())
        {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "id", "divAssoc");
            builder.AddAttribute(77, "class", "graphcnter");
            builder.AddAttribute(78, "style", "height:100%");
            builder.OpenComponent<ApexChart<FunctionRecordDTO>>(79);
            builder.AddComponentParameter(80, "Options", _apexChartOptions);
            builder.AddComponentParameter(81, "XAxisType", (XAxisType?)XAxisType.Datetime);
            builder.AddComponentParameter(82, "Height", (object)450);
            // Zoom events go to OnChartZoomed, which leaves live mode on zoom-in.
            builder.AddComponentParameter(83, "OnZoomed", EventCallback.Factory.Create<ZoomedData<FunctionRecordDTO>>(this, OnChartZoomed));
            builder.AddAttribute(84, "ChildContent", (RenderFragment)(seriesBuilder =>
            {
                seriesBuilder.OpenComponent<ApexPointSeries<FunctionRecordDTO>>(0);
                seriesBuilder.AddComponentParameter(1, "Name", _functionDTO?.BSsid ?? "");
                // The page's own list instance is passed, so appended records reach the chart on
                // its next refresh.
                seriesBuilder.AddComponentParameter(2, "Items", (IEnumerable<FunctionRecordDTO>)_functionRecordDTOs);
                seriesBuilder.AddComponentParameter(3, "SeriesType", SeriesType.Line);
                // X is the record time converted to local time, then to Unix milliseconds,
                // matching the local-time x-axis bounds.
                seriesBuilder.AddComponentParameter(4, "XValue", new Func<FunctionRecordDTO, object>(record => record.ProductionDateTime_Utc.ToLocalTime().ToUnixTimeMilliseconds()));
                seriesBuilder.AddComponentParameter(5, "YValue", new Func<FunctionRecordDTO, decimal?>(record => (decimal?)record.Value));
                seriesBuilder.AddComponentParameter(6, "Stroke", new SeriesStroke
                                                                 {
                                                                     Color     = _functionDTO?.ChartColor ?? "",
                                                                     Width     = 2,
                                                                     DashSpace = 0
                                                                 });
                seriesBuilder.CloseComponent();
            }));
            // Captures the chart instance that RefreshApexChartAsync updates.
            builder.AddComponentReferenceCapture(85, chart => _apexChart = (ApexChart<FunctionRecordDTO>)chart);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(86, "h4");
            builder.AddContent(87, _localize["No association data to display"].Value);
            builder.CloseElement();
            builder.OpenElement(88, "p");
            builder.AddContent(89, _localize["Please enable wireless info statistics and synchronize router clock with the WaveManager service clock"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildCurrentAssociationsCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card mb-0");
        builder.AddAttribute(2, "style", "height:98%");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "d-flex flex-column");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "card-body");
        builder.AddAttribute(7, "style", "height:100%");

        builder.OpenElement(8, "h3");
        builder.AddContent(9, _localize["List of last connected clients"].Value);
        builder.CloseElement();

        // The grid appears only when there are associations; otherwise a localized message is
        // shown.
        if (_currentAssociationVMs.Any())
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "overflow-auto flex-grow-1");
            builder.OpenComponent<SortingGrid<CurrentAssociationVM>>(12);
            builder.AddComponentParameter(13, "Items", _currentAssociationVMs);
            builder.AddComponentParameter(15, "CssTableClass", "table-sm-sm table-sm-nowrap");
            builder.AddComponentParameter(17, "IsPagingEnabled", false);
            // Each row renders through CurrentAssociationLineComponent with its view model.
            builder.AddComponentParameter(18, "SortingGridRowRender", (RenderFragment<CurrentAssociationVM>)(association => rowBuilder =>
            {
                rowBuilder.OpenComponent<CurrentAssociationLineComponent>(0);
                rowBuilder.AddComponentParameter(1, "CurrentAssociationVM", association);
                rowBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(19, "div");
            builder.AddContent(20, _localize["Currently no associations to display."].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
