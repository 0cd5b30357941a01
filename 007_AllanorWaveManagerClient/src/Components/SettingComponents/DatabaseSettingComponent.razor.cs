/*
 * Builds an administrator settings card in code, with no Razor markup: one fieldset uploads a
 * product catalog file and the other resets selected kinds of database data after a confirmation
 * modal. HandleSelection stores the files picked in the file input, and UpdateCatalog later sends
 * the first of them through the catalog service. The two checkboxes write straight into the
 * request DTO created in OnInitialized, and ResetDatabaseAsync sends that same DTO to the database
 * service. While a reset runs, the whole form is replaced by a spinner. Every outcome, whether
 * success, server failure, missing response or exception, is reported as a toast.
 */
#nullable enable
using Allanor.WaveManager.Client.Components.SharedComponents;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Database;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Client.Services.HttpServices;
using Allanor.WaveManager.Client.Services.HttpServices.DatabaseServices;


namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    [Authorize(Policy = "IsAdministrator")]
    public class DatabaseSettingComponent : WMComponentBase
    {
        /// <summary>
        /// Set to true only after the user confirms a reset, and set back to false once the call
        /// ends. While it is true, BuildRenderTree shows the spinner instead of both fieldsets, so
        /// neither button can be clicked again mid-reset.
        /// </summary>
        private bool _isResettingInProgress = false;

        // HTML IInputFile does not allow to set the content of the input file -> no filename
        private string? _selectedCatalogFileName;
        /// <summary>
        /// Null until the first selection, then replaced on every change of the file input;
        /// UpdateCatalog reads it but never clears it, so the same file can be sent again.
        /// </summary>
        private IReadOnlyList<IBrowserFile>? _selectedCatalogFiles;

        /// <summary>
        /// The injected services use default! only to satisfy nullable analysis; the framework
        /// assigns them before OnInitialized runs.
        /// </summary>
        [Inject]
        private IStringLocalizer<DatabaseSettingComponent> _localize { get; set; } = default!;

        [Inject]
        private DatabaseService _databaseService { get; set; } = default!;

        [Inject]
        private CatalogService _catalogService { get; set; } = default!;

        [Inject]
        private IToastService _toastService { get; set; } = default!;

        [Inject]
        private IModalService _modalService { get; set; } = default!;

        /// <summary>
        /// Cleared only after a reset the server reports as successful.
        /// </summary>
        [Inject]
        private LocalStoreService _localsettings { get; set; } = default!;


        // Various object to pass to the web API
        private ResetDatabaseRequestDTO? _resetDatabaseRequestDTO;

        /// <summary>
        /// Runs before the first render, which matters because BuildRenderTree and
        /// ResetDatabaseAsync dereference the DTO with ! and would throw if it were still null.
        /// </summary>
        protected override void OnInitialized()
        {
            // A single instance lives for the component's lifetime, so checkbox choices persist
            // across re-renders and repeated resets.
            _resetDatabaseRequestDTO = new ResetDatabaseRequestDTO();
        }

        /// <summary>
        /// Called by the InputFile OnChange callback wired in BuildRenderTree; the EventCallback
        /// re-renders afterwards, so the label shows the new name.
        /// </summary>
        private void HandleSelection(InputFileChangeEventArgs e)
        {
            _selectedCatalogFiles = e.GetMultipleFiles();
            // For a single file named cat.bin the label reads cat.bin; for three files it reads "3
            // files", a text that is not localized.
            _selectedCatalogFileName = _selectedCatalogFiles.Count == 1 ? _selectedCatalogFiles[0].Name : _selectedCatalogFiles.Count.ToString() + " files";
        }

        /// <summary>
        /// Being async void and wrapped as an Action callback, the click returns at the first
        /// await, so the framework's automatic re-render happens before the upload ends. The
        /// finally block's StateHasChanged is what shows the result. If no file was selected,
        /// nothing is sent and no toast appears.
        /// </summary>
        private async void UpdateCatalog()
        {
            try
            {
                // Only the first selected file is sent
                IBrowserFile? _localselectedCatalogFile = _selectedCatalogFiles?.FirstOrDefault();
                if (_localselectedCatalogFile != null)
                {
                    // Update catalog
                    UpdateOperationResponseDTO? operationResponse = await _catalogService.UpdateCatalogsAPI(_localselectedCatalogFile);
                    // Process operation response
                    if (operationResponse != null)
                    {
                        // IsUpdated is checked only when a response object came back; a null
                        // response is reported separately below.
                        if (operationResponse.IsUpdated)
                        {
                            _toastService.ShowSuccess(_localize["The product catalog has been successfully updated"]);
                        }
                        else
                        {
                            // The server's message is concatenated into the localizer key, so
                            // unless a resource with that exact key exists, the localizer returns
                            // the concatenated text itself.
                            _toastService.ShowError(_localize["Failed to update product catalog, error : " + operationResponse.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
            catch (Exception e)
            {
                _toastService.ShowError(_localize["An error has occured, error : " + e.Message]);
            }
            finally
            {
                // Runs on every path, including the empty-selection path, so the UI always
                // reflects the latest state.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Same async void pattern as UpdateCatalog, so the method triggers its own re-renders with
        /// StateHasChanged rather than relying on the click callback.
        /// </summary>
        private async void ResetDatabaseAsync()
        {
            // Both checkboxes unchecked means there is nothing to reset, so the user gets an error
            // toast and no modal is opened.
            if (!_resetDatabaseRequestDTO!.IsResetOperationalDataEnabled && !_resetDatabaseRequestDTO!.IsResetBigDataEnabled)
            {
                _toastService.ShowError(_localize["You must select at least one data type to reset"]);
                return;
            }

            // sets a modal window and display results on confirmation
            var parameters = new ModalParameters();
            // Value turns the LocalizedString into a plain string for the ConfirmationComponent's
            // Text parameter.
            parameters.Add("Text", _localize["Do you really want to reset the selected data ?"].Value);
            // Display confirmation modal
            var messageForm = _modalService.Show<ConfirmationComponent>(_localize["Reset Database"], parameters);
            // waiting for confirmation modal close
            ModalResult? modalResult = await messageForm.Result;

            // result is not cancelled
            if (modalResult != null && modalResult.Cancelled == false)
            {
                // Only the exact data string OKResult continues; a closed modal with any other
                // data does nothing and shows no message.
                if (modalResult.Data?.ToString() == "OKResult")
                {
                    // The flag is raised and a render forced before the API await so the spinner
                    // is already visible while the request is in flight.
                    _isResettingInProgress = true;
                    StateHasChanged();


                    try
                    {
                        // Reset Db
                        ResetOperationResponseDTO? operationResponse
                            = await _databaseService.ResetDatabaseAPI(_resetDatabaseRequestDTO);

                        // Cleared as soon as the response arrives so the form returns before the
                        // result toasts; the finally block clears it again for the exception path.
                        _isResettingInProgress = false;
                        StateHasChanged();
                        // Process operation response
                        if (operationResponse != null)
                        {
                            if (operationResponse.IsReset)
                            {
                                _toastService.ShowSuccess(_localize["The selected data has been reset successfully"]);

                                // clear local storage
                                await _localsettings.ClearCurrentAsync();
                            }
                            else
                            {
                                _toastService.ShowError(_localize["An error has occured, error : " + operationResponse.ErrorMessage]);
                            }
                        }
                        else
                        {
                            _toastService.ShowError(_localize["No response from server"]);
                        }
                    }
                    catch (Exception e)
                    {
                        _toastService.ShowError(_localize["An error has occured, error : " + e.Message]);
                    }
                    finally
                    {
                        _isResettingInProgress = false;
                        StateHasChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals, unique per source position, which Blazor's diffing
        /// depends on. The spinner branch uses 4 and the form branch uses 5 to 63, so new elements
        /// need fresh numbers rather than renumbering existing ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card me-md-2");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body overflow-auto");

            // Either branch replaces the whole card body, so neither button exists while a reset
            // is in progress.
            if (_isResettingInProgress)
            {
                builder.OpenComponent<SpinnerComponent>(4);
                builder.CloseComponent();
            }
            else
            {
                // Product catalogs
                builder.OpenElement(5, "fieldset");
                builder.AddAttribute(6, "class", "form-group border p-3");
                builder.OpenElement(7, "legend");
                builder.AddAttribute(8, "class", "w-auto h3");
                builder.AddContent(9, _localize["Product catalogs"].Value);
                builder.CloseElement();

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "form-group");
                builder.OpenElement(12, "label");
                builder.AddAttribute(13, "for", "catalogInputFile");
                builder.AddContent(14, _localize["Select a product catalogs file (.bin):"].Value);
                builder.CloseElement();

                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "custom-file");
                builder.OpenComponent<InputFile>(17);
                builder.AddComponentParameter(18, "id", "catalogInputFile");
                builder.AddComponentParameter(19, "class", "custom-file-input");
                // Passes the InputFile's change event to HandleSelection, which fills the label
                // rendered just below.
                builder.AddComponentParameter(20, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleSelection));
                builder.CloseComponent();
                builder.OpenElement(21, "label");
                builder.AddAttribute(22, "class", "custom-file-label");
                builder.AddAttribute(23, "style", "overflow: hidden;");
                // Null before any selection, which renders an empty label.
                builder.AddContent(24, _selectedCatalogFileName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(25, "button");
                builder.AddAttribute(26, "class", "btn btn-primary mb-2");
                // UpdateCatalog uploads whatever HandleSelection last stored.
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateCatalog));
                builder.AddContent(28, _localize["Update catalogs"].Value);
                builder.CloseElement();
                builder.CloseElement();

                // Database
                builder.OpenElement(29, "fieldset");
                builder.AddAttribute(30, "class", "form-group border p-3");
                builder.OpenElement(31, "legend");
                builder.AddAttribute(32, "class", "w-auto h3");
                builder.AddContent(33, _localize["Database"].Value);
                builder.CloseElement();

                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "form-group");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "form-check");
                builder.OpenComponent<InputCheckbox>(38);
                builder.AddComponentParameter(39, "class", "form-check-input");
                builder.AddComponentParameter(40, "id", "IsResetOperationalDataEnabled");
                // Value, ValueChanged and ValueExpression together are what @bind-Value would
                // generate; the expression identifies the bound property for the input component.
                builder.AddComponentParameter(41, "Value", _resetDatabaseRequestDTO!.IsResetOperationalDataEnabled);
                builder.AddComponentParameter(42, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
                {
                    // Writes directly into the shared DTO, which is the only place
                    // ResetDatabaseAsync reads the operational-data choice from.
                    _resetDatabaseRequestDTO!.IsResetOperationalDataEnabled = value;
                }));
                builder.AddComponentParameter(43, "ValueExpression", (Expression<Func<bool>>)(() => _resetDatabaseRequestDTO!.IsResetOperationalDataEnabled));
                builder.CloseComponent();
                builder.OpenElement(44, "label");
                builder.AddAttribute(45, "for", "IsResetOperationalDataEnabled");
                builder.AddContent(46, _localize["Operational data"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "form-group");
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "form-check");
                builder.OpenComponent<InputCheckbox>(51);
                builder.AddComponentParameter(52, "class", "form-check-input");
                builder.AddComponentParameter(53, "id", "IsResetBigDataEnabled");
                // Same three-part binding as the first checkbox, this time for the time-series
                // flag.
                builder.AddComponentParameter(54, "Value", _resetDatabaseRequestDTO!.IsResetBigDataEnabled);
                builder.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<bool>(this, value =>
                {
                    _resetDatabaseRequestDTO!.IsResetBigDataEnabled = value;
                }));
                builder.AddComponentParameter(56, "ValueExpression", (Expression<Func<bool>>)(() => _resetDatabaseRequestDTO!.IsResetBigDataEnabled));
                builder.CloseComponent();
                builder.OpenElement(57, "label");
                builder.AddAttribute(58, "for", "IsResetBigDataEnabled");
                builder.AddContent(59, _localize["Time series data"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(60, "button");
                builder.AddAttribute(61, "class", "btn btn-primary mb-2");
                // ResetDatabaseAsync checks both flags before showing the confirmation modal.
                builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetDatabaseAsync));
                builder.AddContent(63, _localize["Reset database"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the card-body and card divs opened at the top, outside both branches, so they
            // are balanced whichever branch rendered.
            builder.CloseElement();
            builder.CloseElement();
        }

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;
    }
}
