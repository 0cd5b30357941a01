/*
 * Keeps the worker's license state in the operational repository and tells other services when it
 * changes. Reads return product licenses, the newest license status, and the license number
 * granted by the newest activated license. Writes update or insert these records and then
 * broadcast signals through the inter-service client. The two Try methods pass their writes to
 * PerformAtomicOperations as one list and broadcast only when it returns true. Every broadcast
 * carries the event id, the event serialized as JSON, and the client id from the launch settings.
 */
using System.Linq.Expressions;
using System.Text.Json;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class LicenseBL : IWmWorkerBL
    {
        private readonly ILogger<LicenseBL> _logger;
        private readonly IStringLocalizer<LicenseBL> _localize;
        private readonly IOperationalRepository _repository;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        public LicenseBL(ILogger<LicenseBL> logger, IStringLocalizer<LicenseBL> localize, IOperationalRepository repository,
            IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
        }

        /// <summary>
        /// Updates the status and inserts the activated license in a single call to
        /// PerformAtomicOperations. On true it sends the activated-license signal and then the
        /// status signal. On false it sends nothing and returns false.
        /// </summary>
        internal bool TryToAddActivatedLicense(LicenseStatus updatedLicenseStatus, ActivatedLicense activatedLicense)
        {
            var isSuccessfullyUpdated = _repository.PerformAtomicOperations(new()
            {
                (dbContext) =>
                {
                    _repository.PerformAtomicUpdatePart(dbContext, updatedLicenseStatus);
                },
                (dbContext) =>
                {
                    _repository.PerformAtomicInsertionPart(dbContext, activatedLicense);
                }
            });

            if (isSuccessfullyUpdated)
            {
                HandleActivatedLicenseDataChanges();
                HandleLicenseStatusChanges();
            }

            return isSuccessfullyUpdated;
        }

        /// <summary>
        /// Uses the same pattern for the status plus a range of product licenses. On success it
        /// sends one status signal, then one product signal per list entry, so an empty list yields
        /// only the status signal.
        /// </summary>
        internal bool TryToUpdateLicenses(LicenseStatus updatedLicenseStatus, List<ProductLicense> updatedProductLicenses)
        {
            var isSuccessfullyUpdated = _repository.PerformAtomicOperations(new()
            {
                (dbContext) =>
                {
                    _repository.PerformAtomicUpdatePart(dbContext, updatedLicenseStatus);
                },
                (dbContext) =>
                {
                    _repository.PerformAtomicRangeUpdatePart(dbContext, updatedProductLicenses);
                }
            });

            if (isSuccessfullyUpdated)
            {
                HandleLicenseStatusChanges();
                foreach (var productLicense in updatedProductLicenses)
                {
                    HandleProductLicenseChanges(productLicense);
                }
            }

            return isSuccessfullyUpdated;
        }

        internal List<ProductLicense> GetAllProductLicenses()
        {
            return _repository.GetAll<ProductLicense>();
        }

        internal ProductLicense? GetProductLicense(string productId)
        {
            return _repository.GetById<ProductLicense>(productId);
        }

        internal List<ProductLicense> GetFilteredProductLicenses(Expression<Func<ProductLicense, bool>> filterExpression)
        {
            return _repository.Where(filterExpression);
        }

        internal void UpdateLicenseStatus(LicenseStatus updatedLicenseStatus)
        {
            _repository.Update(updatedLicenseStatus);
            HandleLicenseStatusChanges();
        }

        /// <summary>
        /// Takes the last element the repository returns for LicenseStatus. A null or empty result
        /// gives LicenseStatus.GetDefaultValue(), which is returned but not stored, unlike in
        /// InitializeLicenseStatus.
        /// </summary>
        internal LicenseStatus GetCurrentLicenseStatus()
        {
            var currentLicenseStatus = _repository.GetAll<LicenseStatus>()?.LastOrDefault();

            return currentLicenseStatus ?? LicenseStatus.GetDefaultValue();
        }

        /// <summary>
        /// Ensures a status row exists: when there is none, it stores the default value and stops.
        /// </summary>
        internal void InitializeLicenseStatus()
        {
            var currentLicenseStatus = _repository.GetAll<LicenseStatus>()?.LastOrDefault();

            if (currentLicenseStatus == null)
            {
                var licenseStatus = LicenseStatus.GetDefaultValue();
                _repository.Insert(licenseStatus);
                return;
            }

            // A status whose last update time is still the Unix epoch has its AvailableNumber
            // aligned with the default license number. For example, a stored value that differs
            // from that number is overwritten and saved, while an equal value causes no write.
            if (currentLicenseStatus.LastUpdateDateTime_Utc == DateTime.UnixEpoch)
            {
                var minSupportedLicenseNumber = ActivatedLicense.GetDefaultNumber();
                if (currentLicenseStatus.AvailableNumber != minSupportedLicenseNumber)
                {
                    currentLicenseStatus.AvailableNumber = minSupportedLicenseNumber;
                    _repository.Update(currentLicenseStatus);
                }
            }
        }

        internal void AddProductLicense(ProductLicense productLicense)
        {
            _repository.Insert(productLicense);
        }

        internal void AddMultipleProductLicenses(IEnumerable<ProductLicense> productLicenses)
        {
            _repository.InsertRange(productLicenses);
        }

        internal void DeleteProductLicense(ProductLicense productLicense)
        {
            _repository.Delete(productLicense);
        }

        /// <summary>
        /// Builds the ActivatedLicenseUpdated signal with no properties set and sends it to all
        /// receivers through SendToAll.
        /// </summary>
        internal void HandleActivatedLicenseDataChanges()
        {
            var @event = new ActivatedLicenseUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = @event.GetId(),
                Payload = JsonSerializer.Serialize(@event),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }

        internal void HandleLicenseStatusChanges()
        {
            var @event = new LicenseStatusUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = @event.GetId(),
                Payload = JsonSerializer.Serialize(@event),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }

        /// <summary>
        /// Sends a ProductUpdated signal; the callers here invoke it once per changed product
        /// license.
        /// </summary>
        private void HandleProductLicenseChanges(ProductLicense productLicense)
        {
            var @event = new ProductUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = @event.GetId(),
                Payload = JsonSerializer.Serialize(@event),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }

        /// <summary>
        /// Reads the last stored activated license and checks its data against its signature with
        /// LicenseTools. When the check passes it returns the license number from that data. When
        /// there is no license or the check fails, it falls back to
        /// ActivatedLicense.GetDefaultNumber().
        /// </summary>
        internal int GetCurrentSupportedLicenseNumber()
        {
            var currentActivatedLicense = _repository.GetAll<ActivatedLicense>()?.LastOrDefault();

            if (currentActivatedLicense != null)
            {
                var (isDataValid, usedLicense, _) = LicenseTools.CheckAndGetLicenseData(currentActivatedLicense.Data, currentActivatedLicense.Signature);
                if (isDataValid)
                {
                    return usedLicense;
                }
            }

            return ActivatedLicense.GetDefaultNumber();
        }

        /// <summary>
        /// Writes through UpdateRange rather than PerformAtomicOperations, then sends the status
        /// signal followed by one product signal per license.
        /// </summary>
        internal void UpdateMultipleProductLicenses(IEnumerable<ProductLicense> productLicenses)
        {
            _repository.UpdateRange(productLicenses);
            HandleLicenseStatusChanges();
            foreach (var productLicense in productLicenses)
            {
                HandleProductLicenseChanges(productLicense);
            }
        }
    }
}
