using System.Collections;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Tools;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public partial class ProductExportComponent : ComponentBase
    {
        #region Parameters
        /// <summary>
        /// The Modal to close
        /// </summary>
        [CascadingParameter] BlazoredModalInstance? _blazoredModalInstance { get; set; }
        /// <summary>
        /// Product to export
        /// </summary>
        [Parameter] public ProductVM[] ProductVMs { get; set; }
        #endregion
        #region Services and inject attributes
        [Inject] IStringLocalizer<ProductExportComponent> _localize { get; set; }
        [Inject] IJSRuntime _jsRuntime { get; set; }
        #endregion

        #region Attributes
        private bool _isExportedWithGroup = true;
        #endregion

        #region methods
        /// <summary>
        /// Generates a CSV file of the products
        /// </summary>
        private async void OnExportClicked()
        {
            try
            {
                IEnumerable? groupedDatas = null;
                if (this._isExportedWithGroup)
                {
                    // With grouping on, the CSV helper receives an IGrouping per GroupLabel; with
                    // it off, it receives a flat sequence. Both go to GetCsvStream as a
                    // non-generic IEnumerable.
                    groupedDatas = ProductVMs.Select(p => new ExportedProductVM(p)).GroupBy(p => p.GroupLabel);
                }
                else
                {
                    groupedDatas = ProductVMs.Select(p => new ExportedProductVM(p));
                }                
                MemoryStream memoryStream = ExportTools.GetCsvStream(groupedDatas);
                // ToArray copies only the bytes written to the stream, without the unused
                // buffer capacity. The file name includes the short date in the current
                // culture's format.
                await _jsRuntime.InvokeVoidAsync("SaveFileUsingTypedContent", $"Products_{DateTime.Now.ToShortDateString()}.csv", memoryStream.ToArray(), "text/csv;charset=utf-8");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Cannot export license logs using HTML format, error: {ex.Message}");
            }
            // The modal closes whether or not the export succeeded, because failures are only
            // written to the console.
            await this._blazoredModalInstance.CloseAsync();
        }
        #endregion

    }
}
