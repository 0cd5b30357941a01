/*
 * Exports the products passed into a modal dialog. It builds one request from their ids, asks the
 * export service for the file bytes, and passes them base64-encoded to a JavaScript saveAsFile
 * function. The dated file name gets an extension that follows the format held on the request. The
 * request object lives as long as the component, so the format set on it before the click decides
 * the extension. The cascading modal instance is closed when the export attempt ends, whether or
 * not data came back.
 */
using Allanor.WaveManager.Client.Services.HttpServices.ExportServices;
using Allanor.WaveManager.Shared.DTO.Export;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Linq;

namespace Allanor.WaveManager.Client.Components.ExportComponents
{
    public partial class ExportComponent : ComponentBase
    {
        /// <summary>
        /// Needs the component to be shown inside a Blazored modal, because OnExportClicked always
        /// ends by closing this instance.
        /// </summary>
        [CascadingParameter] private BlazoredModalInstance _blazoredModalInstance { get; set; }
        [Parameter] public ProductDTO[] Products { get; set; }
        [Inject] IStringLocalizer<ExportComponent> _localize { get; set; }
        [Inject] IJSRuntime _jsRuntime { get; set; }
        [Inject] ExportService _exportService { get; set; }
        /// <summary>
        /// Kept across clicks, and only ProductIds is overwritten on each click, so Eformat and any
        /// other field set on it carry over.
        /// </summary>
        private ExportProductRequestDTO _exportProductRequestDTO = new ExportProductRequestDTO();
        private async void OnExportClicked()
        {
            // Ids are rebuilt from Products on every click, one per product in the same order.
            _exportProductRequestDTO.ProductIds = Products.Select(p => p.Id).ToArray();

            var exportData = await _exportService.GetExportedDataAPI(_exportProductRequestDTO);
            // A null or empty byte array skips the download, but the modal still closes below.
            if (exportData != null && exportData.Any())
            {
                // A format with no case here downloads nothing.
                switch (_exportProductRequestDTO.Eformat)
                {
                    case EExportFormat.Html:
                        // ToShortDateString follows the current culture's short date pattern, so
                        // the file name text depends on the browser's culture.
                        await _jsRuntime.InvokeVoidAsync("saveAsFile", $"Products_{DateTime.Now.ToShortDateString()}.html", Convert.ToBase64String(exportData));
                        break;
                    case EExportFormat.Csv:
                        await _jsRuntime.InvokeVoidAsync("saveAsFile", $"Products_{DateTime.Now.ToShortDateString()}.csv", Convert.ToBase64String(exportData));
                        break;
                    case EExportFormat.Excel:
                        await _jsRuntime.InvokeVoidAsync("saveAsFile", $"Products_{DateTime.Now.ToShortDateString()}.xlsx", Convert.ToBase64String(exportData));
                        break;
                    case EExportFormat.Pdf:
                        await _jsRuntime.InvokeVoidAsync("saveAsFile", $"Products_{DateTime.Now.ToShortDateString()}.html", Convert.ToBase64String(exportData));
                        break;
                }
            }
            // Reached after a download and also when no data came back.
            await _blazoredModalInstance.CloseAsync();
        }
    }
}
