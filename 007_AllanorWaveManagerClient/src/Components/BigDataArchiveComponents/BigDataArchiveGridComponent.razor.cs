/*
 * Shows a paged, selectable list of stored big data archives fetched from an API, filtered by data
 * type, product, product item and an optional date range, with export through presigned URLs and
 * deletion after a modal confirmation. It can also open a local ZIP archive, read its metadata and
 * pass the parent closures that decompress its content on demand. Stored archive ids (as strings)
 * and local archive hashes share one set of opened identifiers, so a second open of the same
 * archive only shows an info toast. RefreshBigDataArchivesAsync runs on initialization and after
 * each successful delete, and it resets paging each time.
 */
using Allanor.WaveManager.Client.Components.BigDataArchiveComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedComponents.PageEventArgs;
using Allanor.WaveManager.Client.Services.HttpServices.LoggingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Operational.BigDataArchives;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.BigDataArchiveComponents
{
    public partial class BigDataArchiveGridComponent<TLocalDataType> : WMComponentBase where TLocalDataType : class
    {
        /// <summary>
        /// Passed to the JS helper TriggerFileSelection as the id of the file input element to
        /// open.
        /// </summary>
        private const string LOCAL_BIG_DATA_ARCHIVE_INPUT_FILE_ID = "localBigDataArchiveInputFile";

        #region Injections

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        #endregion

        #region Parameters

        [Parameter]
        public string Description { get; set; } = "List of archives";

        [Parameter]
        public string CssClass { get; set; } = "";

        [Parameter]
        public EBigDataType DataType { get; set; }

        [Parameter]
        public string ProductId { get; set; }

        [Parameter]
        public int? ProductItemId { get; set; }

        /// <summary>
        /// Raised on the first open of a stored archive, after its Description has been set to a
        /// localized label.
        /// </summary>
        [Parameter]
        public EventCallback<StoredBigDataArchiveVM> ViewStoredBigDataArchiveDataRequested { get; set; }

        /// <summary>
        /// Raised on the first open of a local archive; the view model's delegates read the archive
        /// bytes held in memory.
        /// </summary>
        [Parameter]
        public EventCallback<LocalBigDataArchiveVM<TLocalDataType>> ViewLocalBigDataArchiveDataRequested { get; set; }

        #endregion

        #region Private fields

        /// <summary>
        /// Holds the full result of the last refresh and stays null until the first refresh
        /// completes; selection and paging work on this whole list.
        /// </summary>
        private List<StoredBigDataArchiveVM> _bigDataArchiveVMs;
        private SortingGrid<StoredBigDataArchiveVM> _sortingGrid;

        /// <summary>
        /// Entries are only added here and never removed, so an archive stays marked as opened for
        /// the life of the component.
        /// </summary>
        private HashSet<string> _openedBigDataArchives = new HashSet<string>();
        private bool _isLoadingLocalArchiveDataInProgress = false;
        private int _currentPage;
        private int _pageSize = 50;
        /// <summary>
        /// Count of the whole fetched list, not of the current page.
        /// </summary>
        private int _totalSize;
        /// <summary>
        /// Date bounds used by the refresh; a null bound is sent as null.
        /// </summary>
        private DateTime? _fromDateTime;
        private DateTime? _toDateTime;

        #endregion

        #region Injected services

        [Inject]
        private BigDataArchiveService _bigDataArchiveService { get; set; }

        [Inject]
        private IStringLocalizer<BigDataArchiveGridComponent<TLocalDataType>> _localize { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        [Inject]
        private IModalService _modalService { get; set; }

        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        #endregion

        #region Lifecycle

        protected override async Task OnInitializedAsync()
        {
            await RefreshBigDataArchivesAsync();
        }

        /// <summary>
        /// Refreshes the list of stored big data archives by fetching from the API using the selected date range.
        /// </summary>
        private async Task RefreshBigDataArchivesAsync()
        {
            // ToUniversalTime treats a DateTime of unspecified kind as local time, so filter
            // values picked in local time are shifted to UTC before the request.
            var storedBigDataArchiveDTOs = await _bigDataArchiveService.GetFilteredBigDataArchivesAPI(new FilteredBigDataArchiveRequestDTO
            {
                DataType = DataType,
                ProductId = ProductId,
                ProductItemId = ProductItemId,
                FromDateTime_Utc = _fromDateTime?.ToUniversalTime(),
                ToDateTime_Utc = _toDateTime?.ToUniversalTime()
            });

            // The service result is projected without a null check, so it must return a sequence
            // even when it finds no archives.
            _bigDataArchiveVMs = storedBigDataArchiveDTOs.Select(a => new StoredBigDataArchiveVM(a)).ToList();

            // Paging goes back to the first page because the new list may be shorter: for example,
            // with 120 archives on page index 2 at size 50, a delete that leaves 90 would point at
            // an empty page.
            _currentPage = 0;
            _totalSize = _bigDataArchiveVMs.Count;

            // An explicit render is needed because this also runs after deletes, following awaited
            // calls inside event handlers.
            StateHasChanged();
        }

        #endregion

        #region Events

        /// <summary>
        /// Only the page index changes; the list is not fetched again.
        /// </summary>
        private async void OnPageChanged(PageNumberChangeEventArgs args)
        {
            _currentPage = args.CurrentPage;

            StateHasChanged();
        }

        private async void OnPageSizeChanged(PageSizeChangeEventArgs args)
        {
            // The page index is reset because the old index can fall past the end at the new size:
            // page index 2 at size 50 starts at row 100, but with 120 rows a size of 100 leaves
            // only index 0 and 1.
            _currentPage = 0;
            _pageSize = args.PageSize;

            StateHasChanged();
        }

        private void onSelectAllClicked()
        {
            // Copies the grid's select-all state to every archive in the list, including those on
            // other pages.
            _bigDataArchiveVMs.ForEach(a => a.IsSelected = _sortingGrid.IsAllSelected);
            StateHasChanged();
        }

        private async Task OnViewBigDataArchiveDataRequested(StoredBigDataArchiveVM bigDataArchiveVM)
        {
            // The id is turned into a string so it can share the opened set with local archive
            // hashes.
            string identifier = bigDataArchiveVM.Id.ToString();

            if (!_openedBigDataArchives.Contains(identifier))
            {
                _openedBigDataArchives.Add(identifier);
                // The interpolated text is itself the localizer key, so a translation only matches
                // the exact dates and type that were formatted.
                bigDataArchiveVM.Description = _localize[$"{DataType.GetDescription()} from {bigDataArchiveVM.FromDateTimeDescription} to {bigDataArchiveVM.ToDateTimeDescription}"];

                await ViewStoredBigDataArchiveDataRequested.InvokeAsync(bigDataArchiveVM);
            }
            else
            {
                _toastService.ShowInfo(_localize["This archive data is already opened"]);
            }
        }

        private async Task OnExportBigDataArchiveRequested(int bigDataArchiveId)
        {
            // A null result is treated as an unreachable server, while a non-null result that is
            // not available carries its own error message.
            var result = await _bigDataArchiveService.ExportBigDataArchiveFileAPI(bigDataArchiveId);

            if (result != null)
            {
                if (result.IsAvailable)
                {
                    // The browser download is left to the JS helper, which receives only the
                    // presigned URL.
                    await _jsRuntime.InvokeVoidAsync("SaveFileUsingPresignedURL", result.PresignedUrl);
                }
                else
                {
                    _toastService.ShowError(_localize["Cannot export the big data archive file, error : " + result.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["Cannot export the big data archive file, the server is unreachable"]);
            }
        }

        private async Task OnExportSelectedBigDataArchivesClicked()
        {
            try
            {
                // Selection covers all pages, not just the one shown.
                var selectedList = _bigDataArchiveVMs.Where(s => s.IsSelected).ToList();
                if (!selectedList.Any())
                {
                    _toastService.ShowWarning(_localize["Please select at least one archive"]);
                    return;
                }

                var results = await _bigDataArchiveService.ExportMultipleBigDataArchivesAPI(selectedList.Select(a => a.Id).ToArray());
                // Each result is handled on its own, so one failed archive shows an error toast
                // while the others still download; a thrown exception from the service or from
                // interop stops the loop and is caught below.
                foreach (var result in results)
                {
                    if (result.IsAvailable)
                    {
                        await _jsRuntime.InvokeVoidAsync("SaveFileUsingPresignedURL", result.PresignedUrl);
                    }
                    else
                    {
                        _toastService.ShowError(_localize[$"Cannot export the big data archive file for {result.Id}, error : {result.ErrorMessage}"]);
                    }
                }
            }
            catch (Exception ex)
            {
                _toastService.ShowError(_localize["Failed to export the selected archives, error : " + ex.Message]);
            }
        }

        private async Task OnDeleteBigDataArchiveRequested(int bigDataArchiveId)
        {
            // The plain string is taken so the modal parameter gets the text rather than the
            // LocalizedString.
            var text = _localize["Do you really want to remove the selected archive ?"].Value;

            var modalParameters = new ModalParameters();
            modalParameters.Add(nameof(ConfirmationComponent.Text), text);

            var modal = _modalService.Show<ConfirmationComponent>(_localize["Remove selected archive"], modalParameters);
            // Waits until the user closes the confirmation modal.
            var modalResult = await modal.Result;

            if (modalResult != null && !modalResult.Cancelled)
            {
                // Deletion runs only when the modal returns data equal to "OKResult"; a cancel or
                // any other data does nothing.
                if (modalResult.Data?.ToString() == "OKResult")
                {
                    var result = await _bigDataArchiveService.DeleteBigDataArchiveAPI(bigDataArchiveId);

                    // The delete result is used without a null check.
                    if (result.IsDeleted)
                    {
                        _toastService.ShowSuccess(_localize["The selected archive has been successfully removed"]);

                        await RefreshBigDataArchivesAsync();
                    }
                    else
                    {
                        _toastService.ShowError(_localize["Failed to remove the selected archive, error : " + result.ErrorMessage]);
                    }
                }
            }
        }

        private async Task OnDeleteSelectedBigDataArchivesClicked()
        {
            // The selection is captured before the modal opens, so the ids sent are the ones
            // selected when the button was clicked.
            var selectedBigDataArchiveVMs = _bigDataArchiveVMs.Where(s => s.IsSelected).ToList();
            if (!selectedBigDataArchiveVMs.Any())
            {
                _toastService.ShowWarning(_localize["Please select at least one archive"]);
                return;
            }

            var text = _localize["Are you sure you want to remove the selected archives?"].Value;

            var modalParameters = new ModalParameters();
            modalParameters.Add(nameof(ConfirmationComponent.Text), text);

            var modal = _modalService.Show<ConfirmationComponent>(_localize["Remove selected archives"], modalParameters);
            var modalResult = await modal.Result;

            if (modalResult != null && !modalResult.Cancelled)
            {
                if (modalResult.Data?.ToString() == "OKResult")
                {
                    try
                    {
                        // No per-archive result is inspected; only an exception counts as a
                        // failure, and in that case the list is not refreshed.
                        await _bigDataArchiveService.DeleteMultipleBigDataArchivesAPI(selectedBigDataArchiveVMs.Select(a => a.Id).ToArray());

                        await RefreshBigDataArchivesAsync();
                    }
                    catch (Exception ex)
                    {
                        _toastService.ShowError(_localize["Failed to remove the selected archives, error : " + ex.Message]);
                    }
                }
            }
        }

        #endregion

        #region Local big data archive loading

        /// <summary>
        /// Triggers the underlying HTML input element for file selection by invoking a JS helper function.
        /// </summary>
        private async Task OnOpenBigDataArchiveClicked()
        {
            await _jsRuntime.InvokeVoidAsync("TriggerFileSelection", LOCAL_BIG_DATA_ARCHIVE_INPUT_FILE_ID);
        }

        /// <summary>
        /// Handles the InputFile change event. Reads the selected ZIP file, deserializes its metadata, and
        /// raises ViewLocalBigDataArchiveDataRequested with accessors to the archive content.
        /// </summary>
        private async Task OnLocalBigDataArchiveFileSelected(InputFileChangeEventArgs e)
        {
            // The spinner flag is set and rendered before the file is read, so the overlay shows
            // during the copy and metadata parse; it is cleared at the end on every path, and an
            // exception from reading or parsing is shown as an error toast.
            _isLoadingLocalArchiveDataInProgress = true;
            StateHasChanged();

            try
            {

            // Only the first selected file is used.
            var file = e.FileCount > 0 ? e.File : null;
            // The extension check is case-sensitive, so a name ending in ".ZIP" takes the invalid
            // file type branch.
            if (file != null && file.Name.EndsWith(".zip"))
            {
                // On s'assure que le stream est bien fermé avant le changement d'onglet
                byte[] compressedStreamArray;
                BigDataArchiveMetaData deserializedBigDataArchiveMetaData;
                using (var compressedStream = new MemoryStream())
                {
                    // The read is capped at 10 * 1024 * 1024 = 10,485,760 bytes; reading a larger
                    // file throws and ends in the catch with an error toast.
                    await file.OpenReadStream(maxAllowedSize: 10 * 1024 * 1024).CopyToAsync(compressedStream);

                    // The bytes are copied into an array so the delegates below can still use them
                    // after the memory stream is disposed.
                    compressedStreamArray = compressedStream.ToArray();
                    deserializedBigDataArchiveMetaData = BigDataArchiveTools.GetBigDataArchiveMetadataFromCompressedData(compressedStreamArray, DataType);

                    // Metadata whose data type differs from the component's DataType is rejected
                    // as an invalid archive.
                    if (deserializedBigDataArchiveMetaData.DataType == DataType)
                    {
                        // Local archives are keyed by the hash from their metadata, so the same
                        // file opened twice is caught even if it was renamed.
                        if (!_openedBigDataArchives.Contains(deserializedBigDataArchiveMetaData.Hash))
                        {
                            _openedBigDataArchives.Add(deserializedBigDataArchiveMetaData.Hash);

                            // GetAllData and GetIndexedData capture the byte array and the
                            // metadata, so decompression happens only when the parent calls them,
                            // and each call works from the same bytes.
                            await ViewLocalBigDataArchiveDataRequested.InvokeAsync(new LocalBigDataArchiveVM<TLocalDataType>
                            {
                                CreationDateTime_Utc = deserializedBigDataArchiveMetaData.CreationDateTime_Utc,
                                FromDateTime_Utc = deserializedBigDataArchiveMetaData.FromDateTime_Utc,
                                ToDateTime_Utc = deserializedBigDataArchiveMetaData.ToDateTime_Utc,
                                Description = _localize[$"Local {DataType.GetDescription()} ({deserializedBigDataArchiveMetaData.FromDateTime_Utc.ToLocalTime().ToString()} to {deserializedBigDataArchiveMetaData.ToDateTime_Utc.ToLocalTime().ToString()})"],
                                Chunks = deserializedBigDataArchiveMetaData.Chunks,
                                GetAllData = () => BigDataArchiveTools.GetBigDataArchiveContent<TLocalDataType>(compressedStreamArray, deserializedBigDataArchiveMetaData),
                                GetIndexedData = (indexedRequest, startUtcDateTimeSelector) => BigDataArchiveTools.GetIndexedBigDataArchiveContentFromCompressedData(compressedStreamArray, deserializedBigDataArchiveMetaData, indexedRequest, startUtcDateTimeSelector)
                            });
                        }
                        else
                        {
                            _toastService.ShowInfo(_localize["This archive data is already opened"]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["Invalid " + DataType.GetDescription() + " archive"]);
                    }
                }
            }
            else
            {
                _toastService.ShowError(_localize["Invalid file type. Please select a ZIP file."]);
            }

            }
            catch (Exception ex)
            {
                _toastService.ShowError(_localize["Failed to load the local archive, error : " + ex.Message]);
            }
            finally
            {
                // Runs on success, on rejection and on failure alike, so the loading overlay never
                // stays visible.
                _isLoadingLocalArchiveDataInProgress = false;
                StateHasChanged();
            }
        }

        #endregion
    }
}
