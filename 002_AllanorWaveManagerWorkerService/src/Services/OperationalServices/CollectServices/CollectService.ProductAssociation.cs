/*
 * Registers products with the collect service and reacts to product status changes. Two bulk
 * association paths exist: one for requests keyed by serial number and one for discovered products
 * keyed by id. Each path drops items already known and asks the client manager over MQTT to
 * associate the rest. It turns each MQTT answer into product, pending product, group assignment
 * and license entities, saves them through one scoped ProductBL call, and reloads the saved
 * products into `_productId2Products` before activating pending licenses. The change handlers run
 * alarm and audit work only for license features the product is authorized for.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Data.Provisioning;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using AutoMapper;
using MQTTnet;
using System.Collections.Concurrent;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices
{
    public partial class CollectService : BaseMqttMessageConsumer, ICollectService, IOperationalService, IInterServiceSignalListener
    {
        /// <summary>
        /// Two independent license checks, so alarm handling (production_line_monitoring) and the
        /// audit log (audit_trail) can each run alone, together or not at all.
        /// </summary>
        private void HandleProductReachabilityChanges(Product storedProduct)
        {
            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.production_line_monitoring))
            {
                _alarmService.HandleProductReachabilityChanges(storedProduct);
            }

            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.audit_trail))
            {
                AddReachabilityChangeWmlogs(storedProduct);
            }
        }

        /// <summary>
        /// The connection test comes first, so the license is queried only for connected
        /// interfaces. A null CurrentStatus counts as not connected. The license check repeats for
        /// each connected interface.
        /// </summary>
        private void HandleWirelessInterfaceStatusChanges(Product storedProduct, List<WirelessInterface> updatedWirelessInterfaces)
        {
            updatedWirelessInterfaces.ForEach(updatedWirelessInterface =>
            {
                if ((updatedWirelessInterface.CurrentStatus?.IsConnected ?? false) && _licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.wireless_quality))
                {
                    _alarmService.HandleWirelessInterfaceSignalChanges(storedProduct, updatedWirelessInterface);
                }
            });
        }

        private void HandleProductStorageChanges(Product storedProduct)
        {
            // When the product reports no free storage, the end time of each collection still in
            // the Enabled state is cleared, and collections in other states are left alone. This
            // runs before the alarm and audit calls, which receive the same product object with
            // the cleared end times.
            if (!storedProduct.CurrentStatus.HasAvailableStorageSpace)
            {
                if (storedProduct.RoamingCollectionState == EState.Enabled)
                {
                    storedProduct.RoamingCollectionEndDateTime_Utc = null;
                }
                if (storedProduct.SyslogCollectionState == EState.Enabled)
                {
                    storedProduct.SyslogCollectionEndDateTime_Utc = null;
                }
            }

            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.failure_coverage))
            {
                _alarmService.HandleProductStorageChanges(storedProduct);
            }

            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.audit_trail))
            {
                AddProductStorageChangeWmlogs(storedProduct);
            }
        }

        #region Public Methods

        /// <summary>
        /// Returns null when the id is not cached, because TryGetValue sets the out value to its
        /// default on a miss.
        /// </summary>
        public Product GetProduct(string productId)
        {
            Product storedProduct;

            _ = _productId2Products.TryGetValue(productId, out storedProduct);

            return storedProduct;
        }

        /// <summary>
        /// Each requested serial number ends up with one response entry, unless the whole batch is
        /// replaced by an error response after an exception or a failed save.
        /// </summary>
        public async Task<AssociateMultipleProductsInterServiceResponse> AssociateMultipleProductsAsync(AssociateMultipleProductsInterServiceRequest multipleRequest)
        {
            List<AssociateProductInterServiceResponse> responses = [];
            List<Product> newProducts = [];
            List<PendingProduct> newPendingProducts = [];
            List<GroupAssignment> newGroupAssignments = [];
            List<ProductLicense> newProductLicenses = [];

            // One timestamp shared by every entity built in this batch, so products, pending
            // products and group assignments carry the same association time.
            DateTime associationDateTimeUtc = DateTime.UtcNow;
            // ToDictionary throws on a repeated serial number. This line is outside the try block,
            // so that exception reaches the caller instead of becoming an error response.
            Dictionary<string, AssociateProductInterServiceRequest> requestBySerialNumber = multipleRequest.Requests.ToDictionary(r => r.SerialNumber);
            Dictionary<string, AssociateProductInterServiceResponse> responseByProductId = [];

            try
            {
                // The scope, and the ProductBL resolved from it, stay alive across the awaits
                // below and are disposed when the try block exits.
                using var scope = _rootServiceProvider.CreateScope();
                ProductBL productBL = scope.ServiceProvider.GetRequiredService<ProductBL>();

                var associatedProductIds = _productId2Products.Keys.ToHashSet();
                // Snapshot taken once before the loop; products cached after this point are not
                // seen by the classification.
                var associatedSerialNumbers = _productId2Products.Values.Select(p => p.SerialNumber).ToHashSet();
                // A pending product's Id is its serial number (see
                // PrepareAssociatedPendingProduct), so these ids can be compared with requested
                // serial numbers. A null list gives an empty set.
                var pendingSerialNumbers = productBL.GetAllPendingProducts()?.Select(p => p.Id).ToHashSet() ?? [];

                List<string> newProductSerialNumbers = [];

                // Example: for requests A, B and C, where A is cached and B is pending, A fails
                // with its cached product id, B fails with a null id, and only C is sent to MQTT.
                foreach (string serialNumber in requestBySerialNumber.Keys)
                {
                    if (associatedSerialNumbers.Contains(serialNumber))
                    {
                        Product existingProduct = _productId2Products.Values.FirstOrDefault(p => p.SerialNumber == serialNumber);
                        responses.Add(new AssociateProductInterServiceResponse
                        {
                            SerialNumber = serialNumber,
                            ProductId = existingProduct?.Id,
                            AssociationStatus = EProductAssociationStatus.Failed,
                            ErrorMessage = "The product is already associated"
                        });
                    }
                    else if (pendingSerialNumbers.Contains(serialNumber))
                    {
                        responses.Add(new AssociateProductInterServiceResponse
                        {
                            SerialNumber = serialNumber,
                            ProductId = null,
                            AssociationStatus = EProductAssociationStatus.Failed,
                            ErrorMessage = "The pending product is already associated"
                        });
                    }
                    else
                    {
                        newProductSerialNumbers.Add(serialNumber);
                    }
                }

                // Skips the MQTT round trip entirely when every request was rejected above.
                if (newProductSerialNumbers.Count == 0)
                {
                    return new AssociateMultipleProductsInterServiceResponse { Responses = responses };
                }

                // Answers are matched back to requests by serial number, so their order does not
                // matter.
                List<MqttClientAssociationResponse> mqttResponses = await _clientManagerInterface.AssociateMqttClientsAsync(newProductSerialNumbers);

                foreach (var mqttResponse in mqttResponses)
                {
                    // An answer for a serial number that was not requested gets no response entry
                    // and no entities.
                    if (!requestBySerialNumber.TryGetValue(mqttResponse.SerialNumber, out var associationRequest))
                    {
                        continue;
                    }

                    // IsAssociated takes precedence over pre-association. For example,
                    // IsAssociated false with IsEligibleForPreAssociation true gives PreAssociated
                    // and an empty message. The MQTT error text is kept only on failure.
                    AssociateProductInterServiceResponse associateProductResponse = new()
                    {
                        SerialNumber = mqttResponse.SerialNumber,
                        ProductId = mqttResponse.Id,
                        AssociationStatus = mqttResponse.IsAssociated
                            ? EProductAssociationStatus.Associated
                            : mqttResponse.IsEligibleForPreAssociation
                                ? EProductAssociationStatus.PreAssociated
                                : EProductAssociationStatus.Failed,
                        ErrorMessage = mqttResponse.IsAssociated || mqttResponse.IsEligibleForPreAssociation
                            ? string.Empty
                            : mqttResponse.ErrorMessage
                    };

                    // The same response object is indexed by product id, so a later cache failure
                    // can change the entry that is already in responses.
                    if (!string.IsNullOrEmpty(associateProductResponse.ProductId))
                    {
                        responseByProductId[associateProductResponse.ProductId] = associateProductResponse;
                    }

                    // Failed answers build no entities but are still reported in responses.
                    if (mqttResponse.IsAssociated)
                    {
                        PrepareAssociatedProduct(mqttResponse, associationRequest, associationDateTimeUtc, newProducts, newGroupAssignments, newProductLicenses);
                    }
                    else if (mqttResponse.IsEligibleForPreAssociation)
                    {
                        PrepareAssociatedPendingProduct(mqttResponse, associationRequest, associationDateTimeUtc, newPendingProducts, newGroupAssignments);
                    }

                    responses.Add(associateProductResponse);
                }

                // Nothing to save, for example when every MQTT answer failed, so the database is
                // not touched.
                if (newProducts.Count == 0 && newPendingProducts.Count == 0 && newGroupAssignments.Count == 0 && newProductLicenses.Count == 0)
                {
                    return new AssociateMultipleProductsInterServiceResponse
                    {
                        Responses = responses
                    };
                }

                // Every entity list is handed over in one call. On false, the per-item responses
                // are discarded and every requested serial number, including those rejected
                // earlier, gets the same error.
                bool isConfigurationSaved = productBL.TryToAssociateMultipleProducts(newProducts, newPendingProducts, newGroupAssignments, newProductLicenses);

                if (!isConfigurationSaved)
                {
                    return AssociateMultipleProductsInterServiceResponse.GetErrorResponse(
                        multipleRequest.Requests.Select(r => r.SerialNumber),
                        "Failed to save association data");
                }

                // Saved products are reloaded from ProductBL by id before caching. Pending
                // products are never put in `_productId2Products`.
                if (newProducts.Any())
                {
                    List<Product> updatedProducts = productBL.GetIdentifiedProducts(newProducts.Select(p => p.Id).ToList());

                    foreach (Product updatedProduct in updatedProducts)
                    {
                        // TryAdd fails when the id is already cached. The product then stays saved
                        // in the database while its response is switched to Failed. An id with no
                        // indexed response is left unchanged.
                        if (!_productId2Products.TryAdd(updatedProduct.Id, updatedProduct) &&
                            responseByProductId.TryGetValue(updatedProduct.Id, out AssociateProductInterServiceResponse failedResponse))
                        {
                            failedResponse.AssociationStatus = EProductAssociationStatus.Failed;
                            failedResponse.ErrorMessage = "The product was persisted but could not be cached.";
                        }
                    }
                }

                // Licenses are activated after caching. Each fully associated product adds one
                // license, so this runs whenever newProducts is not empty.
                if (newProductLicenses.Any())
                {
                    await _licenseService.ActivatePendingProductLicensesAsync();
                }
            }
            catch (Exception ex)
            {
                // The catch also covers the MQTT call and the reload, yet the message always
                // carries the "Database error" prefix. Every requested serial number gets this
                // error.
                return AssociateMultipleProductsInterServiceResponse.GetErrorResponse(
                    multipleRequest.Requests.Select(r => r.SerialNumber),
                    "Database error: " + ex.Message);
            }

            return new AssociateMultipleProductsInterServiceResponse
            {
                Responses = responses
            };
        }

        /// <summary>
        /// Appends one Product, at most one GroupAssignment and one ProductLicense to the caller's
        /// lists. Nothing is saved here.
        /// </summary>
        private void PrepareAssociatedProduct(
            MqttClientAssociationResponse mqttResponse,
            AssociateProductInterServiceRequest associationRequest,
            DateTime associationDateTimeUtc,
            List<Product> newProducts,
            List<GroupAssignment> newGroupAssignments,
            List<ProductLicense> newProductLicenses)
        {
            // A missing code becomes -1 and is still looked up. When no catalog entry is found,
            // Model is empty and IsSupported is false.
            int productCode = mqttResponse.Code ?? -1;

            Product associatedProduct = new()
            {
                Id = mqttResponse.Id,
                SerialNumber = mqttResponse.SerialNumber,
                Code = productCode,
                AssociationDateTime_Utc = associationDateTimeUtc
            };

            Catalog catalog = _catalogBL.GetCatalog(productCode);
            associatedProduct.Model = catalog?.Model ?? string.Empty;
            associatedProduct.CurrentStatus.IsSupported = catalog is not null;

            newProducts.Add(associatedProduct);

            // The group assignment is added only when a group id is given and the group exists. An
            // unknown group id is skipped without error, and the product is still associated.
            if (associationRequest.GroupId is not null)
            {
                Group group = _groupBL.GetGroup(associationRequest.GroupId.Value);

                if (group is not null)
                {
                    // The assignment reuses the product id as its own Id. It starts in
                    // PendingConfirmation with no scheduled deployment time.
                    newGroupAssignments.Add(new GroupAssignment
                    {
                        Id = associatedProduct.Id,
                        ProductId = associatedProduct.Id,
                        GroupId = associationRequest.GroupId.Value,
                        AssignmentDateTime_Utc = associationDateTimeUtc,
                        CustomizationData = associationRequest.CustomizationData,
                        CustomizationVersion = associationRequest.CustomizationVersion,
                        DeploymentState = EDeploymentState.PendingConfirmation,
                        ScheduledDeploymentDateTime_Utc = null,
                    });
                }
            }

            // An INACTIVE certificate yields a free license that expires at the time reported by
            // MQTT. Any other status yields the default license. The requested license is attached
            // as pending in both cases.
            ProductLicense licenseToAdd = mqttResponse.CertificateStatus == EMqttCertificateSatus.INACTIVE
                ? LicenseTools.GetFreeProductLicense(mqttResponse.Id, mqttResponse.FreeServiceExpirationDatetime_Utc)
                : ProductLicense.GetDefaultValue(mqttResponse.Id);

            licenseToAdd.PendingLicenseRequest = associationRequest.LicenseRequest;
            newProductLicenses.Add(licenseToAdd);
        }

        /// <summary>
        /// Builds a pending product keyed by serial number. Unlike the associated path, the group
        /// id is not checked against existing groups and no license entity is created.
        /// </summary>
        private void PrepareAssociatedPendingProduct(
            MqttClientAssociationResponse mqttResponse,
            AssociateProductInterServiceRequest associationRequest,
            DateTime associationDateTimeUtc,
            List<PendingProduct> newPendingProducts,
            List<GroupAssignment> newGroupAssignments)
        {
            PendingProduct associatedPendingProduct = new()
            {
                Id = mqttResponse.SerialNumber,
                CreationDateTime_Utc = associationDateTimeUtc,
                PendingLicenseRequest = associationRequest.LicenseRequest
            };

            newPendingProducts.Add(associatedPendingProduct);

            if (associationRequest.GroupId is not null)
            {
                newGroupAssignments.Add(new GroupAssignment
                {
                    Id = associatedPendingProduct.Id,
                    PendingProductId = associatedPendingProduct.Id,
                    GroupId = associationRequest.GroupId.Value,
                    AssignmentDateTime_Utc = associationDateTimeUtc,
                    CustomizationData = associationRequest.CustomizationData,
                    CustomizationVersion = associationRequest.CustomizationVersion,
                    DeploymentState = EDeploymentState.PendingConfirmation,
                    ScheduledDeploymentDateTime_Utc = null,
                });
            }
        }

        /// <summary>
        /// Differs from the serial-number path in four ways: it checks the cache by product id, it
        /// skips the pending-product check, it keeps the MQTT error message on every answer, and it
        /// builds entities only for fully associated answers.
        /// </summary>
        public async Task<AssociateMultipleProductsInterServiceResponse> AssociateDiscoveredProductsAsync(AssociateDiscoveredProductsInterServiceRequest request)
        {
            List<AssociateProductInterServiceResponse> responses = [];
            List<Product> newProducts = [];
            List<PendingProduct> newPendingProducts = [];
            List<GroupAssignment> newGroupAssignments = [];
            List<ProductLicense> newProductLicenses = [];

            DateTime associationDateTimeUtc = DateTime.UtcNow;
            // Read outside the try block, so an exception here reaches the caller.
            var discoverySetting = _settingBL.GetCurrentSetting<DiscoverySetting>();
            Dictionary<string, AssociateProductInterServiceResponse> responseByProductId = [];

            try
            {
                using var scope = _rootServiceProvider.CreateScope();
                ProductBL productBL = scope.ServiceProvider.GetRequiredService<ProductBL>();

                var associatedProductIds = _productId2Products.Keys.ToHashSet();
                // A repeated id throws inside the try block and is turned into the catch's error
                // response.
                var discoveredProductById = request.DiscoveredProducts.ToDictionary(dp => dp.Id);
                List<DiscoveredProduct> newDiscoveredProducts = [];

                // Classification uses product ids only. A discovered product whose id is not
                // cached goes to MQTT even if its serial number matches a cached product.
                foreach (var dp in request.DiscoveredProducts)
                {
                    if (associatedProductIds.Contains(dp.Id))
                    {
                        Product existingProduct = _productId2Products.Values.FirstOrDefault(p => p.Id == dp.Id);
                        responses.Add(new AssociateProductInterServiceResponse
                        {
                            SerialNumber = dp.SerialNumber,
                            ProductId = dp.Id,
                            AssociationStatus = EProductAssociationStatus.Failed,
                            ErrorMessage = "The product is already associated"
                        });
                    }
                    else
                    {
                        newDiscoveredProducts.Add(dp);
                    }
                }

                if (newDiscoveredProducts.Count == 0)
                {
                    return new AssociateMultipleProductsInterServiceResponse { Responses = responses };
                }

                // The discovery setting is passed along with the discovered products.
                List<MqttClientAssociationResponse> mqttResponses = await _clientManagerInterface.AssociateMqttClientsAsync(newDiscoveredProducts, discoverySetting);

                foreach (var mqttResponse in mqttResponses)
                {
                    // Answers are matched by product id, so an answer whose id was not in the
                    // request is dropped without a response.
                    if (!discoveredProductById.TryGetValue(mqttResponse.Id, out var discoveredProduct))
                    {
                        continue;
                    }

                    // ErrorMessage is copied unconditionally, so associated or pre-associated
                    // entries may also carry text from MQTT.
                    AssociateProductInterServiceResponse associateProductResponse = new()
                    {
                        SerialNumber = mqttResponse.SerialNumber,
                        ProductId = mqttResponse.Id,
                        AssociationStatus = mqttResponse.IsAssociated
                            ? EProductAssociationStatus.Associated
                            : mqttResponse.IsEligibleForPreAssociation
                                ? EProductAssociationStatus.PreAssociated
                                : EProductAssociationStatus.Failed,
                        ErrorMessage = mqttResponse.ErrorMessage
                    };

                    if (!string.IsNullOrEmpty(associateProductResponse.ProductId))
                    {
                        responseByProductId[associateProductResponse.ProductId] = associateProductResponse;
                    }

                    // A pre-associated answer is reported as PreAssociated but creates no pending
                    // product or group assignment.
                    if (mqttResponse.IsAssociated)
                    {
                        PrepareAssociatedProduct(mqttResponse, discoveredProduct, associationDateTimeUtc, newProducts, newGroupAssignments, newProductLicenses);
                    }

                    responses.Add(associateProductResponse);
                }

                // newPendingProducts is never filled on this path, so it is left out of the check
                // and passed empty to the save.
                if (newProducts.Count == 0 && newGroupAssignments.Count == 0 && newProductLicenses.Count == 0)
                {
                    return new AssociateMultipleProductsInterServiceResponse
                    {
                        Responses = responses
                    };
                }

                bool isConfigurationSaved = productBL.TryToAssociateMultipleProducts(newProducts, newPendingProducts, newGroupAssignments, newProductLicenses);

                if (!isConfigurationSaved)
                {
                    // The save-failure response is built from the serial numbers of all discovered
                    // products.
                    return AssociateMultipleProductsInterServiceResponse.GetErrorResponse(
                        request.DiscoveredProducts.Select(r => r.SerialNumber),
                        "Failed to save association data");
                }

                if (newProducts.Any())
                {
                    // Reloaded products replace the locally built ones in the cache, as in the
                    // serial-number path.
                    List<Product> updatedProducts = productBL.GetIdentifiedProducts(newProducts.Select(p => p.Id).ToList());

                    foreach (Product updatedProduct in updatedProducts)
                    {
                        if (!_productId2Products.TryAdd(updatedProduct.Id, updatedProduct) &&
                            responseByProductId.TryGetValue(updatedProduct.Id, out AssociateProductInterServiceResponse failedResponse))
                        {
                            failedResponse.AssociationStatus = EProductAssociationStatus.Failed;
                            failedResponse.ErrorMessage = "The product was persisted but could not be cached.";
                        }
                    }
                }

                if (newProductLicenses.Any())
                {
                    await _licenseService.ActivatePendingProductLicensesAsync();
                }
            }
            catch (Exception ex)
            {
                // This error response is built from discovered product ids, not serial numbers.
                return AssociateMultipleProductsInterServiceResponse.GetErrorResponse(
                    request.DiscoveredProducts.Select(dp => dp.Id),
                    "Database error: " + ex.Message);
            }

            return new AssociateMultipleProductsInterServiceResponse
            {
                Responses = responses
            };
        }

        /// <summary>
        /// Overload for discovered products. The file transfer address and port come from the
        /// discovery data, and no group assignment is created.
        /// </summary>
        private void PrepareAssociatedProduct(
            MqttClientAssociationResponse mqttResponse,
            DiscoveredProduct discoveredProduct,
            DateTime associationDateTimeUtc,
            List<Product> newProducts,
            List<GroupAssignment> newGroupAssignments,
            List<ProductLicense> newProductLicenses)
        {
            // A missing code becomes -1, which leads to an empty Model and IsSupported false when
            // no catalog entry matches.
            int productCode = mqttResponse.Code ?? -1;

            Product associatedProduct = new()
            {
                Id = mqttResponse.Id,
                SerialNumber = mqttResponse.SerialNumber,
                Code = productCode,
                AssociationDateTime_Utc = associationDateTimeUtc,
                FileTransferIPAddress = discoveredProduct.ListeningInterfaceIPAddress,
                FileTransferPort = discoveredProduct.FileTransferPort
            };

            Catalog catalog = _catalogBL.GetCatalog(productCode);
            associatedProduct.Model = catalog?.Model ?? string.Empty;
            associatedProduct.CurrentStatus.IsSupported = catalog is not null;

            newProducts.Add(associatedProduct);

            // Always the default license here, whatever the certificate status, and no pending
            // license request is attached.
            ProductLicense licenseToAdd = ProductLicense.GetDefaultValue(mqttResponse.Id);
            newProductLicenses.Add(licenseToAdd);
        }

        /// <summary>
        /// Sends one configuration state request per id, in list order. An empty list sends
        /// nothing.
        /// </summary>
        public void RecheckProductConfigurationStates(List<string> productIds)
        {
            foreach (string productId in productIds)
            {
                SendProductConfigurationStateRequest(productId);
            }
        }

        /// <summary>
        /// Runs CheckProductStorage once per id, in list order. An empty list does nothing.
        /// </summary>
        public void RecheckProductStorages(List<string> productIds)
        {
            foreach (string productId in productIds)
            {
                CheckProductStorage(productId);
            }
        }

        #endregion Public Methods
    }
}
