/*
 * Serves product, pending-product and big-data requests by turning DTOs into calls on local
 * repositories and on remote collect, action and license services, then turning their replies back
 * into per-item DTO results. Read methods load entities with their license and group navigations
 * and hand each one to a private mapper that fills in the derived fields. Most batch operations go
 * through one private method that sends a single inter-service request and, if that call throws,
 * logs the error and builds a failed entry for each requested id, so the caller gets a result list
 * instead of an exception. Single-item public methods wrap their id in a one-element list, call
 * the batch method and return the first result. Changes to pending products and to stored big data
 * are announced afterwards through inter-service signals tagged with the associated client id from
 * the application context.
 */
using AutoMapper;
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Licenses;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Operational.Actions;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.ActionServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.LicenseServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// The base class supplies _applicationContext, _mapper, _logger and _localize. Each call on
    /// the collect, action and license service interfaces passes _applicationContext along with its
    /// request.
    /// </summary>
    public class ProductBL : BaseWmServerBL
    {
        #region Private fields
        /// <summary>
        /// Local operational store: products and pending products are read from here with their
        /// license and group navigations, and pending products are deleted here.
        /// </summary>
        private readonly IOperationalRepository _repository;
        /// <summary>
        /// Holds the big-data record tables and the BigDataArchive rows that the big-data clearing
        /// methods remove.
        /// </summary>
        private readonly IBigDataRepository _bigDataRepository;
        /// <summary>
        /// Used only to delete archive files by object key, before the matching archive row is
        /// removed.
        /// </summary>
        private readonly IClientManagerInterface _clientManagerInterface;
        /// <summary>
        /// Sends the pending-product and product-storage change signals built in
        /// HandleProductDataChanges and HandleProductStorageChanges.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        /// <summary>
        /// Remote collect service: removes and validates cache products, associates products and
        /// updates the cached GNSS status.
        /// </summary>
        private readonly ICollectServiceInterface _collectServiceInterface;
        /// <summary>
        /// Remote action service: Wi-Fi scan data, LED tracking, ping and bandwidth tests, and
        /// reboots.
        /// </summary>
        private readonly IActionServiceInterface _actionServiceInterface;
        /// <summary>
        /// Remote license service used for batch activation and deactivation of product licenses.
        /// </summary>
        private readonly ILicenseServiceInterface _licenseServiceInterface;
        /// <summary>
        /// Passed to the DTO deduction methods that derive license-dependent data on product and
        /// status DTOs.
        /// </summary>
        private readonly ILicensedFeatureManager _licensedFeatureManager;
        #endregion

        #region Constructors

        /// <summary>
        /// The first four dependencies go to the base class; the remaining eight are stored as they
        /// are and never reassigned.
        /// </summary>
        public ProductBL(ApplicationContext applicationContext, IMapper mapper, ILogger<ProductBL> logger, IStringLocalizer<ProductBL> localize, IOperationalRepository repository, IBigDataRepository bigDataRepository, IClientManagerInterface clientManagerInterface,
            IInterServiceSignalClient interServiceSignalClient, ICollectServiceInterface collectServiceInterface, IActionServiceInterface actionServiceInterface, ILicenseServiceInterface licenseServiceInterface, ILicensedFeatureManager licensedFeatureManager)
            : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _bigDataRepository = bigDataRepository;
            _clientManagerInterface = clientManagerInterface;
            _interServiceSignalClient = interServiceSignalClient;
            _collectServiceInterface = collectServiceInterface;
            _actionServiceInterface = actionServiceInterface;
            _licenseServiceInterface = licenseServiceInterface;
            _licensedFeatureManager = licensedFeatureManager;
        }

        #endregion

        #region Product DTOs methods

        /// <summary>
        /// Filters out products whose IsDeletionInProgress flag is set, inside the query, and
        /// eager-loads the license and the group assignment with its group, so the mapper can read
        /// all three without further queries.
        /// </summary>
        public IEnumerable<ProductDTO> GetAllProductDTOs()
        {
            List<Product> products = _repository.IncludeWhere<Product>(p => !p.IsDeletionInProgress,
                q => q.Include(p => p.ProductLicense),
                q => q.Include(p => p.GroupAssignment)
                        .ThenInclude(ga => ga.Group));
            // Select over the loaded list is deferred: mapping runs when the caller enumerates the
            // result, and again on every further enumeration.
            return products.Select((p) => GetMappedGroupedLicenciedProductDTO(p));
        }

        /// <summary>
        /// Returns null both for an unknown id and for a product whose CurrentStatus reports
        /// deletion in progress. This check runs after loading and reads CurrentStatus, whereas the
        /// list methods filter on the product's own IsDeletionInProgress inside the query.
        /// </summary>
        public ProductDTO? GetProductDTO(string id)
        {
            Product? product = _repository.IncludeGetById<Product>(id,
                q => q.Include(p => p.ProductLicense),
                q => q.Include(p => p.GroupAssignment)
                        .ThenInclude(ga => ga.Group));

            return product != null && !product.CurrentStatus.IsDeletionInProgress ? GetMappedGroupedLicenciedProductDTO(product) : null;
        }

        public IEnumerable<ProductDTO> GetMultipleProductDTOs(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            // A null ItemIds becomes an empty array, so the Contains filter matches nothing and an
            // empty sequence is returned instead of an exception.
            string[] productIds = multipleProductRequestDTO.ItemIds ?? [];
            List<Product> products = _repository.IncludeWhere<Product>(p => productIds.Contains(p.Id) && !p.IsDeletionInProgress,
                q => q.Include(p => p.ProductLicense),
                q => q.Include(p => p.GroupAssignment)
                        .ThenInclude(ga => ga.Group));
            return products.Select((p) => GetMappedGroupedLicenciedProductDTO(p));
        }

        /// <summary>
        /// Builds a product DTO in four steps: base mapping, deployment state from the group
        /// assignment, the current license (a default when none is stored), the license-based
        /// deduction, and finally the group id and name.
        /// </summary>
        private ProductDTO GetMappedGroupedLicenciedProductDTO(Product product)
        {
            ProductDTO productDTO = _mapper.Map<ProductDTO>(product);
            // Deployment state is kept on the group assignment, so it replaces the mapped value
            // only when an assignment was loaded.
            if (product.GroupAssignment != null)
            {
                productDTO.DeploymentState = product.GroupAssignment.DeploymentState;
            }
            // A product without a license row is mapped from ProductLicense.GetDefaultValue for
            // its own id, so the mapping source is never null even for products that were never
            // licensed.
            productDTO.CurrentLicense = _mapper.Map<ProductLicenseDTO>(product.ProductLicense ?? ProductLicense.GetDefaultValue(product.Id));
            // Runs after CurrentLicense has been set, so the DTO already carries the stored or
            // default license when the deduction is applied.
            productDTO.DeductProductDataUsingProductLicense(_licensedFeatureManager);
            // Group id and name are copied only when both the assignment and its group are loaded;
            // otherwise whatever the mapper produced is kept.
            if (product.GroupAssignment?.Group != null)
            {
                productDTO.GroupId = product.GroupAssignment?.Group.Id;
                productDTO.GroupName = product.GroupAssignment?.Group.Name;
            }
            return productDTO;
        }

        #endregion

        #region Product Status DTOs methods

        /// <summary>
        /// Same deletion filter as the product list, but only the license is loaded because the
        /// status mapping reads no group data.
        /// </summary>
        public IEnumerable<ProductStatusDTO> GetAllProductStatusDTOs()
        {
            List<Product> products = _repository.IncludeWhere<Product>(p => !p.IsDeletionInProgress,
                q => q.Include(p => p.ProductLicense));
            return products.Select((p) => GetMappedLicenciedProductStatusDTO(p));
        }

        /// <summary>
        /// Like GetProductDTO: null for an unknown id or when CurrentStatus reports deletion in
        /// progress.
        /// </summary>
        public ProductStatusDTO? GetProductStatusDTO(string id)
        {
            Product? product = _repository.IncludeGetById<Product>(id,
                q => q.Include(p => p.ProductLicense));

            return product != null && !product.CurrentStatus.IsDeletionInProgress ? GetMappedLicenciedProductStatusDTO(product) : null;
        }

        public IEnumerable<ProductStatusDTO> GetMultipleProductStatusDTOs(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            // Null ItemIds becomes an empty array, giving an empty result rather than an
            // exception.
            string[] productIds = multipleProductRequestDTO.ItemIds ?? [];
            List<Product> products = _repository.IncludeWhere<Product>(p => productIds.Contains(p.Id) && !p.IsDeletionInProgress,
                q => q.Include(p => p.ProductLicense));
            return products.Select((p) => GetMappedLicenciedProductStatusDTO(p));
        }

        /// <summary>
        /// Builds a status DTO from the product's current status, then applies license-level
        /// deduction.
        /// </summary>
        private ProductStatusDTO GetMappedLicenciedProductStatusDTO(Product product)
        {
            // The DTO is mapped from the status object, so the product id is then taken from the
            // product itself on the next line.
            ProductStatusDTO productStatusDTO = _mapper.Map<ProductStatusDTO>(product.CurrentStatus);
            productStatusDTO.ProductId = product.Id;
            // Only the license Level is used; a product without a license row falls back to the
            // default license for its id.
            ProductLicense productLicense = product.ProductLicense ?? ProductLicense.GetDefaultValue(product.Id);
            productStatusDTO.DeductProductStatusDataUsingProductLicense(_licensedFeatureManager, productLicense.Level);
            return productStatusDTO;
        }

        #endregion

        #region PendingProduct DTOs methods

        /// <summary>
        /// Pending products have no deletion-in-progress filter, so every stored row is returned,
        /// each with its group assignment and group loaded.
        /// </summary>
        public IEnumerable<PendingProductDTO> GetAllPendingProductDTOs()
        {
            List<PendingProduct> pendingProducts = _repository.IncludeGetAll<PendingProduct>(q => q.Include(p => p.GroupAssignment)
                        .ThenInclude(ga => ga.Group));
            return pendingProducts.Select((pp) => GetMappedGroupedPendingProductDTO(pp));
        }

        /// <summary>
        /// Returns null when no pending product has this id; otherwise maps it with its group data.
        /// </summary>
        public PendingProductDTO? GetPendingProductDTO(string id)
        {
            PendingProduct? product = _repository.IncludeGetById<PendingProduct>(id,
                q => q.Include(p => p.GroupAssignment)
                        .ThenInclude(ga => ga.Group));

            if (product != null)
            {
                return GetMappedGroupedPendingProductDTO(product);
            }
            return null;
        }

        public IEnumerable<PendingProductDTO> GetMultiplePendingProductDTOs(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            // Null ItemIds becomes an empty array, so no pending product matches and the result is
            // empty.
            string[] productIds = multipleProductRequestDTO.ItemIds ?? [];
            List<PendingProduct> pendingProducts = _repository.IncludeWhere<PendingProduct>(p => productIds.Contains(p.Id),
                q => q.Include(p => p.GroupAssignment)
                        .ThenInclude(ga => ga.Group));
            return pendingProducts.Select((pp) => GetMappedGroupedPendingProductDTO(pp));
        }

        /// <summary>
        /// Pending products carry no license, so only base mapping and the group id and name are
        /// applied; group fields are copied only when both assignment and group are present.
        /// </summary>
        private PendingProductDTO GetMappedGroupedPendingProductDTO(PendingProduct pendingProduct)
        {
            PendingProductDTO pendingProductDTO = _mapper.Map<PendingProductDTO>(pendingProduct);
            if (pendingProduct.GroupAssignment?.Group != null)
            {
                pendingProductDTO.GroupId = pendingProduct.GroupAssignment?.Group.Id;
                pendingProductDTO.GroupName = pendingProduct.GroupAssignment?.Group.Name;
            }
            return pendingProductDTO;
        }

        #endregion

        #region Product deletion methods

        /// <summary>
        /// Ids are taken from every stored product, including ones already marked for deletion, and
        /// removal is delegated to the collect service's cache operation, not to the local
        /// repository.
        /// </summary>
        public async Task<DeleteMultipleOperationResponseDTO> DeleteAllProductsAsync()
        {
            List<Product> products = _repository.GetAll<Product>();
            List<DeleteOperationResponseDTO> deleteResponses = await DeleteMultipleCacheProductsAsync(
                    products.Select(p => p.Id).ToList());
            return new DeleteMultipleOperationResponseDTO() { DeleteOperationResponses = deleteResponses.ToArray() };
        }

        /// <summary>
        /// First relies on at least one entry: the failure path adds one per id, while on success
        /// the count comes from the collect service's reply.
        /// </summary>
        public async Task<DeleteOperationResponseDTO> DeleteProductAsync(string productId)
        {
            List<DeleteOperationResponseDTO> deleteResponses = await DeleteMultipleCacheProductsAsync(
                    new List<string>() { productId });
            return deleteResponses.First();
        }
        /// <summary>
        /// ItemIds must be non-null here; ToList on null throws before the batch method's try block
        /// is reached.
        /// </summary>
        public async Task<DeleteMultipleOperationResponseDTO> DeleteMultipleProductsAsync(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            List<DeleteOperationResponseDTO> deleteResponses = await DeleteMultipleCacheProductsAsync(
                    multipleProductRequestDTO.ItemIds.ToList());
            return new DeleteMultipleOperationResponseDTO() { DeleteOperationResponses = deleteResponses.ToArray() };
        }

        /// <summary>
        /// Sends one batch removal request and turns each remote reply into a delete result,
        /// reading the remote IsUpdated as IsDeleted. Order and count of the results follow the
        /// remote reply, not productIds.
        /// </summary>
        private async Task<List<DeleteOperationResponseDTO>> DeleteMultipleCacheProductsAsync(List<string> productIds)
        {
            List<DeleteOperationResponseDTO> deleteResponses = [];
            try
            {
                MultipleUpdateOperationInterServiceResponse response = await _collectServiceInterface.RemoveMultipleCacheProductsAsync(_applicationContext,
                    new MultipleUpdateOperationInterServiceRequest() { ItemIds = productIds });
                foreach (UpdateOperationInterServiceResponse interServiceResponse in response.Responses)
                {
                    deleteResponses.Add(new DeleteOperationResponseDTO()
                    {
                        ItemId = interServiceResponse.ItemId,
                        IsDeleted = interServiceResponse.IsUpdated,
                        ErrorMessage = interServiceResponse.ErrorMessage
                    });
                }
            }
            catch (Exception ex)
            {
                // When the remote call throws, each requested id gets a not-deleted entry carrying
                // the exception message; for example ids A and B produce two failed entries with
                // the same message.
                productIds.ForEach((productId) => deleteResponses.Add(new DeleteOperationResponseDTO()
                {
                    ItemId = productId,
                    IsDeleted = false,
                    ErrorMessage = ex.Message
                }));
                _logger.LogError("ProductBL : Cannot delete the cache products, error: " + ex.Message);
            }
            return deleteResponses;
        }

        #endregion

        #region PendingProduct deletion methods

        /// <summary>
        /// Passes alert false for each item so that the one signal sent by
        /// ExecuteMultiplePendingProductDeleteOperations covers the whole batch instead of one
        /// signal per deletion.
        /// </summary>
        public DeleteMultipleOperationResponseDTO DeleteAllPendingProducts()
        {
            IEnumerable<string> ids = _repository.GetAll<PendingProduct>().Select(pp => pp.Id);
            return ExecuteMultiplePendingProductDeleteOperations(ids, (id) => DeletePendingProduct(id, false));
        }

        /// <summary>
        /// An unknown id yields a not-deleted result with a localized message and no exception.
        /// alert decides whether a successful deletion immediately sends the pending-product
        /// signal; the batch callers turn it off and signal once afterwards.
        /// </summary>
        public DeleteOperationResponseDTO DeletePendingProduct(string id, bool alert = true)
        {
            PendingProduct? pendingProduct = _repository.GetById<PendingProduct>(id);
            if (pendingProduct == null)
            {
                return new DeleteOperationResponseDTO()
                {
                    ItemId = id.ToString(),
                    IsDeleted = false,
                    ErrorMessage = _localize["Pending product not found!"]
                };
            }
            // The argument is a PendingProduct, so this binds to the private overload that
            // performs the deletion, not back to this method.
            DeleteOperationResponseDTO deleteResult = DeletePendingProduct(pendingProduct);
            // No signal is sent for a failed deletion or when the caller disabled alerts.
            if (deleteResult.IsDeleted && alert)
            {
                HandleProductDataChanges();
            }
            return deleteResult;
        }

        /// <summary>
        /// Repository exceptions are caught and turned into a not-deleted result with the message,
        /// so one failing item does not stop the rest of a batch.
        /// </summary>
        private DeleteOperationResponseDTO DeletePendingProduct(PendingProduct pendingProduct)
        {
            DeleteOperationResponseDTO deleteResponse = new DeleteOperationResponseDTO();
            try
            {
                // ItemId is set before Delete, so the result still names the item when Delete
                // throws.
                deleteResponse.ItemId = pendingProduct.Id;
                _repository.Delete(pendingProduct);
                deleteResponse.IsDeleted = true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot delete the pending product, error: " + ex.Message);
                deleteResponse.IsDeleted = false;
                deleteResponse.ErrorMessage = ex.Message;
            }
            return deleteResponse;
        }

        /// <summary>
        /// ItemIds is passed as is and must be non-null; each id is deleted with alerts off and one
        /// signal follows the batch.
        /// </summary>
        public DeleteMultipleOperationResponseDTO DeleteMultiplePendingProducts(MultipleItemRequestDTO request)
        {
            return ExecuteMultiplePendingProductDeleteOperations(request.ItemIds, (id) => DeletePendingProduct(id, false));
        }

        private DeleteMultipleOperationResponseDTO ExecuteMultiplePendingProductDeleteOperations(IEnumerable<string> ids, Func<string, DeleteOperationResponseDTO> operation)
        {
            // ToArray forces every deletion to run here, before the signal. Example: three ids
            // with one unknown give three results, two deleted and one not found, and exactly one
            // signal.
            DeleteOperationResponseDTO[] responses = ids.Select(operation).ToArray();
            // The signal is sent regardless of outcome, even when nothing was deleted or the id
            // list was empty.
            HandleProductDataChanges();

            return new DeleteMultipleOperationResponseDTO() { DeleteOperationResponses = responses };
        }

        /// <summary>
        /// Broadcasts with SendToAll, unlike HandleProductStorageChanges which targets only the
        /// associated client; the payload is a freshly constructed signal serialized to JSON, with
        /// its Id taken from GetId.
        /// </summary>
        internal void HandleProductDataChanges()
        {
            PendingProductUpdatedInterServiceSignal pendingProductUpdatedInterServiceSignal = new PendingProductUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = pendingProductUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(pendingProductUpdatedInterServiceSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId,
            });
        }

        #endregion

        #region Product validation methods

        /// <summary>
        /// First relies on at least one entry; the failure path guarantees one per id, the success
        /// path depends on the collect service's reply.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> ValidateProductAsync(string productId)
        {
            List<UpdateOperationResponseDTO> validateResponses = await ValidateMultipleCacheProductsAsync(
                    new List<string>() { productId });
            return validateResponses.First();
        }

        /// <summary>
        /// ItemIds must be non-null; ToList on null throws before the try block of the batch
        /// method.
        /// </summary>
        public async Task<UpdateMultipleOperationResponseDTO> ValidateMultipleProductsAsync(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            List<UpdateOperationResponseDTO> validateResponses = await ValidateMultipleCacheProductsAsync(
                    multipleProductRequestDTO.ItemIds.ToList());
            return new UpdateMultipleOperationResponseDTO() { UpdateOperationResponses = validateResponses.ToArray() };
        }

        /// <summary>
        /// Same shape as the cache deletion: one batch validation request, each remote reply copied
        /// into an update result, and a failed entry per requested id if the remote call throws.
        /// </summary>
        private async Task<List<UpdateOperationResponseDTO>> ValidateMultipleCacheProductsAsync(List<string> productIds)
        {
            List<UpdateOperationResponseDTO> updateResponses = [];
            try
            {
                MultipleUpdateOperationInterServiceResponse response = await _collectServiceInterface.ValidateMultipleCacheProductsAsync(_applicationContext,
                    new MultipleUpdateOperationInterServiceRequest() { ItemIds = productIds });
                foreach (UpdateOperationInterServiceResponse interServiceResponse in response.Responses)
                {
                    updateResponses.Add(new UpdateOperationResponseDTO()
                    {
                        ItemId = interServiceResponse.ItemId,
                        IsUpdated = interServiceResponse.IsUpdated,
                        ErrorMessage = interServiceResponse.ErrorMessage
                    });
                }
            }
            catch (Exception ex)
            {
                productIds.ForEach((productId) => updateResponses.Add(new UpdateOperationResponseDTO()
                {
                    ItemId = productId,
                    IsUpdated = false,
                    ErrorMessage = ex.Message
                }));
                _logger.LogError("ProductBL : Cannot validate the cache products, error: " + ex.Message);
            }
            return updateResponses;
        }

        #endregion

        #region Product association methods

        /// <summary>
        /// Wraps one request in a list so it shares the batch path; the userName is applied to its
        /// license request, if any.
        /// </summary>
        public async Task<ProductAssociationResponseDTO> AssociateProductAsync(ProductAssociationRequestDTO request, string userName)
        {
            List<ProductAssociationResponseDTO> associationResponses = await AssociateMultipleProductsAsync(
                    new List<ProductAssociationRequestDTO>() { request }, userName);
            return associationResponses.First();
        }

        /// <summary>
        /// request.Requests must be non-null; ToList on null throws before the batch method's try
        /// block.
        /// </summary>
        public async Task<MultipleProductAssociationResponseDTO> AssociateMultipleProductsAsync(MultipleProductAssociationRequestDTO request, string userName)
        {
            List<ProductAssociationResponseDTO> associationResponses = await AssociateMultipleProductsAsync(request.Requests.ToList(), userName);
            return new MultipleProductAssociationResponseDTO() { Responses = associationResponses.ToArray() };
        }

        public async Task<MultipleProductAssociationResponseDTO> AssociateDiscoveredProductsAsync(List<DiscoveredProductDTO> routers)
        {
            // Each discovered product DTO is mapped to the DiscoveredProduct model before the
            // batch is sent.
            List<ProductAssociationResponseDTO> associationResponses = await AssociateDiscoveredProductsAsync(
                routers.Select((r) => _mapper.Map<DiscoveredProduct>(r)).ToList());
            return new MultipleProductAssociationResponseDTO() { Responses = associationResponses.ToArray() };
        }

        /// <summary>
        /// The request mapping runs inside the try block through ToList, so a mapping exception is
        /// also caught and reported as a Failed entry for every request.
        /// </summary>
        private async Task<List<ProductAssociationResponseDTO>> AssociateMultipleProductsAsync(List<ProductAssociationRequestDTO> requests, string userName)
        {
            List<ProductAssociationResponseDTO> associationResponses = [];
            try
            {
                AssociateMultipleProductsInterServiceRequest associateMultipleProductsInterServiceRequest = new AssociateMultipleProductsInterServiceRequest()
                {
                    Requests = requests.Select((r) => {
                        // The license request is optional; when the mapped request is present it
                        // is stamped with the calling user's name before it is sent.
                        LicenseRequest? licenseRequest = _mapper.Map<LicenseRequest?>(r.LicenseRequest);
                        if (licenseRequest != null)
                        {
                            licenseRequest.UserName = userName;
                        }
                       return new AssociateProductInterServiceRequest()
                        {
                            SerialNumber = r.SerialNumber,
                            GroupId = r.GroupId,
                            CustomizationData = _mapper.Map<CustomizationUpdateData?>(r.CustomizationData),
                            CustomizationVersion = r.CustomizationVersion,
                            LicenseRequest = licenseRequest
                        };
                    }).ToList()
                };

                // Each remote reply carries the serial number, the assigned product id, the
                // association status and any error, all copied as they are.
                AssociateMultipleProductsInterServiceResponse response = await _collectServiceInterface.AssociateMultipleProductsAsync(_applicationContext,
                    associateMultipleProductsInterServiceRequest);
                foreach (AssociateProductInterServiceResponse interServiceResponse in response.Responses)
                {
                    associationResponses.Add(new ProductAssociationResponseDTO()
                    {
                        SerialNumber = interServiceResponse.SerialNumber,
                        ProductId = interServiceResponse.ProductId,
                        AssociationStatus = interServiceResponse.AssociationStatus,
                        ErrorMessage = interServiceResponse.ErrorMessage
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ProductBL : Cannot associate products, error: " + ex.Message);
                // Failure entries are keyed by serial number with status Failed and carry no
                // ProductId.
                requests.ForEach((r) => associationResponses.Add(new ProductAssociationResponseDTO()
                {
                    SerialNumber = r.SerialNumber,
                    AssociationStatus = EProductAssociationStatus.Failed,
                    ErrorMessage = ex.Message
                }));
            }
            return associationResponses;
        }

        /// <summary>
        /// Unlike the other batch methods, a failure here is only logged and an empty list is
        /// returned, so callers see zero responses rather than a failed entry per product.
        /// </summary>
        private async Task<List<ProductAssociationResponseDTO>> AssociateDiscoveredProductsAsync(List<DiscoveredProduct> routers)
        {
            List<ProductAssociationResponseDTO> associationResponses = [];
            try
            {
                AssociateMultipleProductsInterServiceResponse response = await _collectServiceInterface.AssociateDiscoveredProductsAsync(_applicationContext,
                    new AssociateDiscoveredProductsInterServiceRequest() { DiscoveredProducts = routers });
                foreach (AssociateProductInterServiceResponse interServiceResponse in response.Responses)
                {
                    associationResponses.Add(new ProductAssociationResponseDTO()
                    {
                        SerialNumber = interServiceResponse.SerialNumber,
                        ProductId = interServiceResponse.ProductId,
                        AssociationStatus = interServiceResponse.AssociationStatus,
                        ErrorMessage = interServiceResponse.ErrorMessage
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ProductBL : Cannot associate discovered products, error: " + ex.Message);
            }
            return associationResponses;
        }

        #endregion

        #region Action methods

        public IEnumerable<PingDTO> GetPingStatus(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            return new List<PingDTO>();
        }

        /// <summary>
        /// No try block here: exceptions from the action service reach the caller. The whole action
        /// result is mapped to the result DTO.
        /// </summary>
        public async Task<GetWiFiScanDataResultDTO> GetCurrentWiFiScanDataAsync(GetWiFiScanDataRequestDTO wifiScanRequestDTO)
        {
            TActionResult<List<WiFiScanItem>> actionResult = await _actionServiceInterface.GetCurrentWiFiScanDataAsync(_applicationContext,
                new GetCurrentWiFiScanDataInterServiceRequest()
                {
                    ProductId = wifiScanRequestDTO.ProductId,
                    WirelessInterfaceName = wifiScanRequestDTO.WirelessInterfaceName
                });
            return _mapper.Map<GetWiFiScanDataResultDTO>(actionResult);
        }

        public async Task<ActionResultDTO> UpdateLedTrackingStatusAsync(UpdateLedTrackingStatusRequestDTO ledTrackingRequestDTO)
        {
            // Wraps the single product id in a list and forwards IsActive and the nullable
            // Duration_M; First relies on the reply having at least one entry.
            List<ActionResultDTO> actionResponses = await UpdateMultipleLedTrackingStatusesAsync(
                   new List<string>() { ledTrackingRequestDTO.ProductId }, ledTrackingRequestDTO.IsActive, ledTrackingRequestDTO.Duration_M);
            return actionResponses.First();
        }

        public async Task<MultipleActionResultDTO> UpdateMultipleLedTrackingStatusesAsync(UpdateMultipleLedTrackingStatusesRequestDTO multipleLedTrackingRequestDTO)
        {
            MultipleActionResultDTO multipleActionResultDTO = new MultipleActionResultDTO();
            // ItemIds must be non-null; ToList on null throws before the batch method's try block.
            List<ActionResultDTO> actionResponses = await UpdateMultipleLedTrackingStatusesAsync(multipleLedTrackingRequestDTO.ItemIds.ToList(), multipleLedTrackingRequestDTO.IsActive, multipleLedTrackingRequestDTO.Duration_M);
            multipleActionResultDTO.ActionResults = actionResponses.ToArray();

            return multipleActionResultDTO;
        }

        /// <summary>
        /// duration is nullable and forwarded as Duration_M unchanged; each returned action result
        /// is mapped one-to-one to an ActionResultDTO, in reply order.
        /// </summary>
        private async Task<List<ActionResultDTO>> UpdateMultipleLedTrackingStatusesAsync(List<string> productIds, bool isActive, int? duration)
        {
            List<ActionResultDTO> actionResponses = [];
            try
            {
                List<TActionResult<object?>> actionResults = await _actionServiceInterface.UpdateMultipleLedTrackingStatusesAsync(_applicationContext, new UpdateMultipleLedTrackingStatusesInterServiceRequest()
                {
                    ItemIds = productIds,
                    IsActive = isActive,
                    Duration_M = duration
                });
                foreach (TActionResult<object?> actionResult in actionResults)
                {
                    actionResponses.Add(_mapper.Map<ActionResultDTO>(actionResult));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ProductBL : Cannot update the led tracking statuses, error: " + ex.Message);
                // When the remote call throws, each requested product gets a Failed entry carrying
                // the exception message.
                productIds.ForEach((productId) => actionResponses.Add(new ActionResultDTO()
                {
                    ProductId = productId,
                    State = ECommanState.Failed,
                    ErrorMessage = ex.Message
                }));
            }
            return actionResponses;
        }

        /// <summary>
        /// Runs one test from SourceProductId to TargetIPAddress; on exception it returns a Failed
        /// result keyed by SourceProductId instead of throwing.
        /// </summary>
        public async Task<TestActionResultDTO> RunPingTestAsync(RunPingTestRequestDTO request)
        {
            try
            {
                TActionResult<string> actionResult = await _actionServiceInterface.RunPingTestAsync(_applicationContext, new RunPingTestInterServiceRequest()
                {
                    SourceProductId = request.SourceProductId,
                    TargetIPAddress = request.TargetIPAddress
                });
                return _mapper.Map<TestActionResultDTO>(actionResult);
            }
            catch (Exception ex)
            {
                _logger.LogError("ProductBL : Cannot execute the ping test, error: " + ex.Message);
                return new TestActionResultDTO()
                {
                    ProductId = request.SourceProductId,
                    State = ECommanState.Failed,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// All request fields are forwarded as they are; on exception a Failed result keyed by
        /// ClientProductId is returned.
        /// </summary>
        public async Task<TestActionResultDTO> RunBandwidthTestAsync(RunBandwidthTestRequestDTO request)
        {
            try
            {
                TActionResult<string> actionResult = await _actionServiceInterface.RunBandwidthTestAsync(_applicationContext, new RunBandwidthTestInterServiceRequest()
                {
                    ClientProductId = request.ClientProductId,
                    ServerProductId = request.ServerProductId,
                    ServerIPAddress = request.ServerIPAddress,
                    Protocol = request.Protocol,
                    Rate_MBS = request.Rate_MBS,
                    Duration_S = request.Duration_S,
                    Display_S = request.Display_S
                });
                return _mapper.Map<TestActionResultDTO>(actionResult);
            }
            catch (Exception ex)
            {
                _logger.LogError("ProductBL : Cannot execute the ping test, error: " + ex.Message);
                return new TestActionResultDTO()
                {
                    ProductId = request.ClientProductId,
                    State = ECommanState.Failed,
                    ErrorMessage = ex.Message
                };
            }
        }

        public async Task<ActionResultDTO> RebootProductAsync(string productId)
        {
            // Uses a collection expression for the one-element list; First relies on at least one
            // result entry.
            List<ActionResultDTO> actionResponses = await RebootMultipleProductsAsync([productId]);
            return actionResponses.First();
        }

        public async Task<MultipleActionResultDTO> RebootMultipleProductsAsync(MultipleItemRequestDTO multipleProductRequestDTO)
        {
            MultipleActionResultDTO multipleActionResultDTO = new MultipleActionResultDTO();
            List<ActionResultDTO> actionResponses = await RebootMultipleProductsAsync(multipleProductRequestDTO.ItemIds.ToList());
            multipleActionResultDTO.ActionResults = actionResponses.ToArray();

            return multipleActionResultDTO;
        }

        /// <summary>
        /// Reuses MultipleUpdateOperationInterServiceRequest, the same request type as cache
        /// deletion and validation, and maps each action result one-to-one.
        /// </summary>
        private async Task<List<ActionResultDTO>> RebootMultipleProductsAsync(List<string> productIds)
        {
            List<ActionResultDTO> actionResponses = [];
            try
            {
                List<TActionResult<object?>> actionResults = await _actionServiceInterface.RebootMultipleProductsAsync(_applicationContext, new MultipleUpdateOperationInterServiceRequest()
                { ItemIds = productIds });
                foreach (TActionResult<object?> actionResult in actionResults)
                {
                    actionResponses.Add(_mapper.Map<ActionResultDTO>(actionResult));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("ProductBL : Cannot update the led tracking statuses, error: " + ex.Message);
                productIds.ForEach((productId) => actionResponses.Add(new ActionResultDTO()
                {
                    ProductId = productId,
                    State = ECommanState.Failed,
                    ErrorMessage = ex.Message
                }));
            }
            return actionResponses;
        }
        #endregion

        #region BigData methods

        /// <summary>
        /// Clears the selected types for one product at or before PriorToDateTime_Utc; First relies
        /// on the per-id entries built by the batch method.
        /// </summary>
        public async Task<UpdateOperationResponseDTO> ClearBigDataAsync(ClearBigDataRequestDTO requestDTO)
        {
            List<UpdateOperationResponseDTO> deleteResponses = await ClearMultipleProductBigDataAsync(
                    [requestDTO.ProductId], requestDTO.BigDataTypes, requestDTO.PriorToDateTime_Utc);
            return deleteResponses.First();
        }

        public async Task<UpdateMultipleOperationResponseDTO> ClearMultipleBigDataAsync(ClearMultipleBigDataRequestDTO multipleRequestDTO)
        {
            // ItemIds must be non-null; ToList on null throws before the batch method's try block.
            List<UpdateOperationResponseDTO> deleteResponses = await ClearMultipleProductBigDataAsync(
                    multipleRequestDTO.ItemIds.ToList(), multipleRequestDTO.BigDataTypes, multipleRequestDTO.PriorToDateTime_Utc);
            return new UpdateMultipleOperationResponseDTO() { UpdateOperationResponses = deleteResponses.ToArray() };
        }

        /// <summary>
        /// Reports every product the same way: all updated when every clearing task succeeds, all
        /// failed when any throws. Results are built from productIds, so there is always one entry
        /// per id.
        /// </summary>
        private async Task<List<UpdateOperationResponseDTO>> ClearMultipleProductBigDataAsync(List<string> productIds, List<EBigDataType> bigDataTypes, DateTime priorToDateTime_Utc)
        {
            List<UpdateOperationResponseDTO> updateResponses = [];
            try
            {
                // One task per requested type; unlisted types are skipped. An empty type list
                // starts no tasks, yet every product is still reported updated and the storage
                // signal is still sent.
                List<Task> clearBigDataTasks = [];
                if (bigDataTypes.Contains(EBigDataType.WirelessInterfaceRecords))
                {
                    // Stored records match by product and a ProductionDateTime_Utc at or before
                    // the cutoff; archives match only when their ToDateTime_Utc is at or before
                    // it, so an archive whose span reaches past the cutoff is kept whole. Example:
                    // with cutoff 12:00, an archive ending 11:00 is removed and one ending 12:30
                    // is kept.
                    clearBigDataTasks.Add(ClearMultipleProductBigDataAsync<WirelessInterfaceRecord>(
                    r => productIds.Contains(r.ProductId) && r.ProductionDateTime_Utc <= priorToDateTime_Utc,
                    a => productIds.Contains(a.ProductId) && a.ToDateTime_Utc <= priorToDateTime_Utc && a.DataType == EBigDataType.WirelessInterfaceRecords));
                }
                if (bigDataTypes.Contains(EBigDataType.RoamingRecords))
                {
                    clearBigDataTasks.Add(ClearMultipleProductBigDataAsync<RoamingRecord>(
                    r => productIds.Contains(r.ProductId) && r.ProductionDateTime_Utc <= priorToDateTime_Utc,
                    a => productIds.Contains(a.ProductId) && a.ToDateTime_Utc <= priorToDateTime_Utc && a.DataType == EBigDataType.RoamingRecords));
                }
                if (bigDataTypes.Contains(EBigDataType.GnssRecords))
                {
                    clearBigDataTasks.Add(ClearMultipleProductBigDataAsync<GnssRecord>(
                    r => productIds.Contains(r.ProductId) && r.ProductionDateTime_Utc <= priorToDateTime_Utc,
                    a => productIds.Contains(a.ProductId) && a.ToDateTime_Utc <= priorToDateTime_Utc && a.DataType == EBigDataType.GnssRecords));
                }
                if (bigDataTypes.Contains(EBigDataType.CellularElementRecords))
                {
                    clearBigDataTasks.Add(ClearMultipleProductBigDataAsync<CellularElementRecord>(
                    r => productIds.Contains(r.ProductId) && r.ProductionDateTime_Utc <= priorToDateTime_Utc,
                    a => productIds.Contains(a.ProductId) && a.ToDateTime_Utc <= priorToDateTime_Utc && a.DataType == EBigDataType.CellularElementRecords));
                }
                if (bigDataTypes.Contains(EBigDataType.BandwidthRecords))
                {
                    clearBigDataTasks.Add(ClearMultipleProductBigDataAsync<BandwidthRecord>(
                    r => productIds.Contains(r.ProductId) && r.ProductionDateTime_Utc <= priorToDateTime_Utc,
                    a => productIds.Contains(a.ProductId) && a.ToDateTime_Utc <= priorToDateTime_Utc && a.DataType == EBigDataType.BandwidthRecords));
                }
                if (bigDataTypes.Contains(EBigDataType.Syslogs))
                {
                    clearBigDataTasks.Add(ClearMultipleProductBigDataAsync<Syslog>(
                    r => productIds.Contains(r.ProductId) && r.ProductionDateTime_Utc <= priorToDateTime_Utc,
                    a => productIds.Contains(a.ProductId) && a.ToDateTime_Utc <= priorToDateTime_Utc && a.DataType == EBigDataType.Syslogs));
                }
                if (bigDataTypes.Contains(EBigDataType.Wmlogs))
                {
                    // Wmlog records are filtered on CreationDateTime_Utc rather than
                    // ProductionDateTime_Utc; archive matching is the same as for the other types.
                    clearBigDataTasks.Add(ClearMultipleProductBigDataAsync<Wmlog>(
                    r => productIds.Contains(r.ProductId) && r.CreationDateTime_Utc <= priorToDateTime_Utc,
                    a => productIds.Contains(a.ProductId) && a.ToDateTime_Utc <= priorToDateTime_Utc && a.DataType == EBigDataType.Wmlogs));
                }
                // All type tasks run concurrently; if any of them fails, WhenAll throws and every
                // product is reported not updated, even though other types may already have been
                // cleared.
                await Task.WhenAll(clearBigDataTasks);
                // Reached only after every clearing task completed, so the storage signal is sent
                // only on full success.
                HandleProductStorageChanges();
                productIds.ForEach((productId) => updateResponses.Add(new UpdateOperationResponseDTO()
                {
                    ItemId = productId,
                    IsUpdated = true
                }));
            }
            catch (Exception ex)
            {
                productIds.ForEach((productId) => updateResponses.Add(new UpdateOperationResponseDTO()
                {
                    ItemId = productId,
                    IsUpdated = false,
                    ErrorMessage = ex.Message
                }));
                _logger.LogError("ProductBL : Cannot clear the product big data, error: " + ex.Message);
            }
            return updateResponses;
        }

        /// <summary>
        /// Starts the stored-record deletion, then, while it runs, queries the matching archives
        /// synchronously and starts one file-then-row deletion per archive, awaiting all of them
        /// together.
        /// </summary>
        private async Task ClearMultipleProductBigDataAsync<T>(Expression<Func<T, bool>> storedDataPredicate, Expression<Func<BigDataArchive, bool>> archivedDataPredicate) where T : BaseBigDataModel
        {
            List<Task> clearImpactedBigDataTasks = [];
            clearImpactedBigDataTasks.Add(_bigDataRepository.DeleteWhereAsync(storedDataPredicate));

            // This query is synchronous and runs after the stored-record deletion has already
            // started.
            List<BigDataArchive> bigDataArchives = _bigDataRepository.Where(archivedDataPredicate);
            foreach (BigDataArchive bigDataArchive in bigDataArchives)
            {
                clearImpactedBigDataTasks.Add(ClearBigDataArchiveAsync(bigDataArchive));
            }
            await Task.WhenAll(clearImpactedBigDataTasks);
        }

        /// <summary>
        /// The archive row is removed only when the file service reports the file deleted.
        /// Otherwise the row stays and no error is raised, so the calling batch still reports
        /// success.
        /// </summary>
        private async Task ClearBigDataArchiveAsync(BigDataArchive archive)
        {
            FileDeletionResponse response = await _clientManagerInterface.DeleteFileAsync(archive.ObjectKey);
            if (response.IsDeleted)
            {
                _bigDataRepository.Delete(archive);
            }
        }

        #endregion

        #region General methods

        /// <summary>
        /// Sent only to the associated client id, unlike the pending-product signal which goes to
        /// all; the payload is a freshly constructed signal serialized to JSON.
        /// </summary>
        public void HandleProductStorageChanges()
        {
            ProductStorageUpdatedInterServiceSignal productStorageUpdatedInterServiceSignal = new ProductStorageUpdatedInterServiceSignal();
            _interServiceSignalClient.Send(new InterServiceSignalMessage()
            {
                Id = productStorageUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(productStorageUpdatedInterServiceSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId,
            }, _applicationContext.AssociatedClientId);
        }

        public async Task<UpdateOperationResponseDTO> ActivateProductLicenseAsync(ActivateProductLicenseRequestDTO request, string userName)
        {
            // First relies on at least one entry; on failure the batch method adds one per
            // request.
            List<UpdateOperationResponseDTO> equipmentLicenseResponses = await ActivateMultipleProductLicensesAsync(
                    new List<ActivateProductLicenseRequestDTO>() { request }, userName);
            return equipmentLicenseResponses.First();
        }

        public async Task<UpdateMultipleOperationResponseDTO> ActivateMultipleProductLicensesAsync(ActivateMultipleProductLicensesRequestDTO request, string userName)
        {
            // request.Requests must be non-null; ToList on null throws before the batch method's
            // try block.
            List<UpdateOperationResponseDTO> equipmentLicenseResponses = await ActivateMultipleProductLicensesAsync(request.Requests.ToList(), userName);
            return new UpdateMultipleOperationResponseDTO() { UpdateOperationResponses = equipmentLicenseResponses.ToArray() };
        }

        /// <summary>
        /// userName is copied into every per-product request; each remote reply becomes an update
        /// result, and a remote exception marks every request's ProductId as not updated.
        /// </summary>
        private async Task<List<UpdateOperationResponseDTO>> ActivateMultipleProductLicensesAsync(List<ActivateProductLicenseRequestDTO> requests, string userName)
        {
            List<UpdateOperationResponseDTO> updateResponses = [];
            try
            {
                MultipleUpdateOperationInterServiceResponse response = await _licenseServiceInterface.ActivateMultipleProductLicenses(_applicationContext,
                    new ActivateMultipleProductLicensesInterServiceRequest()
                    {
                        Requests = requests.Select((r) => new ActivateProductLicenseInterServiceRequest()
                        {
                            ProductId = r.ProductId,
                            LicenseLevel = r.LicenseLevel,
                            DurationMonths = r.DurationMonths,
                            IsAutomaticRenewalEnabled = r.IsAutomaticRenewalEnabled,
                            UserName = userName
                        }).ToList()
                    });
                foreach (UpdateOperationInterServiceResponse interServiceResponse in response.Responses)
                {
                    updateResponses.Add(new UpdateOperationResponseDTO()
                    {
                        ItemId = interServiceResponse.ItemId,
                        IsUpdated = interServiceResponse.IsUpdated,
                        ErrorMessage = interServiceResponse.ErrorMessage
                    });
                }
            }
            catch (Exception ex)
            {
                requests.ForEach((r) => updateResponses.Add(new UpdateOperationResponseDTO()
                {
                    ItemId = r.ProductId,
                    IsUpdated = false,
                    ErrorMessage = ex.Message
                }));
                _logger.LogError("ProductBL : Failed to activate the product licenses, error: " + ex.Message);
            }
            return updateResponses;
        }

        public async Task<UpdateOperationResponseDTO> DeactivateProductLicenseAsync(string productId, string userName)
        {
            // Wraps the id in a one-element list; First relies on at least one entry in the
            // result.
            List<UpdateOperationResponseDTO> equipmentLicenseResponses = await DeactivateMultipleProductLicensesAsync(
                    [productId], userName);
            return equipmentLicenseResponses.First();
        }

        public async Task<UpdateMultipleOperationResponseDTO> DeactivateMultipleProductLicensesAsync(MultipleItemRequestDTO multipleProductRequestDTO, string userName)
        {
            // ItemIds must be non-null; ToList on null throws before the batch method's try block.
            List<UpdateOperationResponseDTO> equipmentLicenseResponses = await DeactivateMultipleProductLicensesAsync(multipleProductRequestDTO.ItemIds.ToList(), userName);
            return new UpdateMultipleOperationResponseDTO() { UpdateOperationResponses = equipmentLicenseResponses.ToArray() };
        }

        /// <summary>
        /// Unlike activation, userName is set once on the batch request rather than per product;
        /// failures mark every requested id as not updated.
        /// </summary>
        private async Task<List<UpdateOperationResponseDTO>> DeactivateMultipleProductLicensesAsync(List<string> productIds, string userName)
        {
            List<UpdateOperationResponseDTO> updateResponses = [];
            try
            {
                MultipleUpdateOperationInterServiceResponse response = await _licenseServiceInterface.DeactivateMultipleProductLicenses(_applicationContext,
                    new MultipleUpdateOperationInterServiceRequest() { ItemIds = productIds, UserName = userName });
                foreach (UpdateOperationInterServiceResponse interServiceResponse in response.Responses)
                {
                    updateResponses.Add(new UpdateOperationResponseDTO()
                    {
                        ItemId = interServiceResponse.ItemId,
                        IsUpdated = interServiceResponse.IsUpdated,
                        ErrorMessage = interServiceResponse.ErrorMessage
                    });
                }
            }
            catch (Exception ex)
            {
                productIds.ForEach((productId) => updateResponses.Add(new UpdateOperationResponseDTO()
                {
                    ItemId = productId,
                    IsUpdated = false,
                    ErrorMessage = ex.Message
                }));
                _logger.LogError("ProductBL : Failed to deactivate the product licenses, error: " + ex.Message);
            }
            return updateResponses;
        }
        #endregion
        #region Internal methods
        /// <summary>
        /// Returns every product with no Include and no deletion filter, so products marked for
        /// deletion are included.
        /// </summary>
        internal IEnumerable<Product> GetAllProducts()
        {
            return _repository.GetAll<Product>();
        }

        /// <summary>
        /// Plain lookup by id with no navigations loaded and no deletion check; null when not
        /// found.
        /// </summary>
        internal Product? GetProduct(string productId)
        {
            return _repository.GetById<Product>(productId);
        }

        /// <summary>
        /// Loads the group assignment and group for the given ids; products marked for deletion are
        /// not filtered out.
        /// </summary>
        internal IEnumerable<Product> GetMultipleGroupedProducts(IEnumerable<string> productIds)
        {
            return _repository.IncludeWhere<Product>(product => productIds.Contains(product.Id),
                q => q.Include(p => p.GroupAssignment)
                        .ThenInclude(ga => ga.Group));
        }

        internal IEnumerable<Product> GetMultipleProducts(IEnumerable<string> productIds)
        {
            // ToList materializes the query, so callers get a fixed list rather than a query that
            // runs again on each enumeration.
            return _repository.Where<Product>(product => productIds.Contains(product.Id)).ToList();
        }

        /// <summary>
        /// Maps the GNSS status DTO to the model and sends it to the collect service's cache,
        /// returning the remote IsUpdated flag. No try block: remote failures reach the caller as
        /// exceptions.
        /// </summary>
        internal async Task<bool> UpdatePostionAsync(string id, GnssStatusDTO gnssStatusDTO)
        {
            UpdateOperationInterServiceResponse updateResponse = await _collectServiceInterface.UpdateCacheProductGnssStatusAsync(_applicationContext, new UpdateProductGnssStatusInterServiceRequest
            {
                ProductId = id,
                GnssStatus = _mapper.Map<GnssStatus>(gnssStatusDTO)
            });
            return updateResponse.IsUpdated;
        }
        #endregion
    }
}
