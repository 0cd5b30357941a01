/*
 * Renders one dashboard card that holds an ApexCharts chart, while concrete subclasses supply the
 * data, the title and the series name. Subclasses fill the shared _chartItems list and _total in
 * RefreshChartItemsAsync and clear _areLastReceivedDataDisplayed. OnParametersSet rebuilds the
 * chart options and clears _areLastApexOptionsUsed. After each render, OnAfterRenderAsync pushes
 * whatever is stale to the captured chart and sets both flags again. A spinner replaces the card
 * until the first refresh finishes, clicks on data points go to HandleDataSelection, and drag and
 * drop events reach the parent page through event callbacks.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Drawing;

namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public abstract class BaseDashboardChartComponent : WMComponentBase
    {
        [Inject] protected IStringLocalizer<BaseDashboardChartComponent> _localize { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        #region Database Parameters
        /// <summary>
        /// Filled in place by the subclass refresh, which clears it and then adds to it, and passed
        /// as the series items during render. An empty list swaps the chart for a no-data message.
        /// </summary>
        protected List<DashboardChartItem> _chartItems { get; set; } = new List<DashboardChartItem>();
        // Event callback triggered when a dashboard chart is selected
        [Parameter] public EventCallback<DashboardSettingDTO> OnDashbordChartSelected { get; set; }
        // Event callback triggered when a dashboard chart is dropped
        [Parameter] public EventCallback<DashboardSettingDTO> OnDashbordChartDropped { get; set; }
        // Event callback the dashboard page passes to open a chart enlarged in a modal
        [Parameter] public EventCallback<DashboardSettingDTO> OnDashbordChartExpandRequested { get; set; }
        // Parameter representing the dashboard setting
        [Parameter] public DashboardSettingDTO DashboardSetting { get; set; }
        // Set by the dashboard page when the chart opens enlarged in a modal.
        [Parameter] public bool IsExpanded { get; set; }
        #endregion
        #region Apexchart Parameters
        /// <summary>
        /// Set by the component reference capture in BuildRenderTree. It stays null until a chart
        /// has been rendered, which only happens once items exist, so OnAfterRenderAsync does
        /// nothing before that.
        /// </summary>
        private ApexChart<DashboardChartItem> _apexChart = null;
        /// <summary>
        /// One options object reused across parameter changes. UpdateDashboardChartOptions
        /// overwrites the legend, the toolbar and, for donuts, the plot options on it, so any
        /// setting it does not overwrite carries over from earlier calls.
        /// </summary>
        private ApexChartOptions<DashboardChartItem> _apexChartOptions = new ApexChartOptions<DashboardChartItem>();
        /// <summary>
        /// Chosen from DashboardSetting.ChartType. A chart type outside the four handled cases
        /// keeps the previous value, or the enum default on first use.
        /// </summary>
        private SeriesType _seriesType { get; set; }
        /// <summary>
        /// Number of entries counted by the last refresh; the subclass titles embed it.
        /// </summary>
        protected double _total { get; set; }
        #endregion
        #region UI State
        /// <summary>
        /// Set once the first refresh completes; while it is false, render shows only the spinner.
        /// </summary>
        private bool _isInitialized { get; set; }
        /// <summary>
        /// Cleared by a subclass refresh and set again after OnAfterRenderAsync has pushed the
        /// series to the chart.
        /// </summary>
        protected bool _areLastReceivedDataDisplayed { get; set; }
        /// <summary>
        /// Cleared by UpdateDashboardChartOptions and set again after OnAfterRenderAsync has pushed
        /// the options to the chart.
        /// </summary>
        protected bool _areLastApexOptionsUsed { get; set; }
        // Set when a signal changed the data the chart shows; cleared once the items are reloaded.
        protected bool _isUpdated { get; set; }
        #endregion
        #region Init Methods
        /// <summary>
        /// Runs once per chart instance, so a dashboard holding several charts publishes this
        /// signal once for each chart.
        /// </summary>
        protected override void OnInitialized()
        {
            // clear current select product when i am in dashboard page
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
        }
        /// <summary>
        /// Loads the first data without requesting a render, because the framework renders on its
        /// own around this lifecycle step. While the load is awaited, the render that happens shows
        /// the spinner.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                await RefreshChartItemsAsync(false);
                // Only reached when the refresh succeeds. If the refresh throws, the exception is
                // logged, the flag stays false and the spinner remains.
                _isInitialized = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during intiating chart dashboard data error is : " + ex.Message);
            }
        }
        /// <summary>
        /// Rebuilds the options on every parameter update, so a new DashboardSetting with a
        /// different ChartType reaches the chart after the next render.
        /// </summary>
        protected override void OnParametersSet()
        {
            try
            {
                // If DashboardSetting is null, this call throws after the legend and toolbar are
                // set, and the catch below only logs the exception.
                UpdateDashboardChartOptions();

                base.OnParametersSet();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during setting chart dashboard parameters error is : " + ex.Message);
            }
        }
        /// <summary>
        /// Synchronises the JavaScript chart with the component state after every render. It does
        /// work only when new data or new options have not yet been applied.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (_apexChart != null)
                {
                    if ((!_areLastReceivedDataDisplayed) || (!_areLastApexOptionsUsed))
                    {
                        // The series update is skipped while the chart has no series registered;
                        // the options update below still runs.
                        if (_apexChart.Series.Count > 0)
                        {
                            await _apexChart.UpdateSeriesAsync(true);
                        }

                        await _apexChart.UpdateOptionsAsync(false, false, false);

                        // Both flags are set together, so a pending data change and a pending
                        // options change are handled by a single pass.
                        _areLastReceivedDataDisplayed = true;
                        _areLastApexOptionsUsed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception during refreshing chart dashboard error is : " + ex.Message);
            }
        }
        #endregion
        #region Abstract Methods
        /// <summary>
        /// Contract for subclasses: rebuild _chartItems, set _total, clear
        /// _areLastReceivedDataDisplayed, and call StateHasChanged only when mustUpdateRender is
        /// true. Initialisation passes false.
        /// </summary>
        protected abstract Task RefreshChartItemsAsync(bool mustUpdateRender = true);
        protected abstract string GetChartTitle();
        protected abstract string GetChartName();
        #endregion
        #region Virtual Methods
        /// <summary>
        /// Forwards only selections, so a click that deselects a data point is ignored.
        /// </summary>
        private void OnDataSelected(SelectedData<DashboardChartItem> selectedData)
        {
            if (selectedData.IsSelected)
            {
                HandleDataSelection(selectedData);
            }
        }
        /// <summary>
        /// Does nothing by default, so a chart that does not override it does not react to clicks.
        /// </summary>
        protected virtual void HandleDataSelection(SelectedData<DashboardChartItem> selectedData) { }
        #endregion
        #region Drag and drop methods
        /// <summary>
        /// Both drag handlers pass this card's own DashboardSetting. The parent therefore gets the
        /// dragged card's setting on drag start and the target card's setting on drop.
        /// </summary>
        private void HandleDragStart(DashboardSettingDTO selectedelement)
        {
            OnDashbordChartSelected.InvokeAsync(selectedelement);
        }

        private void HandleDrop(DashboardSettingDTO droppedelement)
        {
            OnDashbordChartDropped.InvokeAsync(droppedelement);
        }
        #endregion
        #region private Methods
        /// <summary>
        /// Sets a top-left legend and a toolbar that offers only the download tool, then picks the
        /// series type for the chart type. Only the donut case sets plot options, with a donut size
        /// of 50%.
        /// </summary>
        protected void UpdateDashboardChartOptions()
        {
            // set up apex options
            _apexChartOptions.Legend = new Legend
            {
                Show = true,
                Position = LegendPosition.Top,
                HorizontalAlign = Align.Left
            };
            _apexChartOptions.Chart.Toolbar = new Toolbar()
            {
                Show = true,
                Tools = new ApexCharts.Tools()
                {
                    Download = true,
                    Selection = false,
                    Zoom = false,
                    Zoomin = false,
                    Zoomout = false,
                    Pan = false,
                    Reset = false
                }
            };

            // ChartType values not listed here leave both _seriesType and the plot options
            // unchanged.
            switch (DashboardSetting.ChartType)
            {
                case EDashboardChartType.Donut:
                    _seriesType = SeriesType.Donut;
                    _apexChartOptions.PlotOptions = new PlotOptions
                    {
                        Pie = new PlotOptionsPie
                        {
                            Donut = new PlotOptionsDonut { Size = "50%" }
                        }
                    };
                    break;
                case EDashboardChartType.Histogram:
                    _seriesType = SeriesType.Histogram;
                    break;
                case EDashboardChartType.Line:
                    _seriesType = SeriesType.Line;
                    break;
                case EDashboardChartType.Radial:
                    _seriesType = SeriesType.RadialBar;
                    break;
            }

            // Marks the options as not yet applied so the next OnAfterRenderAsync pushes them to
            // the chart.
            _areLastApexOptionsUsed = false;
        }
        #endregion
        #region Rendering
        /// <summary>
        /// Sequence numbers are fixed literals so the framework's diff can match nodes across
        /// renders. Any new markup needs new unique numbers rather than reused ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            bool hasChartItems = _chartItems.Any();

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", DashboardSetting.Type.GetDashboardColumnGrid());
            // The whole card is both the drag source and the drop target. The inline ondragover
            // handler calls preventDefault, which browsers require before they fire drop on an
            // element.
            builder.AddAttribute(2, "draggable", "true");
            builder.AddAttribute(3, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => HandleDragStart(DashboardSetting)));
            builder.AddAttribute(4, "ondragover", "event.preventDefault();");
            // A plain Action works as the drop handler because the framework wraps the delegate as
            // an event handler.
            builder.AddAttribute(5, "ondrop", new Action(() => HandleDrop(DashboardSetting)));

            if (_isInitialized)
            {
                builder.OpenElement(6, "div");
                // The card gets the collapsed-card class only when _isExtanded is false and
                // _isReduced is true; every other combination leaves the class empty.
                builder.AddAttribute(7, "class", "card m-0 p-0 " + (_isExtanded || !_isReduced ? "" : "collapsed-card"));

                // card header
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(10, "h3");
                builder.AddAttribute(11, "class", "smallcaps text-truncate m-0");
                builder.AddAttribute(12, "data-bs-toggle", "tooltip");
                // The title is computed twice, once for the tooltip and once for the visible text.
                builder.AddAttribute(13, "title", GetChartTitle());
                builder.AddContent(14, GetChartTitle());
                builder.CloseElement();
                builder.AddMarkupContent(15, "\r\n\r\n                ");

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "card-tools ms-auto d-flex flex-row  align-items-center");
                // The collapse button is left out while _isExtanded is true, and the maximize
                // button below is always shown.
                if (!_isExtanded)
                {
                    builder.OpenElement(18, "button");
                    builder.AddAttribute(19, "type", "button");
                    builder.AddAttribute(20, "class", "btn btn-tool");
                    builder.AddAttribute(21, "data-card-widget", "collapse");
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnReduceModeChanged)));
                    builder.AddMarkupContent(23, "<i class=\"fas fa-minus\"></i>");
                    builder.CloseElement();
                }
                builder.OpenElement(24, "button");
                builder.AddAttribute(25, "type", "button");
                builder.AddAttribute(26, "class", "btn btn-tool");
                builder.AddAttribute(27, "data-card-widget", "maximize");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnExtandModeChanged)));
                builder.AddMarkupContent(29, "<i class=\"fas fa-expand\"></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(30, "\r\n\r\n            ");

                // card body
                builder.OpenElement(31, "div");
                builder.AddAttribute(32, "class", "card-body m-0 p-0");
                // No height is set when _isExtanded is true. Otherwise the height is 225px when
                // there are items and 70px for the no-data message, so an empty list outside
                // expanded mode gives height:70px.
                builder.AddAttribute(33, "style", _isExtanded ? "" : (hasChartItems ? "height:225px;" : "height:70px;"));
                if (hasChartItems)
                {
                    builder.OpenComponent<ApexChart<DashboardChartItem>>(34);
                    builder.AddComponentParameter(35, "Width", "100%");
                    builder.AddComponentParameter(36, "Height", "100%");
                    builder.AddComponentParameter(37, "Options", _apexChartOptions);
                    builder.AddComponentParameter(38, "OnDataPointSelection", EventCallback.Factory.Create<SelectedData<DashboardChartItem>>(this, OnDataSelected));
                    builder.AddAttribute(39, "ChildContent", (RenderFragment)(seriesBuilder =>
                    {
                        seriesBuilder.OpenComponent<ApexPointSeries<DashboardChartItem>>(40);
                        // The same list instance is passed on every render because refreshes
                        // change it in place. Each point takes Name as x, Count converted to
                        // decimal as y, and Color as its colour.
                        seriesBuilder.AddComponentParameter(41, "Items", (IEnumerable<DashboardChartItem>)_chartItems);
                        seriesBuilder.AddComponentParameter(42, "Name", GetChartName());
                        seriesBuilder.AddComponentParameter(43, "SeriesType", _seriesType);
                        seriesBuilder.AddComponentParameter(44, "XValue", new Func<DashboardChartItem, object>(item => item.Name));
                        seriesBuilder.AddComponentParameter(45, "YValue", new Func<DashboardChartItem, decimal?>(item => (decimal)item.Count));
                        seriesBuilder.AddComponentParameter(46, "PointColor", new Func<DashboardChartItem, string>(item => item.Color));
                        seriesBuilder.AddComponentParameter(47, "ShowDataLabels", true);
                        seriesBuilder.CloseComponent();
                    }));
                    // Stores the rendered chart so OnAfterRenderAsync can call its update methods.
                    builder.AddComponentReferenceCapture(48, chart => _apexChart = (ApexChart<DashboardChartItem>)chart);
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "p-3");
                    builder.OpenElement(51, "h4");
                    // Shown instead of the chart when the last refresh produced no items, for
                    // example when the total is zero.
                    builder.AddContent(52, _localize["No data to display"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Shown until the first refresh has completed.
                builder.OpenComponent<SpinnerComponent>(53);
                builder.CloseComponent();
            }

            builder.CloseElement();
        }
        #endregion
    }
}
