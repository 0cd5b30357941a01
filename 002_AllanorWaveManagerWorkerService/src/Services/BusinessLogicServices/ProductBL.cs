/*
 * Keeps product data in the operational repository and tells other services when it changes. Reads
 * go straight to the repository. Each write persists first and then broadcasts a signal to all
 * inter-service clients, tagged with this process's client id from launch settings. The two
 * association methods gather insert and delete steps as delegates over a shared db context and run
 * them in one atomic repository call. They signal only when that call succeeds, and only for the
 * kinds of data that were non-empty.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.NotificationServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using System.Linq;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices;
using System.Text.Json;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class ProductBL : IWmWorkerBL
    {
        private readonly Microsoft.Extensions.Logging.ILogger<ProductBL> _logger;

        private readonly IStringLocalizer<ProductBL> _localize;

        private readonly IOperationalRepository _repository;

        private readonly IInterServiceSignalClient _interServiceSignalClient;

        private readonly IUpdateService _updateService;

        private readonly IAlarmService _alarmService;

        private readonly INotificationService _notificationService;

        private readonly ILicenseService _licenseService;

        private readonly IDeploymentService _deploymentService;

        public ProductBL
        (
           Microsoft.Extensions.Logging.ILogger<ProductBL> logger,

           IStringLocalizer<ProductBL> localize,

           IOperationalRepository repository,

           IInterServiceSignalClient interServiceSignalClient,

           IUpdateService updateService,

           IAlarmService alarmService,

           INotificationService notificationService,

           ILicenseService licenseService,

           IDeploymentService deploymentService
        )
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
            _updateService = updateService;
            _alarmService = alarmService;
            _notificationService = notificationService;
            _licenseService = licenseService;
            _deploymentService = deploymentService;
        }

        #region Products methods

        /// <summary>
        /// ToList copies the repository's result into a new list, so the caller can change it
        /// without touching the source sequence.
        /// </summary>
        internal List<Product> GetAllProducts()
        {
            return _repository.GetAll<Product>().ToList();
        }

        internal Product GetProduct(string productId)
        {
            return _repository.GetById<Product>(productId);
        }

        internal List<Product> GetIdentifiedProducts(List<string> productIds)
        {
            // Filters products by membership in productIds. Each product is tested once, so a
            // repeated id still yields that product at most once, and an empty id list yields no
            // products.
            return _repository.Where<Product>(p => productIds.Contains(p.Id));
        }

        /// <summary>
        /// The change signal is sent only after InsertRange returns; if the insert throws, nothing
        /// is broadcast.
        /// </summary>
        internal void AddProducts(List<Product> products)
        {
            _repository.InsertRange<Product>(products);

            HandleProductDataChanges();
        }

        internal List<PendingProduct> GetAllPendingProducts()
        {
            return _repository.GetAll<PendingProduct>();
        }

        /// <summary>
        /// Each non-empty list adds one insertion part, in the order products, pending products,
        /// group assignments, licenses, and all parts run in a single atomic call. For example, two
        /// products with the other lists empty give one part, and on success only the product
        /// signal is sent. Licenses are inserted but never signalled here.
        /// </summary>
        internal bool TryToAssociateMultipleProducts(List<Product> newProducts, List<PendingProduct> newPendingProducts, List<GroupAssignment> newGroupAssignments, List<ProductLicense> newProductLicenses)
        {
            List<Action<WmDbContext>> transactionParts = new List<Action<WmDbContext>>();

            if (newProducts.Any())
            {
                transactionParts.Add((WmDbContext dbContext) => _repository.PerformAtomicRangeInsertionPart<Product>(dbContext, newProducts));
            }

            if (newPendingProducts.Any())
            {
                transactionParts.Add((WmDbContext dbContext) => _repository.PerformAtomicRangeInsertionPart<PendingProduct>(dbContext, newPendingProducts));
            }

            if (newGroupAssignments.Any())
            {
                transactionParts.Add((WmDbContext dbContext) => _repository.PerformAtomicRangeInsertionPart<GroupAssignment>(dbContext, newGroupAssignments));
            }

            if (newProductLicenses.Any())
            {
                transactionParts.Add((WmDbContext dbContext) => _repository.PerformAtomicRangeInsertionPart<ProductLicense>(dbContext, newProductLicenses));
            }

            // The parts are not run when they are added above; each delegate gets the shared
            // context only when PerformAtomicOperations invokes it.
            bool result = _repository.PerformAtomicOperations(transactionParts);

            // Signals are sent only when the atomic call reports success, so a failed batch
            // broadcasts nothing.
            if (result)
            {
                if (newProducts.Any())
                {
                    HandleProductDataChanges();
                }

                if (newPendingProducts.Any())
                {
                    HandlePendingProductDataChanges();
                }

                if (newGroupAssignments.Any())
                {
                    HandleGroupAssignementDataChanges();
                }
            }

            return result;
        }

        /// <summary>
        /// Same pattern as TryToAssociateMultipleProducts, except that the given pending products
        /// are deleted rather than inserted, within the same atomic call as the product, assignment
        /// and license insertions.
        /// </summary>
        internal bool TryToAssociateMultiplePendingProducts(List<Product> newProducts, List<PendingProduct> removedPendingProducts, List<GroupAssignment> newGroupAssignments, List<ProductLicense> newProductLicenses)
        {
            List<Action<WmDbContext>> transactionParts = new List<Action<WmDbContext>>();

            if (newProducts.Any())
            {
                transactionParts.Add((WmDbContext dbContext) => _repository.PerformAtomicRangeInsertionPart<Product>(dbContext, newProducts));
            }

            if (removedPendingProducts.Any())
            {
                transactionParts.Add((WmDbContext dbContext) => _repository.PerformAtomicRangeDeletionPart<PendingProduct>(dbContext, removedPendingProducts));
            }

            if (newGroupAssignments.Any())
            {
                transactionParts.Add((WmDbContext dbContext) => _repository.PerformAtomicRangeInsertionPart<GroupAssignment>(dbContext, newGroupAssignments));
            }

            if (newProductLicenses.Any())
            {
                transactionParts.Add((WmDbContext dbContext) => _repository.PerformAtomicRangeInsertionPart<ProductLicense>(dbContext, newProductLicenses));
            }


            bool result = _repository.PerformAtomicOperations(transactionParts);

            if (result)
            {
                if (newProducts.Any())
                {
                    HandleProductDataChanges();
                }

                // Removing pending products still counts as a pending-product change, so listeners
                // get the same signal as for an insertion.
                if (removedPendingProducts.Any())
                {
                    HandlePendingProductDataChanges();
                }

                if (newGroupAssignments.Any())
                {
                    HandleGroupAssignementDataChanges();
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the general product-updated signal, which carries no data, unlike
        /// UpdateMultipleProductStatuses, which sends per-product statuses.
        /// </summary>
        internal void UpdateMultipleProducts(List<Product> products)
        {
            _repository.UpdateRange<Product>(products);

            HandleProductDataChanges();
        }

        /// <summary>
        /// The status signal is built from the product objects passed in, not re-read from the
        /// repository after the update.
        /// </summary>
        internal void UpdateMultipleProductStatuses(List<Product> products)
        {
            _repository.UpdateRange<Product>(products);

            HandleProductStatusChanges(products);
        }

        /// <summary>
        /// Only removes the record and signals. HandleProductDeletion is separate and is not called
        /// here, so the update, notification and alarm services are not told by this method.
        /// </summary>
        internal void DeleteProduct(Product product)
        {
            _repository.Delete<Product>(product);

            HandleProductDataChanges();
        }

        /// <summary>
        /// Passes the id to the update, notification and alarm services in that order. It changes
        /// no repository data and sends no signal. If one service throws, the services after it are
        /// not called.
        /// </summary>
        internal void HandleProductDeletion(string productId)
        {
            _updateService.HandleProductDeletion(productId);
            _notificationService.HandleProductDeletion(productId);
            _alarmService.HandleProductDeletion(productId);
        }
        #endregion


        /// <summary>
        /// The signal has no product data, so receivers only learn that products changed and must
        /// reload them. The payload is the signal serialized with default JSON options.
        /// </summary>
        internal void HandleProductDataChanges()
        {
            ProductUpdatedInterServiceSignal signal = new ProductUpdatedInterServiceSignal();

            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = signal.GetId(),
                Payload = JsonSerializer.Serialize(signal, (JsonSerializerOptions?)null),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }

        private void HandleProductStatusChanges(List<Product> products)
        {
            // One item per product, each calling the license service for its level. Three products
            // mean three license lookups and one message.
            ProductStatusUpdatedInterServiceSignal signal = new ProductStatusUpdatedInterServiceSignal()
            {
                Statuses = products.Select(p => new ProductStatusInterServiceSignalItem
                {
                    ProductId = p.Id,
                    Status = p.CurrentStatus,
                    ProductLicenseLevel = _licenseService.GetProductLicenseLevel(p.Id)
                }).ToList()
            };

            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = signal.GetId(),
                Payload = JsonSerializer.Serialize(signal, (JsonSerializerOptions?)null),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }

        /// <summary>
        /// Same message shape as the product signal, with an empty pending-product signal as the
        /// payload.
        /// </summary>
        internal void HandlePendingProductDataChanges()
        {
            PendingProductUpdatedInterServiceSignal signal = new PendingProductUpdatedInterServiceSignal();

            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = signal.GetId(),
                Payload = JsonSerializer.Serialize(signal, (JsonSerializerOptions?)null),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }

        internal void HandleGroupAssignementDataChanges()
        {
            // The deployment service runs before the group signal is sent, so if it throws, no
            // group signal goes out.
            _deploymentService.HandleDeploymentChanges();

            GroupUpdatedInterServiceSignal signal = new GroupUpdatedInterServiceSignal();

            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = signal.GetId(),
                Payload = JsonSerializer.Serialize(signal, (JsonSerializerOptions?)null),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }
    }
}
