using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;

using System.Linq.Expressions;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.BigDataServices
{
    /// <summary>
    /// Runs the periodic retention work. Licence checks decide which products lose old records.
    /// </summary>
    public class BigDataService : IBigDataService, IOperationalService
    {
        #region : Fields

        private readonly IServiceProvider _rootServiceProvider;
        private readonly ILogger _logger;

        #endregion

        #region : Constructors

        public BigDataService(IServiceProvider serviceProvider, ILogger<BigDataService> logger)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
        }

        #endregion

        #region : Properties
        
        /// <summary>
        /// This value sets this service's place in the order of operational service initialization.
        /// </summary>
        public int InitializationOrder { get => 8; }
        public string Name { get => "BigDataService"; }

        #endregion

        #region : Method    

        public void Initialize()
        {
            _logger.LogDebug("Initialize BigDataService");

            // The licence service and settings are taken from the root provider once and reused on
            // every pass. Scoped data services are instead resolved per pass through a new scope.
            _licenseService = _rootServiceProvider.GetRequiredService<ILicenseService>();
            _settingBL = _rootServiceProvider.GetRequiredService<SettingBL>();
        }

        public void Start()
        {
            _logger.LogDebug("Start BigDataService");

            // Fire and forget: Start returns at once, and the returned task is never observed. An
            // exception that escapes the loop is therefore not reported here.
            _ = ManageBigDataAsync();
        }

        public void Stop()
        {
            _logger.LogDebug("Stop BigDataService");
        }

        #endregion

        #region : IBigDataService

        public async Task ManageBigDataAsync()
        {
            DateTime firstDateTime = DateTime.Now;
            // Aligns the schedule to one minute past the hour. For example, a start at 14:37:20
            // gives 14:01:00, and adding an hour makes the first periodic run 15:01:00.
            DateTime nextIteration = new(firstDateTime.Year, firstDateTime.Month, firstDateTime.Day, firstDateTime.Hour, 1, 0);
            nextIteration = nextIteration.AddHours(1);

            await CleanOldBigDataAsync();
            await ArchiveOldBigDataAsync();
            // Temporary files are cleaned only here, once per start. The hourly loop below never
            // calls this again.
            await CleanExpiredTemporaryFilesAsync();

            TimeSpan timeBeforeNextIteration = nextIteration - DateTime.Now;
            // The startup pass can outlast the time left before the aligned slot. In that case the
            // delay is skipped and the loop starts at once, because a negative TimeSpan other than
            // -1 ms would make Task.Delay throw.
            if (timeBeforeNextIteration > TimeSpan.Zero)
            {
                await Task.Delay(timeBeforeNextIteration);
            }

            // Each step catches and logs its own exceptions, so a failing pass never ends the
            // loop. The loop has no cancellation, so Stop leaves it running.
            while (true)
            {
                await CleanOldBigDataAsync();
                await ArchiveOldBigDataAsync();

                nextIteration = DateTime.Now;
                // The delay is computed again after each pass, which keeps runs at minute 1 of the
                // next hour however long the pass took. For example, a pass ending at 16:03:10
                // waits until 17:01:00. A pass that ran more than about an hour would give a
                // negative delay, and Task.Delay would throw out of the loop.
                await Task.Delay(new DateTime(nextIteration.Year, nextIteration.Month, nextIteration.Day, nextIteration.Hour, 1, 0).AddHours(1) - DateTime.Now);
            }
        }

        private ILicenseService _licenseService;
        private SettingBL _settingBL;

        /// <summary>
        /// Clean BigData if storage depth time is over, and if the customer product does not has license to keep records in data base forever.
        /// For each customer product, get customer's storage depth time setting data, get the customer's license data of each custmer product and remove gnss, wirless, Bandwitdh, wave manager logs, 
        /// system logs and big data archives records depending on the customer's license and his storage depth.
        /// </summary>
        public async Task CleanOldBigDataAsync()
        {
            try
            {
                using IServiceScope scope = _rootServiceProvider.CreateScope();
                // get customer's data storage depth in number of days
                CollectSetting setting = _settingBL.GetCurrentSetting<CollectSetting>();
                // The cutoff is in UTC so that it matches the *_Utc columns it is compared
                // against. For example, a DataStorageDepth_D of 30 removes records produced 30 or
                // more days before the moment of the pass, because the comparisons below use <=.
                DateTime outdatedDateTime_Utc = DateTime.UtcNow.AddDays(-setting.DataStorageDepth_D);
                // get each customer's product list.
                ProductBL productBL = scope.ServiceProvider.GetService<ProductBL>();
                // This is a deferred query. Each Where below enumerates it again and calls
                // GetAllProducts once per feature.
                IEnumerable<string> storedProductIds = productBL.GetAllProducts().Select(p => p.Id);
                // check if the customer has licensed GNSS
                ProductRecordBL productRecordBL = scope.ServiceProvider.GetService<ProductRecordBL>();
                // The ids are materialised into a list so the filter expression captures a fixed
                // set. When every product holds the licence, the list is empty and the delete call
                // is skipped.
                List<string> nonLicensiedProductIds = [.. storedProductIds.Where(pId => !_licenseService.IsAuthorized(pId, ELicensedFeature.Gnss))];
                if (nonLicensiedProductIds.Any())
                {
                    // if not licensied, delete record if storage depth is over.
                    await productRecordBL.RemoveFilteredGnssRecordsAsync((Expression<Func<GnssRecord, bool>>)(gnssRecord => nonLicensiedProductIds.Contains(gnssRecord.ProductId) && gnssRecord.ProductionDateTime_Utc <= outdatedDateTime_Utc));
                }
                // check if the customer has licensed wireless
                WirelessInterfaceRecordBL wirelessInterfaceRecordBL = scope.ServiceProvider.GetService<WirelessInterfaceRecordBL>();
                // Licences are checked feature by feature. A product licensed for one feature can
                // still lose records of another feature in the same pass.
                nonLicensiedProductIds = [.. storedProductIds.Where(pId => !_licenseService.IsAuthorized(pId, ELicensedFeature.Wireless))];
                if (nonLicensiedProductIds.Any())
                {
                    // if not licensied, delete record if storage depth is over.
                    await wirelessInterfaceRecordBL.RemoveFilteredWirelessInterfaceRecordsAsync((Expression<Func<WirelessInterfaceRecord, bool>>)(wirelessInterfaceRecord => nonLicensiedProductIds.Contains(wirelessInterfaceRecord.ProductId) && wirelessInterfaceRecord.ProductionDateTime_Utc <= outdatedDateTime_Utc));
                }
                // check if the customer has licensed wireless roaming
                nonLicensiedProductIds = [.. storedProductIds.Where(pId => !_licenseService.IsAuthorized(pId, ELicensedFeature.Roaming))];
                if (nonLicensiedProductIds.Any())
                {
                    // if not licensied, delete record if storage depth is over.
                    await wirelessInterfaceRecordBL.RemoveFilteredRoamingRecordsAsync((Expression<Func<RoamingRecord, bool>>)(roamingRecord => nonLicensiedProductIds.Contains(roamingRecord.ProductId) && roamingRecord.ProductionDateTime_Utc <= outdatedDateTime_Utc));
                }
                // check if the customer has licensed Cellular
                nonLicensiedProductIds = [.. storedProductIds.Where(pId => !_licenseService.IsAuthorized(pId, ELicensedFeature.Cellular))];
                if (nonLicensiedProductIds.Any())
                {
                    // if not licensied, delete record if storage depth is over.
                    CellularElementRecordBL cellularRecordBL = scope.ServiceProvider.GetService<CellularElementRecordBL>();
                    await cellularRecordBL.RemoveFilteredCellularElementRecordsAsync((Expression<Func<CellularElementRecord, bool>>)(cellularElementRecord => nonLicensiedProductIds.Contains(cellularElementRecord.ProductId) && cellularElementRecord.ProductionDateTime_Utc <= outdatedDateTime_Utc));
                }
                // check if the customer has licensed Bandwidth Management
                nonLicensiedProductIds = [.. storedProductIds.Where(pId => !_licenseService.IsAuthorized(pId, ELicensedFeature.BandWidth))];
                if (nonLicensiedProductIds.Any())
                {
                    // if not licensied, delete record if storage depth is over.
                    BandwidthRecordBL bandWidthRecordBL = scope.ServiceProvider.GetService<BandwidthRecordBL>();
                    await bandWidthRecordBL.RemoveFilteredBandwidthRecordsAsync((Expression<Func<BandwidthRecord, bool>>)(bandwidthRecord => nonLicensiedProductIds.Contains(bandwidthRecord.ProductId) && bandwidthRecord.ProductionDateTime_Utc <= outdatedDateTime_Utc));
                }
                // check if the customer has licensed Wave Manager logs
                nonLicensiedProductIds = [.. storedProductIds.Where(pId => !_licenseService.IsAuthorized(pId, ELicensedFeature.WaveManagerLog))];
                if (nonLicensiedProductIds.Any())
                {
                    // if not licensied, delete record if storage depth is over.
                    LogBL logBL = scope.ServiceProvider.GetService<LogBL>();
                    // Wave Manager logs are aged on CreationDateTime_Utc, while the other record
                    // types use ProductionDateTime_Utc.
                    await logBL.RemoveFilteredLogsAsync<Wmlog>((Expression<Func<Wmlog, bool>>)(wmLog => nonLicensiedProductIds.Contains(wmLog.ProductId) && wmLog.CreationDateTime_Utc <= outdatedDateTime_Utc));
                }
                // check if the customer has licensed System logs
                nonLicensiedProductIds = [.. storedProductIds.Where(pId => !_licenseService.IsAuthorized(pId, ELicensedFeature.SystemLog))];
                if (nonLicensiedProductIds.Any())
                {
                    // if not licensied, delete record if storage depth is over.
                    LogBL logBL = scope.ServiceProvider.GetService<LogBL>();
                    await logBL.RemoveFilteredLogsAsync<Syslog>((Expression<Func<Syslog, bool>>)(syslog => nonLicensiedProductIds.Contains(syslog.ProductId) && syslog.ProductionDateTime_Utc <= outdatedDateTime_Utc));
                }
                // check if the customer has licensed big data archive 
                nonLicensiedProductIds = [.. storedProductIds.Where(pId => !_licenseService.IsAuthorized(pId, ELicensedFeature.BigDataArchive))];
                if (nonLicensiedProductIds.Any())
                {
                    // if not licensied, delete record if storage depth is over.
                    BigDataArchiveBL bigDataArchiveBL = scope.ServiceProvider.GetService<BigDataArchiveBL>()!;
                    // An archive is removed only once its whole covered range, measured by
                    // ToDateTime_Utc, is older than the cutoff.
                    await bigDataArchiveBL.RemoveFilteredBigDataArchivesAsync((Expression<Func<BigDataArchive, bool>>)(a => nonLicensiedProductIds.Contains(a.ProductId) && a.ToDateTime_Utc <= outdatedDateTime_Utc));
                }
            }
            catch (Exception exception)
            {
                // Only the message is logged, and any exception stops the remaining feature
                // deletions for this pass. Deletions already awaited stay done, and the next
                // hourly pass retries the rest.
                _logger.LogError("Error during cleaning records, error " + exception.Message);
            }
        }

        /// <summary>
        /// Archive big data older than 'data storage depth' setting.
        /// </summary>
        public async Task ArchiveOldBigDataAsync()
        {
            try
            {
                using IServiceScope scope = _rootServiceProvider.CreateScope();
                BigDataArchiveBL bigDataArchiveBL = scope.ServiceProvider.GetService<BigDataArchiveBL>()!;
                await bigDataArchiveBL.ArchiveOldBigDataAsync();
            }
            catch (Exception exception)
            {
                _logger.LogError("BigDataService : Cannot archive big data error: " + exception.Message);
            }
        }

        /// <summary>
        /// Remove temporary files that have expiration date is older that now.
        /// </summary>
        public async Task CleanExpiredTemporaryFilesAsync()
        {
            try
            {
                using IServiceScope scope = _rootServiceProvider.CreateScope();
                TemporaryFileBL temporaryFileBL = scope.ServiceProvider.GetService<TemporaryFileBL>()!;
                await temporaryFileBL.RemoveExpiredTemporaryFilesAsync();
            }
            catch (Exception exception)
            {
                _logger.LogError("BigDataService : Cannot clear tmp files error: " + exception.Message);
            }
        }
        #endregion
    }
}
