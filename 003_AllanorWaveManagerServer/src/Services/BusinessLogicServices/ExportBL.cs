/*
 * Builds an in-memory export of selected products as HTML, CSV or Excel. Each call resolves
 * ProductBL from the stored provider and loads the requested ids. It then wraps each product in
 * ExportedProductData, optionally grouped, and passes the sequence to ExportService for the chosen
 * format. Failures and unknown formats both give null, and the empty ReinitCache, Initialize and
 * Reset methods leave nothing cached between calls.
 */
using Allanor.WaveManager.Server.Services.ExportServices;
using Allanor.WaveManager.Shared.DTO.Export;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;

using System.Collections;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Organizes product export BL methods
    /// </summary>
    public class ExportBL : ISingletonBL, IWmBL, IWmServerBL
    {
        readonly IServiceProvider _rootServiceProvider;
        readonly ILogger<ExportBL> _logger;
        readonly IStringLocalizer<ExportBL> _localize;
        Allanor.WaveManager.Server.Services.ExportServices.ExportService _exportService;
        readonly Allanor.WaveManager.Server.Services.BusinessLogicServices.ClientSettingBL _clientSettingBL;
        public int ResetOrder => 20;

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="logger"></param>
        /// <param name="localize"></param>
        public ExportBL(IServiceProvider serviceProvider, ILogger<ExportBL> logger, IStringLocalizer<ExportBL> localize, 
            Allanor.WaveManager.Server.Services.ExportServices.ExportService exportService, Allanor.WaveManager.Server.Services.BusinessLogicServices.ClientSettingBL clientSettingBL)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
            _localize = localize;
            _exportService = exportService;
            _clientSettingBL = clientSettingBL;
        }

        /// <summary>
        /// reinit cache date
        /// </summary>
        /// <param name="dueToUpdate"></param>
        public void ReinitCache(bool dueToUpdate = true)
        {
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Gets the exported data
        /// </summary>
        /// <param name="exportProductRequestDTO"></param>
        /// <returns></returns>
        public MemoryStream? GetExportedProductStream(ExportProductRequestDTO exportProductRequestDTO)
        {
            // Fetching and writing share one try, so an exception from ProductBL, the mapping or
            // ExportService gives the caller null, the same result as an unsupported format.
            try
            {
                MemoryStream? resultStream = null;
                IEnumerable? enumerable = null;

                // ExportBL is registered scoped: its provider is the request scope, whose
                // ApplicationContext names the client the products belong to.
                {
                    // GetService yields null when ProductBL is not registered; the ! only silences
                    // the compiler, so the next call would throw and land in the catch.
                    var productBL = _rootServiceProvider.GetService<ProductBL>()!;

                    // Grouped mode yields IGrouping items keyed by GroupLabel, and flat mode
                    // yields ExportedProductData items; both are held as non-generic IEnumerable,
                    // so each export method must accept either shape. Products labelled A, A and B
                    // become two groups, of two items and one.
                    if (exportProductRequestDTO.WithGroup)
                    {
                        enumerable = productBL.GetMultipleGroupedProducts(exportProductRequestDTO.ProductIds)
                            .Select(product => new ExportedProductData(product))
                            .GroupBy(exportedProduct => exportedProduct.GroupLabel);
                    }
                    else
                    {
                        // Select is deferred, so the ExportedProductData wrapping runs when the
                        // exporter enumerates the sequence, still inside the try.
                        enumerable = productBL.GetMultipleProducts(exportProductRequestDTO.ProductIds)
                            .Select(product => new ExportedProductData(product));
                    }
                }

                if (enumerable != null)
                {
                    // Each supported format writes into its own new MemoryStream, which is
                    // returned to and owned by the caller.
                    switch (exportProductRequestDTO.Eformat)
                    {
                        case EExportFormat.Html:
                            resultStream = new MemoryStream();
                            // Only the HTML exporter receives the current client setting.
                            _exportService.HtmlExport(resultStream, enumerable, _clientSettingBL.GetCurrentSetting());
                            break;

                        case EExportFormat.Csv:
                            resultStream = new MemoryStream();
                            _exportService.CsvExport(resultStream, enumerable);
                            break;

                        case EExportFormat.Excel:
                            resultStream = new MemoryStream();
                            _exportService.ExportExcel(resultStream, enumerable);
                            break;

                        default:
                            // Unknown formats return null without a log entry.
                            resultStream = null;
                            break;
                    }

                }

                return resultStream;
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not its type or stack trace.
                _logger.LogError("Cannot export products, error: " + e.Message);
                return null;
            }
        }

        public void Reset()
        {

        }


    }
}
