/*
 * Renders an administrator settings page with two tools: uploading a product catalog file and
 * resetting chosen categories of stored data. The page's markup is built in code rather than in
 * Razor markup. Two checkboxes write into a reset request object, and a file input stores the
 * picked file; the two button handlers read that shared state and call the catalog and database
 * HTTP services. A reset runs only after a confirmation modal, and while it runs a flag swaps the
 * whole form for a spinner. Every outcome is reported as a toast, and a successful reset also
 * clears the current entry of the local store.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.DatabaseServices;
using Allanor.WaveManager.Client.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Database;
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

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// The route comes from PAGE_URL, and only users who satisfy the "IsAdministrator"
    /// authorization policy can open it.
    /// </summary>
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsAdministrator")]
    public class DatabaseSettingPage : WMComponentBase
    {
        [Inject] private IStringLocalizer<DatabaseSettingPage> _localize { get; set; } = null!;

        [Inject] private DatabaseService _databaseService { get; set; } = null!;
        [Inject] private CatalogService _catalogService { get; set; } = null!;
        [Inject] private IToastService _toastService { get; set; } = null!;
        [Inject] private IModalService _modalService { get; set; } = null!;

        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        /// <summary>
        /// BuildRenderTree reads this flag; while it is true the card body holds only the spinner,
        /// so neither button can be clicked during a reset.
        /// </summary>
        bool _isResettingInProgress = false;
        
        [Inject] private LocalStoreService _localsettings { get; set; } = null!;

        /// <summary>
        /// Stays null until the user picks a file, and UpdateCatalog does nothing while it is null.
        /// </summary>
        IBrowserFile _selectedCatalogFile = null!;
        /// <summary>
        /// Holds the two checkbox values that ResetDatabaseAsync sends to the server.
        /// </summary>
        ResetDatabaseRequestDTO _resetDatabaseRequestDTO = null!;

        public const string PAGE_URL = "/Settings/Database";

        /// <summary>
        /// The request object is created before the first render because BuildRenderTree reads its
        /// flags straight away.
        /// </summary>
        protected override void OnInitialized()
        {
            _resetDatabaseRequestDTO = new ResetDatabaseRequestDTO();
        }

        /// <summary>
        /// Only the first file is kept. A change event with zero files clears the selection, which
        /// empties the name label and turns the Update button into a no-op.
        /// </summary>
        private void HandleSelection(InputFileChangeEventArgs e)
        {
            _selectedCatalogFile = e.FileCount > 0 ? e.File : null;
        }

        /// <summary>
        /// Handler for the Update button. Because it is async void, nothing awaits it, so every
        /// exception is caught here and shown as a toast. The finally block re-renders the page
        /// whatever the outcome.
        /// </summary>
        private async void UpdateCatalog()
        {
            try
            {
                if (_selectedCatalogFile != null)
                {
                    // A null response and a response with IsUpdated false are reported
                    // differently: "No response from server" for the first, the server's error
                    // message for the second.
                    UpdateOperationResponseDTO? updateOperationResponse = await _catalogService.UpdateCatalogsAPI(_selectedCatalogFile);
                    if (updateOperationResponse != null)
                    {
                        if (updateOperationResponse.IsUpdated)
                        {
                            _toastService.ShowSuccess(_localize["The product catalog has been successfully updated"]);
                        }
                        else
                        {
                            // The server's message is joined into the lookup key itself, so the
                            // localizer receives the whole combined string as its key.
                            _toastService.ShowError(_localize["Failed to update product catalog, error : " + updateOperationResponse.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
            catch (Exception ex)
            {
                _toastService.ShowError(_localize["An error has occured, error : " + ex.Message]);
            }
            finally
            {
                StateHasChanged();
            }
        }

        /// <summary>
        /// The flow is: check that at least one data type is chosen, ask for confirmation, send the
        /// request, then report the result.
        /// </summary>
        private async void ResetDatabaseAsync()
        {
            // For example, with both checkboxes cleared the user gets an error toast, and no modal
            // or request follows.
            if (_resetDatabaseRequestDTO.IsResetOperationalDataEnabled == false && _resetDatabaseRequestDTO.IsResetBigDataEnabled == false)
            {
                _toastService.ShowError(_localize["You must select at least one data type to reset"]);
            }
            else
            {
                ModalParameters modalParameters = new ModalParameters();
                modalParameters.Add(nameof(ConfirmationComponent.Text), _localize["Do you really want to reset the selected data ?"].Value);
                // Awaiting the modal's Result pauses this method until the user closes the dialog.
                ModalResult modalResult = await _modalService.Show<ConfirmationComponent>(_localize["Reset Database"], modalParameters).Result;

                if (modalResult != null)
                {
                    if (modalResult.Cancelled == false)
                    {
                        // The reset goes ahead only when the modal was not cancelled and its data,
                        // as a string, matches OKResult. Any other result ends the method without
                        // a message.
                        if (modalResult.Data?.ToString() == ConfirmationComponent.ModalResult.OKResult.ToString())
                        {
                            // The flag is set and the page re-rendered before the request is
                            // awaited, so the spinner shows for the whole call.
                            _isResettingInProgress = true;
                            StateHasChanged();

                            try
                            {
                                ResetOperationResponseDTO? resetOperationResponse = await _databaseService.ResetDatabaseAPI(_resetDatabaseRequestDTO);
                                // The flag is cleared as soon as the response arrives, so the form
                                // comes back before the toast. The finally block clears it again
                                // to cover the exception path.
                                _isResettingInProgress = false;
                                StateHasChanged();

                                if (resetOperationResponse != null)
                                {
                                    if (resetOperationResponse.IsReset)
                                    {
                                        _toastService.ShowSuccess(_localize["The selected data has been reset successfully"]);
                                        // Runs only after a successful reset, and after the
                                        // success toast has been queued.
                                        await _localsettings.ClearCurrentAsync();
                                    }
                                    else
                                    {
                                        _toastService.ShowError(_localize["An error has occured, error : " + resetOperationResponse.ErrorMessage]);
                                    }
                                }
                                else
                                {
                                    _toastService.ShowError(_localize["No response from server"]);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Handle exception
                                _toastService.ShowError(_localize["An error has occured, error : " + ex.Message]);
                            }
                            finally
                            {
                                _isResettingInProgress = false;
                                StateHasChanged();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The sequence numbers are fixed literals for each call site. Blazor matches frames
        /// between renders by these numbers, so they must not be computed or reused for different
        /// call sites.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "p-3 m-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-body overflow-auto");

            // Only the content inside the card body switches. The section, container, card and
            // card-body elements are opened and closed on both branches.
            if (_isResettingInProgress)
            {
                builder.OpenComponent<SpinnerComponent>(8);
                builder.CloseComponent();
            }
            else
            {
                // Product catalogs
                builder.OpenElement(9, "fieldset");
                builder.AddAttribute(10, "class", "form-group border p-3");
                builder.OpenElement(11, "legend");
                builder.AddAttribute(12, "class", "w-auto h3");
                builder.AddContent(13, _localize["Product catalogs"].Value);
                builder.CloseElement();

                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "form-group");
                builder.OpenElement(17, "label");
                builder.AddAttribute(18, "for", "catalogInputFile");
                builder.AddContent(19, _localize["Select a product catalogs file (.bin):"].Value);
                builder.CloseElement();

                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "custom-file");
                builder.OpenComponent<InputFile>(23);
                builder.AddAttribute(24, "id", "catalogInputFile");
                builder.AddAttribute(25, "class", "custom-file-input");
                // Passing this as the receiver lets Blazor re-render the page after
                // HandleSelection runs, which refreshes the file-name label below.
                builder.AddAttribute(26, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleSelection));
                builder.CloseComponent();

                builder.OpenElement(28, "label");
                builder.AddAttribute(29, "class", "custom-file-label");
                builder.AddAttribute(30, "style", "overflow: hidden;");
                // Shows the chosen file's name; a null selection writes no text.
                builder.AddContent(31, _selectedCatalogFile?.Name);
                builder.CloseElement();
                // These two closes end the custom-file div and the form-group div, so the button
                // below sits directly inside the catalog fieldset.
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "class", "btn btn-primary mb-2");
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateCatalog));
                builder.AddContent(36, _localize["Update catalogs"].Value);
                builder.CloseElement();
                // Closes the product catalogs fieldset.
                builder.CloseElement();

                // Database
                builder.OpenElement(37, "fieldset");
                builder.AddAttribute(38, "class", "form-group border p-3");
                builder.OpenElement(39, "legend");
                builder.AddAttribute(40, "class", "w-auto h3");
                builder.AddContent(41, _localize["Database"].Value);
                builder.CloseElement();

                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "form-group");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "form-check");
                builder.OpenComponent<InputCheckbox>(47);
                builder.AddAttribute(48, "class", "form-check-input");
                builder.AddAttribute(49, "id", "IsResetOperationalDataEnabled");
                // Value, ValueChanged and ValueExpression together give InputCheckbox its two-way
                // binding. ValueChanged writes into the request object, so ResetDatabaseAsync
                // always reads the current state of the checkbox.
                builder.AddAttribute(50, "Value", _resetDatabaseRequestDTO.IsResetOperationalDataEnabled);
                builder.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _resetDatabaseRequestDTO.IsResetOperationalDataEnabled = value));
                builder.AddAttribute(52, "ValueExpression", (Expression<Func<bool>>)(() => _resetDatabaseRequestDTO.IsResetOperationalDataEnabled));
                builder.CloseComponent();

                builder.OpenElement(54, "label");
                builder.AddAttribute(55, "for", "IsResetOperationalDataEnabled");
                builder.AddContent(56, _localize["Operational data"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "form-group");
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "form-check");
                builder.OpenComponent<InputCheckbox>(62);
                builder.AddAttribute(63, "class", "form-check-input");
                builder.AddAttribute(64, "id", "IsResetBigDataEnabled");
                // Same binding pattern as the operational data checkbox, here for the
                // IsResetBigDataEnabled flag, labelled "Time series data".
                builder.AddAttribute(65, "Value", _resetDatabaseRequestDTO.IsResetBigDataEnabled);
                builder.AddAttribute(66, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _resetDatabaseRequestDTO.IsResetBigDataEnabled = value));
                builder.AddAttribute(67, "ValueExpression", (Expression<Func<bool>>)(() => _resetDatabaseRequestDTO.IsResetBigDataEnabled));
                builder.CloseComponent();

                builder.OpenElement(69, "label");
                builder.AddAttribute(70, "for", "IsResetBigDataEnabled");
                builder.AddContent(71, _localize["Time series data"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(73, "button");
                builder.AddAttribute(74, "class", "btn btn-primary mb-2");
                // Starts the confirmation and reset flow in ResetDatabaseAsync.
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetDatabaseAsync));
                builder.AddContent(76, _localize["Reset database"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the card body, card, container and section, in the reverse order of opening.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
