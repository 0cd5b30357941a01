/*
 * Shows license log entries in a paged, filterable grid and exports them to CSV or HTML files. On
 * startup it publishes a signal asking an open product detail to close, then loads the logs.
 * RefreshLicenseLogsAsync is the one loading path. The search handler stores the date range and
 * keywords in fields and reloads. Page handlers only change paging state and re-render the list
 * already held in memory.
 */
using Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SearchComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs;
using Allanor.WaveManager.Client.Services.HttpServices.LoggingServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.LicenseComponents;

public partial class AwsLicenseLogGridComponent : WMComponentBase
{
    [Inject]
    LicenseLogService _licenseLogService { get; set; }
    [Inject]
    ClientSettingService _clientSettingService { get; set; }
    [Inject]
    IJSRuntime _jsRuntime { get; set; }
    [Inject]
    IStringLocalizer<AwsLicenseLogGridComponent> _localize { get; set; }

    List<LicenseLogVM> _licenseLogVMs;
    SortingGrid<LicenseLogVM> _sortingGrid;

    int _currentPage = 0;
    int _totalSize = 0;

    DateTime? _startDateTime;
    DateTime? _endDateTime;
    string _keywords;

    protected override void OnInitialized()
    {
        _signalManager.PublishWebAssemblySignal<CloseProductDetailRequestedWebAssemblySignal>(new CloseProductDetailRequestedWebAssemblySignal());
        base.OnInitialized();
    }
    protected override async Task OnInitializedAsync()
    {
        await RefreshLicenseLogsAsync();
    }

    async Task RefreshLicenseLogsAsync()
    {
        // Null dates or keywords are passed through as they are, so the request carries whatever
        // the last search stored. At startup all three are null.
        var requestDTO = new FilteredLogRequestDTO()
        {
            FromDateTime_Utc = _startDateTime,
            ToDateTime_Utc = _endDateTime,
            Keywords = _keywords
        };

        var response = await _licenseLogService.GetFilteredLogsAPI(requestDTO);
        // The server result is ordered newest first on the client and wrapped in view models. The
        // count feeds _totalSize, and paging returns to the first page so a smaller result never
        // leaves the grid past its end.
        _licenseLogVMs = response.OrderByDescending(d => d.CreationDateTime_Utc).Select(log => new LicenseLogVM(log)).ToList();
        _currentPage = 0;
        _totalSize = _licenseLogVMs.Count();
        StateHasChanged();
    }
    /// <summary>
    /// This is async void because it is an event handler. The try/catch keeps export failures from
    /// escaping and only writes them to the console.
    /// </summary>
    async void OnExportLicenseLogsToCsvClicked()
    {
        try
        {
            var stream = ExportTools.GetCsvStream(_licenseLogVMs.Select(ll => new ExportedLicenseLogVM(ll)));
            // Passes the file name, the encoded bytes and the MIME type to a JavaScript function
            // on the page that saves the file. The name uses the local date in the current
            // culture's short format.
            await _jsRuntime.InvokeVoidAsync(
                "SaveFileUsingTypedContent",
                new object[] {
                    "LicenseLogs_"+DateTime.Now.ToShortDateString()+".csv",
                    stream.ToArray(),
                    "text/csv;charset=utf-8"
                });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Cannot export license logs using HTML format, error: " + ex.Message);            
        }
    }
    async void OnExportLicenseLogsToHtmlClicked()
    {
        try
        {
            var items = _licenseLogVMs.Select(ll => new ExportedLicenseLogVM(ll));
            // The HTML header, footer and watermark come from the client settings, fetched again
            // at each export.
            ClientSettingDTO clientSettings = await _clientSettingService.GetCurrentItemAsync();
            var stream = ExportTools.GetHtmlStream(items, _localize["License Log List"], clientSettings.Header, clientSettings.Footer, clientSettings.Watermark);
            await _jsRuntime.InvokeVoidAsync(
                "SaveFileUsingTypedContent",
                new object[] {
                    "LicenseLog_"+DateTime.Now.ToShortDateString()+".html",
                    stream.ToArray(),
                    "text/html;charset=utf-8"
                });
        }
        catch (Exception ex)
        {
            Console.WriteLine("Cannot export products using CSV format, error: " + ex.Message);
        }
    }

    void OnPageChanged(PageNumberChangeEventArgs args)
    {
        _currentPage = args.CurrentPage;
        StateHasChanged();
    }
    void OnPageSizeChanged(PageSizeChangeEventArgs args)
    {
        // Returning to the first page avoids an out-of-range index. For example, with 50 entries
        // at page index 4 and size 10, switching to size 25 leaves only indexes 0 and 1.
        _currentPage = 0;
        _pageSize = args.PageSize;
        StateHasChanged();
    }

    /// <summary>
    /// Item1 and Item2 bound the UTC date range and Item3 holds the keywords.
    /// </summary>
    async void OnSearchLogsClicked(Tuple<DateTime?,DateTime?,string> searchParameter)
    {
        _startDateTime = searchParameter.Item1;
        _endDateTime = searchParameter.Item2;
        _keywords = searchParameter.Item3;
        await RefreshLicenseLogsAsync();
    }
}
