/*
 * Shows a sliding window of roaming records, meaning the signal of each record's top access
 * points, on an ApexCharts chart. The data comes from one of three sources, in priority order: a
 * stored archive queried through the record service, a local in-memory archive, or the live
 * records of a wireless interface for the current clock hour. LoadRecordsAsync asks for a
 * 1000-record window plus margins and keeps the returned loaded range and total count.
 * RefreshSlidingWindowDataAsync then cuts the visible window out of that block, recomputes its
 * time span and rebuilds the per-BSSID and per-type point lists. Navigation handlers move the
 * start index or start time and reload only when the window leaves the loaded block. After each
 * later render, unless a zoom or load is under way, the axes and threshold annotations are rebuilt
 * from client settings and pushed to the chart.
 */
using Allanor.WaveManager.Client.Components.BigDataArchiveComponents.ViewModels;
using Allanor.WaveManager.Client.Components.RoamingChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

using ApexCharts;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.RoamingChartComponents
{
    public partial class RoamingTraceComponent : WMComponentBase
    {
        #region Annotation Chart Contants
        /// <summary>
        /// Number of records asked for as Count and taken as the visible window in
        /// RefreshSlidingWindowDataAsync; OnStartIndexChanged also uses it to find where the window
        /// ends.
        /// </summary>
        private const int ROAMING_SLIDING_WINDOW_SIZE = 1000;
        /// <summary>
        /// Sent as MarginCount with every request; the loaded block then starts at the response's
        /// MargedStartIndex, which lets small index moves be served from memory without a reload.
        /// </summary>
        private const int ROAMING_MARGING_LOADING_SIZE = 250;
        private const int ROAMING_SLIDING_WINDOW_STEP = 50;
        /// <summary>
        /// Styling shared by both threshold annotations built in UpdateApexChartOptions.
        /// </summary>
        private const double ANOTATION_CHART_THRESHOLD_OPACITY = 1.0;
        private const string ANOTATION_CHART_FONT_SIZE = "15px";
        private const double ANOTATION_CHART_FONT_WEIGHT = 550;
        private const string ROAMING_DATA_TYPE_COLOR = "#00800040"; // color with 25% opacity
        private const int ROAMING_DATA_TYPE_WIDTH = 9;
        private const string ROAMING_BEST_TYPE_COLOR = "#A52A2A40"; // color with 25% opacity
        private const int ROAMING_BEST_TYPE_WIDTH = 9;
        private const string ROAMING_PASSIVE_TYPE_COLOR = "#C0C0C040"; // color with 25% opacity
        private const int ROAMING_PASSIVE_TYPE_WIDTH = 9;
        #endregion
        #region Injected services
        /// <summary>
        /// Used for fixed labels and also for descriptions whose key is an interpolated string
        /// holding times.
        /// </summary>
        [Inject]
        private IStringLocalizer<RoamingTraceComponent> _localize { get; set; }

        /// <summary>
        /// Serves both the archived query and the live, time-filtered query; both return an indexed
        /// response with start index, margin start, total count and data.
        /// </summary>
        [Inject]
        private WirelessInterfaceRecordService _wirelessInterfaceRecordService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Supplies the settings read once in OnInitializedAsync and receives the whole settings
        /// object back whenever a threshold setter runs.
        /// </summary>
        [Inject]
        private ClientSettingService _clientSettingService { get; set; }
        #endregion 

        #region Parameters
        /// <summary>
        /// Only consulted when neither archive parameter is set; it then selects live mode for the
        /// current hour.
        /// </summary>
        [Parameter]
        public int? WirelessInterfaceId { get; set; }

        /// <summary>
        /// Checked first, so when set it overrides both LocalRoamingArchive and
        /// WirelessInterfaceId.
        /// </summary>
        [Parameter]
        public StoredBigDataArchiveVM StoredRoamingArchive { get; set; }

        /// <summary>
        /// Queried in memory through GetIndexedData, passing the production timestamp as the key
        /// selector.
        /// </summary>
        [Parameter]
        public LocalBigDataArchiveVM<RoamingRecordDTO> LocalRoamingArchive { get; set; }
        #endregion

        #region Input values
        private ClientSettingDTO _currentClientSettingDTO = new(); // defaults until the current settings arrive (the first render comes before them)

        /// <summary>
        /// Reads and writes the high threshold straight on the settings object, so the value shown
        /// by the chart annotation and the value persisted always come from the same object.
        /// </summary>
        private int _highThresholdValue
        {
            get
            {
                return _currentClientSettingDTO.HighThresholdValue;
            }
            set
            {
                _currentClientSettingDTO.HighThresholdValue = value;
                // The returned task is discarded, so the setter returns at once and the outcome of
                // the update is not observed here.
                _ = _clientSettingService.UpdateItemAPI(_currentClientSettingDTO);
            }
        }

        /// <summary>
        /// Same pattern as the high threshold: writes into the shared settings object and sends it
        /// without awaiting.
        /// </summary>
        private int _lowThresholdValue
        {
            get
            {
                return _currentClientSettingDTO.LowThresholdValue;
            }
            set
            {
                _currentClientSettingDTO.LowThresholdValue = value;
                _ = _clientSettingService.UpdateItemAPI(_currentClientSettingDTO);
            }
        }

        /// <summary>
        /// Read-only; the settings colour is used for the border, the fill and the label text of
        /// the high threshold band.
        /// </summary>
        private string _highThresholdColor
        {
            get
            {
                return _currentClientSettingDTO.HighThresholdColor;
            }
        }

        private string _lowThresholdColor
        {
            get
            {
                return _currentClientSettingDTO.LowThresholdColor;
            }
        }
        #endregion

        #region Display Members
        /// <summary>
        /// Loaded block including margins, sorted by production time; set to null at the start of
        /// every load and replaced by an empty list on failure.
        /// </summary>
        private List<RoamingRecordDTO>? _roamingRecordDTOs = null;
        /// <summary>
        /// Visible slice of the loaded block, at most ROAMING_SLIDING_WINDOW_SIZE records.
        /// </summary>
        private List<RoamingRecordDTO> _slidingWindowRoamingRecordDTOs;
        /// <summary>
        /// Points grouped by BSSID, rebuilt on every window refresh; it stays null until the first
        /// refresh, and UpdateDisplayAsync uses that as its guard.
        /// </summary>
        private Dictionary<string, List<RoamingRecordVM>> _bssid2RoamingRecordVMs = null;
        /// <summary>
        /// Points split by roaming type (Link, Best, Passive), rebuilt together with the BSSID map.
        /// </summary>
        private List<RoamingRecordVM> _dataLinkRecordVMs = null;
        private List<RoamingRecordVM> _dataBestRecordVMs = null;
        private List<RoamingRecordVM> _dataPassiveRecordVMs = null;
        /// <summary>
        /// Fixed dBm range of the Y axis; with -110 and 0 the tick count is (0 - (-110)) / 10 = 11.
        /// </summary>
        private int _minYaxisValue = -110;
        private int _maxYaxisValue = 0;
        /// <summary>
        /// Created in OnInitializedAsync; annotation clearing and option updates go through this
        /// instance and are skipped while it is null.
        /// </summary>
        private ApexChart<RoamingRecordVM> _apexChart;
        private ApexChartOptions<RoamingRecordVM> _apexChartOptions;
        /// <summary>
        /// True from the start of a load until data or an error is stored; while it is set,
        /// OnAfterRenderAsync does not push chart options.
        /// </summary>
        private bool _isLoadingInProgress = false;
        /// <summary>
        /// Set around each window rebuild, with a render before and after it.
        /// </summary>
        private bool _isRefreshingSlidingWindowInProgress = false;
        /// <summary>
        /// Set by the zoom handler so that the render following a zoom does not push options;
        /// OnAfterRenderAsync clears it after that render.
        /// </summary>
        private bool _isZoomed = false;

        /// <summary>
        /// Local times of the first and last record in the window; they become the X axis minimum
        /// and maximum.
        /// </summary>
        private DateTime _fromDateTime;
        private DateTime _toDateTime;
        /// <summary>
        /// Total record count reported by the source; OnStartIndexChanged caps the window end with
        /// it.
        /// </summary>
        private int _totalSize;
        /// <summary>
        /// Source index of the first visible record; after each load it is replaced by the
        /// response's StartIndex, which matters when the start was picked by time.
        /// </summary>
        private int _currentStartIndex;
        /// <summary>
        /// Start time for time-based navigation, re-synced to the first window record after each
        /// refresh.
        /// </summary>
        private DateTime _currentStartDateTime = DateTime.Now;
        /// <summary>
        /// Bounds for picking a start time: the archive's range, or the current hour in live mode.
        /// </summary>
        private DateTime _currentMinimumStartDateTime = DateTime.Now;
        private DateTime _currentMaximumStartDateTime = DateTime.Now;
        /// <summary>
        /// True only during the reload run by OnStartDateTimeChanged; it makes each request send
        /// StartDateTime_Utc and a null StartIndex instead of the reverse.
        /// </summary>
        private bool _isStartDateTimeSelected;
        /// <summary>
        /// Loaded range in source indexes, start inclusive and end exclusive, used to decide
        /// whether a move needs a reload.
        /// </summary>
        private int _currentLoadedStartIndex;
        private int _currentLoadedEndIndex;
        /// <summary>
        /// Header text for the source and for the visible window.
        /// </summary>
        private string _description;
        private string _slidingWindowDescription;
        #endregion

        /// <summary>
        /// Settings are loaded first, then the chart and options are created from the default axis
        /// fields, then the first load runs, so the chart object exists before any update touches
        /// it.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Get current user settings
            _currentClientSettingDTO = await _clientSettingService.GetCurrentItemAsync();
            _apexChart = new ApexChart<RoamingRecordVM>();
            _apexChartOptions = BuildAndGetApexChartOptions();

            await RefreshRecordsAsync();
        }

        /// <summary>
        /// The first render is skipped because no records exist yet. _isZoomed is cleared after
        /// every render, so a zoom suppresses exactly one update. Failures are only logged to the
        /// console.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (!firstRender && !_isZoomed && !_isLoadingInProgress)
                    await UpdateDisplayAsync();
                _isZoomed = false;
            }
            catch (Exception exception)
            {
                Console.WriteLine("Exception during refreshing chart trace error is : " + exception.Message);
            }
        }

        #region UI Events handler
        /// <summary>
        /// Handler for chart zoom; it only sets the flag read by OnAfterRenderAsync.
        /// </summary>
        private void OnChartZoomed(ZoomedData<RoamingRecordVM> zoomedData)
        {
            _isZoomed = true;
        }

        /// <summary>
        /// Reloads with the current start index; the load step catches its own exceptions.
        /// </summary>
        private async void OnRefreshButtonClicked()
        {
            await RefreshRecordsAsync();
        }

        /// <summary>
        /// Reloads only when the new window leaves the loaded block. Example: with a block covering
        /// 0 to 1250 and 5000 in total, start 200 gives end 1200 (no reload), while start 300 gives
        /// end 1300 &gt; 1250 (reload). The index is stored before the reload so the request uses
        /// it, and the window is rebuilt in every case.
        /// </summary>
        private async void OnStartIndexChanged(int newStartIndex)
        {
            if (_currentStartIndex == newStartIndex)
                return;

            if (_currentStartIndex < newStartIndex)
            {
                _currentStartIndex = newStartIndex;
                var endSlindgWindowIndex = Math.Min(_totalSize, _currentStartIndex + ROAMING_SLIDING_WINDOW_SIZE);
                if (_currentLoadedEndIndex < endSlindgWindowIndex)
                    await RefreshRecordsAsync();
            }
            else
            {
                // Moving backwards needs a reload only when the new start falls before the loaded
                // block's first index.
                _currentStartIndex = newStartIndex;
                if (_currentStartIndex < _currentLoadedStartIndex)
                    await RefreshRecordsAsync();
            }
            await RefreshSlidingWindowDataAsync();
        }

        /// <summary>
        /// The flag makes the load request by time; the response's StartIndex then becomes the
        /// current index, so later index moves continue from the resolved position.
        /// </summary>
        private async void OnStartDateTimeChanged(DateTime newStartDateTime)
        {
            _currentStartDateTime = newStartDateTime;
            _isStartDateTimeSelected = true;
            await RefreshRecordsAsync();
            _isStartDateTimeSelected = false;
        }
        #endregion

        /// <summary>
        /// Loads and then forces a render so the new description and window appear.
        /// </summary>
        private async Task RefreshRecordsAsync()
        {
            await LoadRecordsAsync();
            StateHasChanged();
        }

        #region Data access & control
        /// <summary>
        /// Clears the records and sets the loading flag, fetches a window from whichever source is
        /// set, stores the indexes and sorted records, then rebuilds the window. On failure it
        /// leaves an error description and an empty list.
        /// </summary>
        private async Task LoadRecordsAsync()
        {
            try
            {
                _roamingRecordDTOs = null;
                _isLoadingInProgress = true;
                // We refresh the UI To display loading spinner
                StateHasChanged();
                // Allow UI refresh
                await Task.Delay(100);
                // Default response keeps the assignments after the branches valid when none of the
                // three sources is set.
                IndexedContentResponseDTO<RoamingRecordDTO> responseDTO = IndexedContentResponseDTO<RoamingRecordDTO>.GetDefaultValue();

                // Branch order sets precedence: stored archive, then local archive, then live
                // interface.
                if (StoredRoamingArchive != null)
                {
                    _description = StoredRoamingArchive.Description;
                    _currentMinimumStartDateTime = StoredRoamingArchive.FromDateTime_Utc.ToLocalTime();
                    _currentMaximumStartDateTime = StoredRoamingArchive.ToDateTime_Utc.ToLocalTime();
                    // Either StartIndex or StartDateTime_Utc is sent, never both, depending on
                    // _isStartDateTimeSelected; the same rule holds in the other two branches.
                    responseDTO = await _wirelessInterfaceRecordService.GetArchivedIndexedRoamingRecordsAPI(new BigDataArchiveIndexedContentRequestDTO
                    {
                        ArchiveId = StoredRoamingArchive.Id,
                        StartIndex = !_isStartDateTimeSelected ? _currentStartIndex : null,
                        StartDateTime_Utc = !_isStartDateTimeSelected ? null : _currentStartDateTime.ToUniversalTime(),
                        Count = ROAMING_SLIDING_WINDOW_SIZE,
                        MarginCount = ROAMING_MARGING_LOADING_SIZE
                    });
                }
                else if (LocalRoamingArchive != null)
                {
                    _description = LocalRoamingArchive.Description;
                    _currentMinimumStartDateTime = LocalRoamingArchive.FromDateTime_Utc.ToLocalTime();
                    _currentMaximumStartDateTime = LocalRoamingArchive.ToDateTime_Utc.ToLocalTime();
                    responseDTO = LocalRoamingArchive.GetIndexedData(new IndexedContentRequestDTO
                    {
                        StartIndex = !_isStartDateTimeSelected ? _currentStartIndex : null,
                        StartDateTime_Utc = !_isStartDateTimeSelected ? null : _currentStartDateTime.ToUniversalTime(),
                        Count = ROAMING_SLIDING_WINDOW_SIZE,
                        MarginCount = ROAMING_MARGING_LOADING_SIZE
                    }, source => source.ProductionDateTime_Utc);
                }
                else if (WirelessInterfaceId != null)
                {
                    // We start from the current date time and we adjust to the previous hour, we then aks record from the previous hour to the current hour
                    var currentDateTime = DateTime.Now;
                    // Truncating to the hour turns 14:37:12 into 14:00:00, giving 14:00 to 15:00;
                    // the request's end is stretched one more minute to 15:01.
                    var fromDateTime = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, currentDateTime.Hour, 0, 0);
                    var toDateTime = fromDateTime.AddHours(1);
                    // The localizer key contains the formatted times, so it differs each hour.
                    _description = _localize[$"Roaming records for the ongoing hour ({fromDateTime.ToString("HH:mm:ss")} to {toDateTime.ToString("HH:mm:ss")})"];
                    _currentMinimumStartDateTime = fromDateTime;
                    _currentMaximumStartDateTime = toDateTime;
                    // Call API
                    responseDTO = await _wirelessInterfaceRecordService.GetFilteredIndexedRoamingRecordsAPI(new FilteredIndexedProductItemRecordRequestDTO
                    {
                        ProductItemId = (int)WirelessInterfaceId,
                        FromDateTime_Utc = fromDateTime.ToUniversalTime(),
                        ToDateTime_Utc = toDateTime.AddMinutes(1).ToUniversalTime(),
                        StartIndex = !_isStartDateTimeSelected ? _currentStartIndex : null,
                        StartDateTime_Utc = !_isStartDateTimeSelected ? null : _currentStartDateTime.ToUniversalTime(),
                        Count = ROAMING_SLIDING_WINDOW_SIZE,
                        MarginCount = ROAMING_MARGING_LOADING_SIZE
                    });

                }

                // The response decides the actual start, which may differ from the one asked for,
                // for example when it was resolved from a time.
                _currentStartIndex = responseDTO.StartIndex;
                _currentLoadedStartIndex = responseDTO.MargedStartIndex;
                // End is exclusive: a margin start of 750 with 1500 records gives a loaded range
                // of 750 to 2250.
                _currentLoadedEndIndex = responseDTO.MargedStartIndex + responseDTO.Data.Count();
                _totalSize = responseDTO.TotalCount;
                // Sorted by production time; the window slice skips and takes by position in this
                // sorted list.
                _roamingRecordDTOs = responseDTO.Data.OrderBy(l => l.ProductionDateTime_Utc).ToList();
                _isLoadingInProgress = false;

                await RefreshSlidingWindowDataAsync();

            }
            catch (Exception ex)
            {
                // The error is logged and shown as the description, and the empty list leads to an
                // empty window.
                Console.WriteLine("Error during loading roaming data, error : " + ex.Message);
                _description = _localize["Error during loading roaming data"];
                _roamingRecordDTOs = new List<RoamingRecordDTO>();
                _isLoadingInProgress = false;
                // The sliding window is rebuilt from no records, so the spinner gives way to an empty chart.
                await RefreshSlidingWindowDataAsync();
            }
        }

        /// <summary>
        /// Records without a BSSID are dropped from both the map and the type lists. Each kept
        /// point is appended to its BSSID's list and to at most one type list. A point of any other
        /// type goes only into the map.
        /// </summary>
        private void AddNewRoamingRecords(List<RoamingRecordVM> roamingRecordVMs)
        {
            foreach (var roamingRecord in roamingRecordVMs)
            {
                if (string.IsNullOrEmpty(roamingRecord.BSsid))
                    continue;

                if (!_bssid2RoamingRecordVMs.ContainsKey(roamingRecord.BSsid))
                    _bssid2RoamingRecordVMs[roamingRecord.BSsid] = new List<RoamingRecordVM>();

                _bssid2RoamingRecordVMs[roamingRecord.BSsid].Add(roamingRecord);
            }

            // Each type query re-enumerates the input with the same BSSID filter used for the map.
            var dataLinkRecords = roamingRecordVMs.Where(record => !string.IsNullOrEmpty(record.BSsid) && record.Type == ERoamingType.Link);
            if (dataLinkRecords.Any())
                _dataLinkRecordVMs.AddRange(dataLinkRecords);

            var dataBestRecords = roamingRecordVMs.Where(record => !string.IsNullOrEmpty(record.BSsid) && record.Type == ERoamingType.Best);
            if (dataBestRecords.Any())
                _dataBestRecordVMs.AddRange(dataBestRecords);

            var dataPassiveRecords = roamingRecordVMs.Where(record => !string.IsNullOrEmpty(record.BSsid) && record.Type == ERoamingType.Passive);
            if (dataPassiveRecords.Any())
                _dataPassiveRecordVMs.AddRange(dataPassiveRecords);
        }
        #endregion

        #region Chart management
        /// <summary>
        /// Does nothing before the first window refresh. Otherwise it clears the old annotations
        /// before pushing new options, so the threshold bands are replaced rather than added.
        /// </summary>
        private async Task UpdateDisplayAsync()
        {
            if (_bssid2RoamingRecordVMs != null)
            {
                await ClearApexChartOptions(_apexChart);
                await UpdateApexChartAsync(_apexChart, _apexChartOptions);
            }
        }

        #region Apex chart refresh
        /// <summary>
        /// Builds the initial options from the axis fields; the legend sits on top and is centred.
        /// </summary>
        private ApexChartOptions<RoamingRecordVM> BuildAndGetApexChartOptions()
        {
            ApexChartOptions<RoamingRecordVM> apexChartOptions = new();

            // Must be initialized at the first
            apexChartOptions.Legend = new()
            {
                Position = LegendPosition.Top,
                HorizontalAlign = Align.Center
            };

            // Y axis in dBm with ten-dB ticks; the same axis is rebuilt on every update.
            apexChartOptions.Yaxis = new()
            {
                    new YAxis {
                        Min = _minYaxisValue,
                        Max = _maxYaxisValue,
                        TickAmount = (_maxYaxisValue - _minYaxisValue) / 10,
                        ForceNiceScale = true,
                        Title = new AxisTitle
                        {
                            Text = "dBm",
                        },
                    }
            };

            // X axis spans the window's first and last timestamps in Unix milliseconds.
            apexChartOptions.Xaxis = new XAxis
            {
                Min = _fromDateTime.ToUnixTimeMilliseconds(),
                Max = _toDateTime.ToUnixTimeMilliseconds()
            };

            // The Y formatter is JavaScript run by the chart in the browser; it formats the value
            // in the browser's locale and appends " dBm".
            apexChartOptions.Tooltip = new Tooltip
            {
                X = new TooltipX
                {
                    Format = "dd/MM/yy HH:mm:ss"
                },
                Y = new TooltipY
                {
                    Formatter = "function (value) { return Number(value).toLocaleString() + ' dBm';}"
                }
            };

            return apexChartOptions;
        }

        /// <summary>
        /// Options are changed in place first and then pushed, because the push sends whatever the
        /// options object holds at that moment.
        /// </summary>
        private async Task UpdateApexChartAsync(ApexChart<RoamingRecordVM> apexChart, ApexChartOptions<RoamingRecordVM> apexChartOptions)
        {
            UpdateApexChartOptions(apexChartOptions);
            await RefreshApexChartAsync(apexChart);
        }

        /// <summary>
        /// A failure while clearing is logged and swallowed, so the option update that follows
        /// still runs.
        /// </summary>
        private async Task ClearApexChartOptions(ApexChart<RoamingRecordVM> apexChart)
        {
            if (apexChart != null)
            {
                try
                {
                    await apexChart.ClearAnnotationsAsync();
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Exception during clearing chart annotations error is : " + exception.Message);
                }
            }
        }

        /// <summary>
        /// Rebuilds the Y axis and annotations and changes the X range in place; this relies on
        /// Xaxis having been created by BuildAndGetApexChartOptions.
        /// </summary>
        private void UpdateApexChartOptions(ApexChartOptions<RoamingRecordVM> apexChartOptions)
        {

            apexChartOptions.Yaxis = new()
            {
                    new YAxis {
                        Min = _minYaxisValue,
                        Max = _maxYaxisValue,
                        TickAmount = (_maxYaxisValue - _minYaxisValue) / 10,
                        ForceNiceScale = true,
                        Title = new AxisTitle
                        {
                            Text = "dBm",
                        },
                    }
            };

            apexChartOptions.Xaxis.Min = _fromDateTime.ToUnixTimeMilliseconds();
            apexChartOptions.Xaxis.Max = _toDateTime.ToUnixTimeMilliseconds();

            apexChartOptions.Annotations = new Annotations()
            {
                Yaxis = new()
                {
                    new AnnotationsYAxis()
                    {
                        // Each threshold is a band one dBm thick: a high threshold of -60 spans Y
                        // = -60 down to Y2 = -61.
                        Y =  _highThresholdValue,
                        Y2 =  _highThresholdValue - 1,
                        BorderColor = _highThresholdColor,
                        FillColor = _highThresholdColor,
                        Opacity = ANOTATION_CHART_THRESHOLD_OPACITY,
                        Label = new Label
                        {
                            Text = _localize["Max Threshold Value"].Value,
                            Style = new Style
                            {
                                Color = _highThresholdColor,
                                FontSize = ANOTATION_CHART_FONT_SIZE,
                                FontWeight = ANOTATION_CHART_FONT_WEIGHT
                            }
                        }
                    },
                    new AnnotationsYAxis()
                    {
                        Y =  _lowThresholdValue,
                        Y2 =  _lowThresholdValue - 1,
                        BorderColor = _lowThresholdColor ,
                        FillColor = _lowThresholdColor,
                        Opacity = ANOTATION_CHART_THRESHOLD_OPACITY,
                        Label = new Label
                        {
                            Text = _localize["Min Threshold Value"].Value,
                            Style = new Style
                            {
                                Color = _lowThresholdColor,
                                FontSize = ANOTATION_CHART_FONT_SIZE,
                                FontWeight = ANOTATION_CHART_FONT_WEIGHT
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Pushes the current options to the rendered chart; errors are logged and swallowed.
        /// </summary>
        private async Task RefreshApexChartAsync(ApexChart<RoamingRecordVM> apexChart)
        {
            if (apexChart != null)
            {
                try
                {
                    await apexChart.UpdateOptionsAsync(false, false, false, null);
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Exception during refreshing apex chart error is : " + exception.Message);
                }
            }
        }
        #endregion

        #endregion

        #region Navigation & Filtering management
        /// <summary>
        /// The offset into the loaded block is the start index minus the block start, clamped at 0.
        /// Example: start 1200 with block start 950 skips 250 and takes up to 1000, which are
        /// source records 1200 to 2199. A null list is replaced by an empty one, so later steps
        /// never see null.
        /// </summary>
        private async Task RefreshSlidingWindowDataAsync()
        {
            if (_roamingRecordDTOs == null)
                _roamingRecordDTOs = new List<RoamingRecordDTO>();

            _isRefreshingSlidingWindowInProgress = true;
            StateHasChanged();

            await Task.Delay(100);

            var currentlySkip = Math.Max(_currentStartIndex - _currentLoadedStartIndex, 0);
            _slidingWindowRoamingRecordDTOs = _roamingRecordDTOs.Skip(currentlySkip).Take(ROAMING_SLIDING_WINDOW_SIZE).OrderBy(l => l.ProductionDateTime_Utc).ToList();

            // A non-empty window sets the time span and resyncs the start time to its first
            // record.
            if (_slidingWindowRoamingRecordDTOs.Any())
            {
                _fromDateTime = _slidingWindowRoamingRecordDTOs.First().ProductionDateTime_Utc.ToLocalTime();
                _toDateTime = _slidingWindowRoamingRecordDTOs.Last().ProductionDateTime_Utc.ToLocalTime();
                _currentStartDateTime = _slidingWindowRoamingRecordDTOs.First().ProductionDateTime_Utc.ToLocalTime();
                _slidingWindowDescription = _localize[$"(From {_fromDateTime.ToString("HH:mm:ss")} to {_toDateTime.ToString("HH:mm:ss")})"];
            }
            else
            {
                // An empty window collapses the span to now and moves the start time to the upper
                // bound.
                _fromDateTime = DateTime.Now;
                _toDateTime = DateTime.Now;
                _currentStartDateTime = _currentMaximumStartDateTime;
                _slidingWindowDescription = string.Empty;
            }

            // Points are rebuilt from the new window before the final render, so the chart and
            // lists always match the visible slice.
            RefreshDisplayedRoamingData();

            _isRefreshingSlidingWindowInProgress = false;
            StateHasChanged();
        }

        /// <summary>
        /// Each record expands into one point per top access point, and those points share the
        /// record's timestamps. All four collections are recreated first, so AddNewRoamingRecords
        /// never adds to stale data.
        /// </summary>
        private void RefreshDisplayedRoamingData()
        {
            _bssid2RoamingRecordVMs = new Dictionary<string, List<RoamingRecordVM>>();
            _dataLinkRecordVMs = new List<RoamingRecordVM>();
            _dataBestRecordVMs = new List<RoamingRecordVM>();
            _dataPassiveRecordVMs = new List<RoamingRecordVM>();

            // We sort data ascending 1st and flatten them
            var roamingRecordVMs = _slidingWindowRoamingRecordDTOs.OrderBy(rr => rr.ProductionDateTime_Utc).SelectMany(roamingRecordDTO => roamingRecordDTO.TopAccessPoints.Select(ap => new RoamingRecordVM
            {
                ProductionDateTime_Utc = roamingRecordDTO.ProductionDateTime_Utc,
                ReceptionDateTime_Utc = roamingRecordDTO.ReceptionDateTime_Utc,
                Type = ap.Type,
                BSsid = ap.BSsid,
                BSsidChartColor = ap.BSsidChartColor,
                Signal_dBm = ap.Signal_dBm,
            })).ToList() ?? new List<RoamingRecordVM>();

            AddNewRoamingRecords(roamingRecordVMs);
        }
        #endregion

        /// <summary>
        /// True only in live mode, when neither archive parameter is set.
        /// </summary>
        private bool IsStandardDisplayRequested()
        {
            return StoredRoamingArchive == null && LocalRoamingArchive == null;
        }
    }

}
