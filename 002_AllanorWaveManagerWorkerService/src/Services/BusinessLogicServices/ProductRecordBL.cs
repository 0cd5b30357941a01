/*
 * Tracks how much big-data storage a product uses against its licensed quota, and inserts and
 * deletes GNSS records through the big-data repository. For a status, each of seven data types is
 * counted as the size of its live rows plus the file sizes of its archives. The total is
 * subtracted from the licensed size, and the result is clamped at zero. The delete methods log and
 * swallow any exception, so callers cannot tell a failed delete from a successful one.
 */
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class ProductRecordBL : IWmWorkerBL
    {
        private readonly ILogger<ProductRecordBL> _logger;
        private readonly IStringLocalizer<ProductRecordBL> _localize;
        private readonly IBigDataRepository _repository;
        private readonly ILicenseService _licenseService;

        public ProductRecordBL(ILogger<ProductRecordBL> logger,IStringLocalizer<ProductRecordBL> localize, IBigDataRepository repository, ILicenseService licenseService)
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _licenseService = licenseService;
        }

        /// <summary>
        /// All records go to the repository in one InsertRange call. There is no try/catch here, so
        /// unlike the delete methods, a failure propagates to the caller.
        /// </summary>
        internal void AddGnssRecords(List<GnssRecord> gnssRecords)
        {
            _repository.InsertRange(gnssRecords);
        }


        internal ProductStorageStatus GetCurrentProductStorageStatus(string productId)
        {
            // The timestamp is taken once, before any of the size queries run.
            ProductStorageStatus status = new ProductStorageStatus() {LastUpdateDateTime_Utc = DateTime.UtcNow};
            status.LicensiedDataSize_B = _licenseService.GetProductLicensiedBigDataSize_B(productId);
            // Each type's byte count is the repository-reported size of the product's live rows
            // plus the summed FileSize_B of the BigDataArchive rows with the same type and
            // product. That makes two queries per type and fourteen in all.
            status.BigDataType2ByteSizes[EBigDataType.WirelessInterfaceRecords] = _repository.WhereSize_B<WirelessInterfaceRecord>(r => r.ProductId == productId) + _repository.Where<BigDataArchive>(a => a.DataType == EBigDataType.WirelessInterfaceRecords && a.ProductId == productId).Select(a => a.FileSize_B).Sum();
            status.BigDataType2ByteSizes[EBigDataType.RoamingRecords] = _repository.WhereSize_B<RoamingRecord>(r => r.ProductId == productId) + _repository.Where<BigDataArchive>(a => a.DataType == EBigDataType.RoamingRecords && a.ProductId == productId).Select(a => a.FileSize_B).Sum();
            status.BigDataType2ByteSizes[EBigDataType.GnssRecords] = _repository.WhereSize_B<GnssRecord>(r => r.ProductId == productId) + _repository.Where<BigDataArchive>(a => a.DataType == EBigDataType.GnssRecords && a.ProductId == productId).Select(a => a.FileSize_B).Sum();
            status.BigDataType2ByteSizes[EBigDataType.CellularElementRecords] = _repository.WhereSize_B<CellularElementRecord>(r => r.ProductId == productId) + _repository.Where<BigDataArchive>(a => a.DataType == EBigDataType.CellularElementRecords && a.ProductId == productId).Select(a => a.FileSize_B).Sum();
            status.BigDataType2ByteSizes[EBigDataType.BandwidthRecords] = _repository.WhereSize_B<BandwidthRecord>(r => r.ProductId == productId) + _repository.Where<BigDataArchive>(a => a.DataType == EBigDataType.BandwidthRecords && a.ProductId == productId).Select(a => a.FileSize_B).Sum();
            status.BigDataType2ByteSizes[EBigDataType.Syslogs] = _repository.WhereSize_B<Syslog>(l => l.ProductId == productId) + _repository.Where<BigDataArchive>(a => a.DataType == EBigDataType.Syslogs && a.ProductId == productId).Select(a => a.FileSize_B).Sum();
            status.BigDataType2ByteSizes[EBigDataType.Wmlogs] = _repository.WhereSize_B<Wmlog>(l => l.ProductId == productId) + _repository.Where<BigDataArchive>(a => a.DataType == EBigDataType.Wmlogs && a.ProductId == productId).Select(a => a.FileSize_B).Sum();
            // Example: licensed 1000 B, with 400 B live and 700 B archived, gives -100, so
            // AvailableDataSize_B becomes 0. An over-quota product shows zero, never a negative
            // value.
            long dataSize_B = status.LicensiedDataSize_B - status.BigDataType2ByteSizes.Values.Sum();
            status.AvailableDataSize_B = dataSize_B > 0 ? dataSize_B : 0;

            return status;
        }

        /// <summary>
        /// The filter is an expression tree, passed unchanged so the repository can apply it to the
        /// delete. Any exception is logged and not rethrown.
        /// </summary>
        internal void RemoveFilteredGnssRecords(System.Linq.Expressions.Expression<Func<GnssRecord, bool>> filterExpression)
        {
            try
            {
                _repository.DeleteWhere(filterExpression);
           }
            catch (Exception ex)
            {
                _logger.LogError($"Exception during removing filtered gnss records from the database, error: {ex.Message} type {ex.GetType()}");
            }
        }

        /// <summary>
        /// Same as RemoveFilteredGnssRecords, but awaits the repository's async delete. Exceptions
        /// from the awaited task are logged and swallowed the same way.
        /// </summary>
        internal async Task RemoveFilteredGnssRecordsAsync(System.Linq.Expressions.Expression<Func<GnssRecord, bool>> filterExpression)
        {
            try
            {
                await _repository.DeleteWhereAsync(filterExpression);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Exception during removing filtered gnss records from the database, error: {ex.Message} type {ex.GetType()}");
            }
        }
    }
}
