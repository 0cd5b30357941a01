/*
 * Blazor component, rendered in code, that lets the user choose a license file and send its text
 * to the server to replace the current license. On initialization it publishes a signal asking the
 * product detail view to close. Choosing a file only stores the reference in _selectedLicenseFile.
 * The update button later reads that file, passes the text to LicenseService.UpdateLicenseAPI and
 * reports the result in toasts. The card's collapse and maximize state uses the inherited
 * _isExtanded and _isReduced fields and their handlers.
 */
using System;
using System.IO;
using Allanor.WaveManager.Client.Services.HttpServices.LicenseServices;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.LicenseComponents
{
    public class LocalLicenseManagementComponent : WMComponentBase
    {
        [Inject]
        private LicenseService _licenseService          { get; set; }
        [Inject]
        private IStringLocalizer<LocalLicenseManagementComponent> _localize           { get; set; }

        [Inject]
        private IToastService _toastService             { get; set; }

        [Inject]
        private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Null until the user picks a file; it is not reset after an update, so a second click
        /// submits the same file again.
        /// </summary>
        private IBrowserFile _selectedLicenseFile = null;

        protected override void OnInitialized()
        {
            // Published before base initialization, so the close request goes out before this
            // component's first render.
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());

            base.OnInitialized();
        }

        private void HandleLicenseFileSelection(InputFileChangeEventArgs e)
        {
            // Only keeps the file reference; nothing is read until the update button is clicked,
            // and the next render shows the file name in the label.
            _selectedLicenseFile = e.File;
        }

        /// <summary>
        /// async void fits the Action overload of EventCallback.Factory.Create, so Blazor does not
        /// await it and does not re-render when it ends; every exception is caught inside and the
        /// finally block re-renders explicitly.
        /// </summary>
        private async void OnUpdateLicenseClickedAsync()
        {
            try
            {
                // With no file selected no toast is shown; only the finally re-render runs.
                if (_selectedLicenseFile != null)
                {
                    // 512000 bytes is the maximum size allowed; a larger file makes the stream
                    // throw, and the catch below turns that into an error toast.
                    using (Stream stream = _selectedLicenseFile.OpenReadStream( 512000)) // Limite à 512 Ko
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Lire le contenu du fichier en base64        
                        string fileBase64Content = await reader.ReadToEndAsync();                        

                        // An empty file stops here with an error toast, and the return still runs
                        // the finally block; content that is only whitespace passes this check and
                        // is sent.
                        if (string.IsNullOrEmpty(fileBase64Content))
                        {
                            // Afficher le toast si le fichier est vide
                            _toastService.ShowError(_localize["The license file is invalid"]);
                            return;
                        }

                        // License update
                        var updateLicenseResponse = await _licenseService.UpdateLicenseAPI(fileBase64Content);
                        if (updateLicenseResponse != null)
                        {
                            // Any value other than true takes the error branch; the dynamic error
                            // text becomes part of the localizer key, so it normally finds no
                            // entry and IStringLocalizer returns the key text as is.
                            if (updateLicenseResponse.IsUpdated == true)
                            {
                                // Display success toast
                                _toastService.ShowSuccess(_localize["The license was successfully updated"]);
                            }
                            else
                            {
                                // Display error toast
                                _toastService.ShowError(_localize["Failed to update license, error : " + updateLicenseResponse.ErrorMessage]);
                            }
                        }
                        else
                        {
                            // No response from server, display error toast
                            _toastService.ShowError(_localize["No response from server"]);                            
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Same key pattern as the update error: the exception message ends up in the toast
                // with the prefix left untranslated.
                _toastService.ShowError(_localize["An error has occured, error : " + exc.Message]);
            }
            finally
            {
                // Needed because the handler is not awaited, so toasts and the file label would
                // otherwise not refresh.
                StateHasChanged();
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to source position, so the renderer's diff
        /// matches elements across renders even when the optional collapse button is skipped.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12 mb-3");

            builder.OpenElement(2, "div");
            // "collapsed-card" is added only when the card is not maximized and is reduced, for
            // example _isExtanded=false and _isReduced=true; any other combination leaves just a
            // trailing space.
            builder.AddAttribute(3, "class", "card p-0 m-0 " + (_isExtanded || !_isReduced ? "" : "collapsed-card"));

            // Card header
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card-header d-flex flex-row align-items-center");

            builder.OpenElement(6, "h3");
            builder.AddAttribute(7, "class", "smallcaps");
            builder.AddContent(8, _localize["License selection"].Value);
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "card-tools ms-auto d-flex flex-row align-items-center");
            // The collapse button is hidden while the card is maximized, which leaves only the
            // maximize toggle.
            if (!_isExtanded)
            {
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "type", "button");
                builder.AddAttribute(13, "class", "btn btn-tool");
                builder.AddAttribute(14, "data-card-widget", "collapse");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnReduceModeChanged));
                builder.AddMarkupContent(16, "<i class=\"fas fa-minus\"></i>");
                builder.CloseElement();
            }
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "btn btn-tool");
            builder.AddAttribute(20, "data-card-widget", "maximize");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnExtandModeChanged));
            builder.AddMarkupContent(22, "<i class=\"fas fa-expand\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();

            // Card body
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "card-body m-0 p-0 overflow-auto");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "form-group m-0 p-3");

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "form-group");

            builder.OpenElement(29, "label");
            builder.AddAttribute(30, "for", "licenseInputFile");
            builder.AddContent(31, _localize["Select a new license file (.bin)"].Value);
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "custom-file");

            builder.OpenComponent<InputFile>(34);
            // This id matches the label's for attribute, so clicking the label opens the file
            // picker.
            builder.AddComponentParameter(35, "id", "licenseInputFile");
            builder.AddComponentParameter(36, "class", "custom-file-input");
            builder.AddComponentParameter(37, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleLicenseFileSelection));
            builder.CloseComponent();

            builder.OpenElement(38, "label");
            builder.AddAttribute(39, "class", "custom-file-label");
            builder.AddAttribute(40, "style", "overflow: hidden;");
            // A null name, meaning no file chosen yet, renders no text.
            builder.AddContent(41, _selectedLicenseFile?.Name);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "class", "btn btn-primary");
            builder.AddAttribute(44, "type", "button");
            // Wires the async void update handler; see the note on OnUpdateLicenseClickedAsync
            // about re-rendering.
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnUpdateLicenseClickedAsync));
            builder.AddContent(46, _localize["Update License"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Closes the card element, and the next line closes the outer column div.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
