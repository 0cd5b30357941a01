/*
 * Buffers status changes and time-series records, runs periodic product checks, and applies MQTT
 * configuration messages for the collect service. Status updates are queued in per-kind
 * dictionaries keyed by id, formatted id or MAC address, so only the latest update per key waits
 * to be saved. Record batches are appended to per-kind lists, which SaveRecordGroup later drains
 * as one snapshot. Every queue has its own lock object, and the shared `_productId2Products` cache
 * is read by the timer checks and MQTT handlers. The cache is extended by the pending-association
 * check and changed in place by the storage and configuration handlers, which then queue or
 * persist the result.
 */
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Timers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Communication.Data.Provisioning;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.MqttData.ConfigurationStates;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices;

public partial class CollectService : BaseMqttMessageConsumer, ICollectService, IOperationalService, IInterServiceSignalListener
{
    #region private methods



    /// <summary>
    /// Drains one pending-record list and hands the batch to a save delegate. The list is copied
    /// and cleared while the lock is held, and the save runs after the lock is released, so
    /// producers calling the matching Enqueue method are not blocked during the save. An empty list
    /// returns before anything is copied. If saveAction throws, only the message is logged with the
    /// label; the drained snapshot is discarded and not re-queued.
    /// </summary>
    private void SaveRecordGroup<T>(List<T> pendingRecords, object pendingRecordLock,
        Action<List<T>> saveAction, string label)
    {
        List<T> recordsToSave;
        lock (pendingRecordLock)
        {
            if (pendingRecords.Count == 0) return;
            // A copy is needed because the live list is cleared on the next line and can refill as
            // soon as the lock is released.
            recordsToSave = new List<T>(pendingRecords);
            pendingRecords.Clear();
        }
        try
        {
            saveAction(recordsToSave);
        }
        catch (Exception e)
        {
            _logger.LogError($"CollectService : Cannot save pending {label} records, error: {e.Message}");
        }
    }
    #region Pending product updates (throttling)
    /// <summary>
    /// Keyed by product id, so a second update for the same product before the next save replaces
    /// the first. Only the most recent Product instance is kept, which throttles writes to one per
    /// product per save cycle.
    /// </summary>
    private void EnqueuePendingProductStatus(Product product)
    {
        lock (_productStatusLock)
        {
            _productId2PendingProductStatuses[product.Id] = product;
        }
    }
    
    /// <summary>
    /// Drops a product's queued status, for example when a newer path has already persisted it or
    /// the product is going away; removing an absent id does nothing.
    /// </summary>
    private void DequeuePendingProductStatus(string productId)
    {
        lock (_productStatusLock)
        {
            _productId2PendingProductStatuses.Remove(productId);
        }
    }
    #endregion




    #region Pending element throttling
    /// <summary>
    /// Same last-write-wins throttling as for products, keyed by the element's FormattedId; two
    /// updates for one element between saves leave a single entry holding the later Element.
    /// </summary>
    private void EnqueuePendingElementStatus(Element element)
    {
        lock (_elementStatusLock)
        {
            _formattedId2PendingElementStatuses[element.FormattedId] = element;
        }
    }
    
    
    /// <summary>
    /// Removes a queued element status; an unknown formatted id is ignored by Dictionary.Remove.
    /// </summary>
    private void DequeuePendingElementStatus(string formattedId)
    {
        lock (_elementStatusLock)
        {
            _formattedId2PendingElementStatuses.Remove(formattedId);
        }
    }
    #endregion


    #region Pending wireless interface throttling

    /// <summary>
    /// Keeps only the latest wireless interface status per FormattedId until the next save, under
    /// its own lock so it never contends with the other queues.
    /// </summary>
    private void EnqueuePendingWirelessInterfaceStatus(WirelessInterface wirelessInterface)
    {
        lock (_wirelessInterfaceStatusLock)
        {
            _formattedId2PendingWirelessInterfaceStatuses[wirelessInterface.FormattedId] = wirelessInterface;
        }
    }
    
    
    /// <summary>
    /// Removes a queued wireless interface status by formatted id; a missing key has no effect.
    /// </summary>
    private void DequeuePendingWirelessInterfaceStatus(string formattedId)
    {
        lock (_wirelessInterfaceStatusLock)
        {
            _formattedId2PendingWirelessInterfaceStatuses.Remove(formattedId);
        }
    }
    #endregion



    #region Pending network interface throttling
    /// <summary>
    /// Keeps only the latest network interface status per FormattedId, replacing any entry queued
    /// earlier for the same interface.
    /// </summary>
    private void EnqueuePendingNetworkInterfaceStatus(NetworkInterface networkInterface)
    {
        lock (_networkInterfaceStatusLock)
        {
            _formattedId2PendingNetworkInterfaceStatuses[networkInterface.FormattedId] = networkInterface;
        }
    }


    /// <summary>
    /// Removes a queued network interface status by formatted id; a missing key has no effect.
    /// </summary>
    private void DequeuePendingNetworkInterfaceStatus(string formattedId)
    {
        lock (_networkInterfaceStatusLock)
        {
            _formattedId2PendingNetworkInterfaceStatuses.Remove(formattedId);
        }
    }
    #endregion


    #region Pending associated client throttling
    /// <summary>
    /// Associated clients are keyed by MacAddress rather than by an id, so two reports for one MAC
    /// between saves collapse into the later one.
    /// </summary>
    private void EnqueuePendingAssociatedClientStatus(AssociatedClient associatedClient)
    {
        lock (_associatedClientStatusLock)
        {
            _macAddress2Pending2AssociatedClientStatuses[associatedClient.MacAddress] = associatedClient;
        }
    }
    
    
    /// <summary>
    /// Removes a queued associated-client status by MAC address; a missing key has no effect.
    /// </summary>
    private void DequeuePendingAssociatedClientStatus(string macAddress)
    {
        lock (_associatedClientStatusLock)
        {
            _macAddress2Pending2AssociatedClientStatuses.Remove(macAddress);
        }
    }
    #endregion


    #region Pending gnss records

    /// <summary>
    /// Unlike the status queues, record queues keep every item: batches are appended in arrival
    /// order and duplicates are not merged. An empty list adds nothing.
    /// </summary>
    private void EnqueuePendingGnssRecords(List<GnssRecord> records)
    {
        lock (_gnssRecordLock)
        {
            _pendingGnssRecords.AddRange(records);
        }
    }
    #endregion 


    #region Pending roaming records
    
    /// <summary>
    /// Appends roaming records under their own lock; they stay queued until a save drains the list.
    /// </summary>
    private void EnqueuePendingRoamingRecords(List<RoamingRecord> records)
    {
        lock (_roamingRecordLock)
        {
            _pendingRoamingRecords.AddRange(records);
        }
    }
    #endregion


    #region Pending wireless interface records

    /// <summary>
    /// Appends wireless interface records to their own list; AddRange keeps the incoming order.
    /// </summary>
    private void EnqueuePendingWirelessInterfaceRecords(List<WirelessInterfaceRecord> records)
    {
        lock (_wirelessInterfaceRecordLock)
        {
            _pendingWirelessInterfaceRecords.AddRange(records);
        }
    }
    
    #endregion


    #region Pending cellular element records

    /// <summary>
    /// Appends cellular element records under `_cellularElementRecordLock`, separate from the other
    /// record kinds.
    /// </summary>
    private void EnqueuePendingCellularElementRecords(List<CellularElementRecord> records)
    {
        lock (_cellularElementRecordLock)
        {
            _pendingCellularElementRecords.AddRange(records);
        }
    }

    #endregion


    #region Pending bandwidth records

    /// <summary>
    /// Appends bandwidth records; every record in the batch is kept, even an exact repeat.
    /// </summary>
    private void EnqueuePendingBandwidthRecords(List<BandwidthRecord> records)
    {
        lock (_bandwidthRecordLock)
        {
            _pendingBandwidthRecords.AddRange(records);
        }
    }

    #endregion


    #region Pending syslogs

    /// <summary>
    /// Appends syslog entries to the pending list under `_syslogLock`.
    /// </summary>
    private void EnqueuePendingSyslogs(List<Syslog> syslogs)
    {
        lock (_syslogLock)
        {
            _pendingSyslogs.AddRange(syslogs);
        }
    }

    #endregion


    #region Pending wmlogs

    /// <summary>
    /// Appends wmlog entries to the pending list under `_wmlogLock`.
    /// </summary>
    private void EnqueuePendingWmlogs(List<Wmlog> wmlogs)
    {
        lock (_wmlogLock)
        {
            _pendingWmlogs.AddRange(wmlogs);
        }
    }

    #endregion


    /// <summary>
    /// Periodical check of products whose Roaming or Syslog Collection remains enabled even though its end date is in the past
    /// For such products, stop the collection
    /// </summary>
    private void OnProductHighVolumeDataCheckTimerTriggered(object source, ElapsedEventArgs e)
    {
        // Both checks catch their own exceptions, so a failure in the roaming check does not stop
        // the syslog check from running.
        CheckProductRoamingCollection();
        CheckProductSyslogCollection();
    }



    /// <summary>
    /// Check product whose Roaming Collection remains enabled even though its end date in the past
    /// </summary>
    private void CheckProductRoamingCollection()
    {
        try
        {
            // A product with roaming enabled is selected when the HighVolumeDataCollection license
            // is missing, when it is licensed with no end date, or when it is licensed and the end
            // date has passed. For example, a licensed product whose end date is one hour ahead is
            // skipped, while an unlicensed product is selected whatever its end date.
            var productsWithRemainingRoamingCollection = _productId2Products.Values.Where(p =>
            {
                if (p.RoamingCollectionState == EState.Enabled)
                {
                    if (_licenseService.IsAuthorized(p.Id, ELicensedFeature.HighVolumeDataCollection))
                    {
                        if (p.RoamingCollectionEndDateTime_Utc.HasValue)
                            return p.RoamingCollectionEndDateTime_Utc.Value < DateTime.UtcNow;
                    }
                    // Reached both when the license check fails and when a licensed product has no
                    // end date.
                    return true;
                }

                return false;
            });

            // The Where is lazy, so the license checks and date comparisons run here, while the
            // cache values are being enumerated.
            foreach (var product in productsWithRemainingRoamingCollection)
            {
                // Each selected product gets a stop request for roaming data.
                AddAutomaticStoppingHighVolumeDataCollectionUpdate(product.Id, EHighVolumeDataType.RoamingData);
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Error during checking roaming collection, error {e.Message}");
        }
    }



    /// <summary>
    /// Check product whose Syslog Collection remains enabled even though its end date in the past
    /// </summary>
    private void CheckProductSyslogCollection()
    {
        try
        {
            // Same selection as the roaming check, using the SyslogsCollection license and the
            // syslog end date: unlicensed, licensed without an end date, and licensed past its end
            // date all lead to a stop.
            var productsWithRemainingSyslogCollection = _productId2Products.Values.Where(p =>
            {
                if (p.SyslogCollectionState == EState.Enabled)
                {
                    if (_licenseService.IsAuthorized(p.Id, ELicensedFeature.SyslogsCollection))
                    {
                        if (p.SyslogCollectionEndDateTime_Utc.HasValue)
                            return p.SyslogCollectionEndDateTime_Utc.Value < DateTime.UtcNow;
                    }
                    return true;
                }

                return false;
            });

            foreach (var product in productsWithRemainingSyslogCollection)
            {
                // Each selected product gets a stop request for syslogs.
                AddAutomaticStoppingHighVolumeDataCollectionUpdate(product.Id, EHighVolumeDataType.Syslogs);
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Error during checking syslog collection, error {e.Message}");
        }
    }
    
    
    /// <summary>
    /// Periodical check of the storage status of every product.
    /// </summary>
    private void OnProductStorageCheckTimerTriggered(object source, ElapsedEventArgs e)
    {
        CheckProductStorages();
    }



    /// <summary>
    /// Check all products storage status
    /// </summary>
    private void CheckProductStorages()
    {
        try
        {
            // A failure for one product is caught inside CheckProductStorage, so the loop
            // continues with the remaining products; this outer catch only covers errors from
            // enumerating the cache.
            foreach (var product in _productId2Products.Values)
            {
                CheckProductStorage(product);
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Error during checking products storage, error {e.Message}");
        }
    }

    /// <summary>
    /// Check a product storage status, update it if it has changed
    /// </summary>
    private void CheckProductStorage(Product storedProduct)
    {
        try
        {
            // A new DI scope is created for each product, so the business-logic service and
            // anything it resolves are disposed as soon as this check ends.
            using var scope = _rootServiceProvider.CreateScope();
            
            var productRecordBL = scope.ServiceProvider.GetService<ProductRecordBL>();
            var actualProductStorageStatus = productRecordBL.GetCurrentProductStorageStatus(storedProduct.Id);
            // Nothing is written when the computed status equals the cached one, so a periodic run
            // with no change produces no queued update.
            if (!storedProduct.CurrentStatus.ProductStorageStatus.IsStatusEquals(actualProductStorageStatus))
            {
                storedProduct.CurrentStatus.ProductStorageStatus = actualProductStorageStatus;
                // The cached product is changed in place, so readers of `_productId2Products` see
                // the new storage status before the queued status is saved.
                storedProduct.CurrentStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;
                
                // Queueing the status comes before the change handler, so the pending save holds
                // the new storage status whatever the handler does next.
                EnqueuePendingProductStatus(storedProduct);

                HandleProductStorageChanges(storedProduct);
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Error during checking product storage for product {storedProduct.Id}, error {e.Message}");
        }
    }



    /// <summary>
    /// Check a product storage status
    /// </summary>
    private void CheckProductStorage(string productId)
    {
        try
        {
            Product storedProduct = null;
            // The overload taking an id resolves it from the in-memory cache only; an unknown id
            // is logged as an error and nothing else happens.
            bool foundProduct = _productId2Products.TryGetValue(productId, out storedProduct);
            if (foundProduct && storedProduct is not null)
            {
                CheckProductStorage(storedProduct);
            }
            else
            {
                _logger.LogError($"CollectService : Cannot check product storage, product not found, product id {productId}");
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"CollectService : Cannot check product storage, error: {e.Message}");
        }
    }



    /// <summary>
    /// Periodical check if pending products are associated (MQTT cert).
    /// If so, remove them from the pending list and ensure product exist in the system list.
    /// </summary>
    private async void OnPendingProductAssociationCheckTimerTriggered(object source, ElapsedEventArgs e)
    {
        // The awaited method catches its own exceptions, so nothing escapes this async void timer
        // handler.
        await CheckPendingProductAssociationsAsync();
    }



    /// <summary>
    /// Check pending products MQTT association
    /// </summary>
    private async Task CheckPendingProductAssociationsAsync()
    {
        try
        {
            using var scope = _rootServiceProvider.CreateScope();
            
            var productBL = scope.ServiceProvider.GetRequiredService<ProductBL>();
            var groupBL = scope.ServiceProvider.GetRequiredService<GroupBL>();
            
            // The four lists are built together and passed in one call, so the new products, their
            // group assignments, their licenses and the pending rows to delete are applied as one
            // batch.
            List<Product> newProducts = [];
            List<PendingProduct> removedPendingProducts = [];
            List<GroupAssignment> newGroupAssignments = [];
            List<ProductLicense> newProductLicenses = [];

            // Extract all knowm pending products
            var pendingProducts = productBL.GetAllPendingProducts();
            // Nothing to do when no products are waiting for association.
            if (pendingProducts == null || !pendingProducts.Any())
                return;
            // Pending products are keyed by Id, and MQTT responses are later matched by
            // SerialNumber, so a pending product's Id is expected to be its serial number.
            // Duplicate ids would make ToDictionary throw, which the outer catch logs.
            var pendingProductById = pendingProducts.ToDictionary(pp => pp.Id);

            // Retrieve from MqttClientManager all associated clients
            var mqttClientAssociationResponses =
                await _clientManagerInterface.AssociateMqttClientsAsync(pendingProductById.Keys.ToList());
            // Only responses flagged IsAssociated go further; a null response list becomes null
            // here and skips the whole creation block.
            var associatedClientResponses = mqttClientAssociationResponses?
                .Where(ar => ar.IsAssociated).ToList();
            if (associatedClientResponses is not null && associatedClientResponses.Any())
            {
                // retrieve some group information from associated product
                // they will be missing in MqttClientManager
                var dateTimeUtcNow = DateTime.UtcNow;
                var associatedSerialNumbersHashSet =
                    associatedClientResponses.Select(ar => ar.SerialNumber).ToHashSet();
                // Group assignments made while the product was pending are loaded in one query and
                // keyed by PendingProductId, so they can be copied onto the new product id. A
                // duplicate PendingProductId would make ToDictionary throw.
                var groupAssignmentsByPendingProductId = groupBL
                    .GetFilteredGroupAssignments(ga => associatedSerialNumbersHashSet.Contains(ga.PendingProductId))
                    .ToDictionary(ga => ga.PendingProductId);

                // create products from associated reponses and pending produts
                foreach (var clientAssociationResponse in associatedClientResponses)
                {
                    // A response whose serial number matches no pending product is ignored.
                    if (pendingProductById
                        .TryGetValue(clientAssociationResponse.SerialNumber, out PendingProduct? pendingProduct))
                    {
                        // A missing product code becomes -1. The catalog lookup on that code then
                        // decides Model and IsSupported: no catalog entry gives an empty model and
                        // an unsupported product.
                        var code = clientAssociationResponse.Code ?? -1;
                        Product newProduct = new()
                        {
                            Id = clientAssociationResponse.Id,
                            SerialNumber = clientAssociationResponse.SerialNumber,
                            Code = code,
                            AssociationDateTime_Utc = dateTimeUtcNow
                        };
                        var catalog = _catalogBL.GetCatalog(code);
                        newProduct.Model = catalog?.Model ?? string.Empty;
                        newProduct.CurrentStatus.IsSupported = catalog is not null;
                        
                        newProducts.Add(newProduct);
                        
                        if (groupAssignmentsByPendingProductId
                            .TryGetValue(clientAssociationResponse.SerialNumber, out GroupAssignment? groupAssignmentRef))
                        {
                            // The copied assignment uses the new product id as both its Id and
                            // ProductId, keeps the original group and customization, and is reset
                            // to Scheduled with no scheduled date.
                            newGroupAssignments.Add(new GroupAssignment()
                            {
                                Id = clientAssociationResponse.Id,
                                ProductId = clientAssociationResponse.Id,
                                GroupId = groupAssignmentRef.GroupId,
                                AssignmentDateTime_Utc = groupAssignmentRef.AssignmentDateTime_Utc,
                                CustomizationData = groupAssignmentRef.CustomizationData,
                                CustomizationVersion = groupAssignmentRef.CustomizationVersion,
                                DeploymentState =  EDeploymentState.Scheduled,
                                ScheduledDeploymentDateTime_Utc = null
                            });
                        }

                        //create product lincense
                        ProductLicense productLicense = clientAssociationResponse.CertificateStatus switch
                        {
                           EMqttCertificateSatus.INACTIVE => LicenseTools.GetFreeProductLicense(clientAssociationResponse.Id, clientAssociationResponse.FreeServiceExpirationDatetime_Utc),
                           _ => ProductLicense.GetDefaultValue(clientAssociationResponse.Id)
                        };
                        
                        // A license request made while the product was still pending moves onto
                        // the new product license.
                        productLicense.PendingLicenseRequest = pendingProduct.PendingLicenseRequest;
                        newProductLicenses.Add(productLicense);

                        removedPendingProducts.Add(pendingProduct);
                    }
                }
            }

            // Reached with all lists empty when no response was associated or none matched a
            // pending product, so the database call is skipped.
            if (newProducts.Count == 0 && removedPendingProducts.Count == 0 && newGroupAssignments.Count == 0 && newProductLicenses.Count == 0)
                return;
            
            // add products in the system list, remove them from the pending list
            var isSuccessful = productBL.TryToAssociateMultiplePendingProducts(newProducts, removedPendingProducts, newGroupAssignments, newProductLicenses);
            
            // if all changes occur
            if (isSuccessful)
            {
                // retrieve all products with newly created products
                if (newProducts.Any())
                {
                    // Products are reloaded from storage rather than taken from newProducts, so
                    // the cache holds the persisted form.
                    var newlyIdentifiedProducts = productBL.GetIdentifiedProducts(
                        newProducts.Select(p => p.Id).ToList());
                    foreach (var product in newlyIdentifiedProducts)
                    {
                        // TryAdd keeps any entry already cached under the same id instead of
                        // replacing it.
                        _productId2Products.TryAdd(product.Id, product);
                    }
                }

                if (newProductLicenses.Count > 0)
                {
                    // Runs only after the batch has been persisted, so the licenses it activates
                    // already exist.
                    await _licenseService.ActivatePendingProductLicensesAsync();
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"Error during checking pending products association, error {e.Message}");
        }
    }
    

    #region Handle product configuration state message
    /// <summary>
    /// Handles a configuration-state report from a product. Reachability is updated under
    /// FleetMonitoring and configuration hashes under ConfigurationApply, each only when licensed.
    /// The product is persisted once at the end if either part ran. Unknown products, products
    /// being deleted and payloads that fail to parse are logged as warnings and change nothing.
    /// </summary>
    public void HandleMqttConfigurationStateMessage(string messagePayload)
    {
        _logger.LogDebug($"CollectService Configuration State Message received : {messagePayload}");
        try
        {
            var result = messagePayload.TryDeserialize<ProductConfigurationState>();
            if (result.Success)
            {
                var productConfigurationState = result.Value;

                Product storedProduct = null;
                bool foundProduct = _productId2Products.TryGetValue(productConfigurationState.ProductId, out storedProduct);
                if (foundProduct && storedProduct is not null && !storedProduct.IsDeletionInProgress)
                {
                    bool hasChanged = false;

                    if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.FleetMonitoring))
                    {
                        // Holds the reachability from before this message; the reachability
                        // handler runs only on a false-to-true change, not on every message.
                        bool updateReachable = storedProduct.CurrentStatus.IsReachable;
                        storedProduct.CurrentStatus.IsReachable = true;
                        storedProduct.CurrentStatus.LastDetectionDateTime_Utc = DateTime.UtcNow;
                        storedProduct.CurrentStatus.DefaultIPAddress = productConfigurationState.DefaultIPAddress;
                        storedProduct.CurrentStatus.IsWaitingForConnection = false;
                        // Setting the next reachability check to now pushes it to the time this
                        // message arrived.
                        storedProduct.NextReachabilityCheckDateTime_Utc = DateTime.UtcNow;
                        if (!updateReachable)
                        {
                            HandleProductReachabilityChanges(storedProduct);
                        }
                        
                        hasChanged = true;
                    }

                    if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.ConfigurationApply))
                    {
                        // Update configuration only if different
                        if (storedProduct.ConfigurationHash != productConfigurationState.GlobalConfigurationHash)
                        {
                            // Has to run before the stored hashes are overwritten below, because
                            // it compares the old stored hashes with the incoming ones.
                            var updatedProductConfigurationComponent = GetdUpdatedProductConfigurationComponents(storedProduct, productConfigurationState);
                            // True only when the product had no global hash yet, which is its
                            // first configuration report; on later changes
                            // IsConfigurationValidated is set to false below.
                            var hasJustBeenValidated = String.IsNullOrEmpty(storedProduct.ConfigurationHash);
                            storedProduct.ConfigurationHash = productConfigurationState.GlobalConfigurationHash;
                            storedProduct.SystemConfigurationHash = productConfigurationState.SystemConfigurationHash;
                            storedProduct.PhysicalInterfaceConfigurationsHash = productConfigurationState.PhysicalInterfaceConfigurationsHash;
                            storedProduct.WirelessConfigurationsHash = productConfigurationState.WirelessConfigurationsHash;
                            storedProduct.NetworkConfigurationsHash = productConfigurationState.NetworkConfigurationsHash;
                            storedProduct.StatusServiceConfigurationHash = productConfigurationState.StatusServiceConfigurationHash;
                            storedProduct.ProtocolVersion = productConfigurationState.ProtocolVersion ?? string.Empty;
                            storedProduct.ConfigurationTemplateHash = productConfigurationState.ConfigurationTemplateHash ?? string.Empty;
                            // Combined with OR so that components already waited for stay flagged;
                            // new differences are added, and nothing is cleared here.
                            storedProduct.WaitedConfigurationComponents |= updatedProductConfigurationComponent;

                            // The model and supported flag are refreshed from the catalog using
                            // the code in the message, with the same empty-model, unsupported
                            // fallback used during association.
                            var catalog = _catalogBL.GetCatalog(productConfigurationState.Code);
                            storedProduct.Model = catalog?.Model ?? string.Empty;
                            storedProduct.CurrentStatus.IsSupported = catalog is not null;
                            
                            storedProduct.CurrentStatus.IsConfigurationValidated = hasJustBeenValidated;
                            
                            HandleProductConfigurationChanges(storedProduct, updatedProductConfigurationComponent);
                            
                            hasChanged = true;
                        }
                    }

                    if (hasChanged)
                    {
                        // Runs only when at least one licensed block changed the product; with
                        // neither license the message is only logged.
                        UpdateStoredProducts(new List<Product>() { storedProduct });
                    }
                }
                else
                {
                    _logger.LogWarning($"CollectService : Cannot find product to handle product configuration state, received product id: {productConfigurationState.ProductId}");
                }
            }
            else
            {
                _logger.LogWarning($"CollectService : error during parsing configuration state message, error is : {result.ErrorMessage}");
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"CollectService : Cannot handle product configuration state, error: {e.Message}");
        }
    }




    /// <summary>
    /// determine what has already been applied
    /// </summary>
    private EProductConfigurationComponents GetdUpdatedProductConfigurationComponents(Product storedProduct, ProductConfigurationState productConfigurationState)
    {
        // Sets one flag for each of the five component hashes that differs between the stored
        // product and the message. For example, if only the system and wireless hashes differ, the
        // result is SystemConfiguration | WirelessConfigurations; if all match, it stays None.
        EProductConfigurationComponents result = EProductConfigurationComponents.None;

        if (storedProduct.SystemConfigurationHash != productConfigurationState.SystemConfigurationHash)
        {
            result |= EProductConfigurationComponents.SystemConfiguration;
        }

        if (storedProduct.PhysicalInterfaceConfigurationsHash != productConfigurationState.PhysicalInterfaceConfigurationsHash)
        {
            result |= EProductConfigurationComponents.PhysicalInterfaceConfigurations;
        }

        if (storedProduct.WirelessConfigurationsHash != productConfigurationState.WirelessConfigurationsHash)
        {
            result |= EProductConfigurationComponents.WirelessConfigurations;
        }

        if (storedProduct.NetworkConfigurationsHash != productConfigurationState.NetworkConfigurationsHash)
        {
            result |= EProductConfigurationComponents.NetworkConfigurations;
        }

        if (storedProduct.StatusServiceConfigurationHash != productConfigurationState.StatusServiceConfigurationHash)
        {
            result |= EProductConfigurationComponents.StatusServiceConfiguration;
        }
        
        return result;
    }
    #endregion Handle product configuration state message
    
    
    #region Handle product configuration data message
    /// <summary>
    /// Handles a full configuration-data report. FleetMonitoring updates reachability the same way
    /// as the state handler, except that the default IP address and waiting-for-connection flag are
    /// not touched. InventoryView applies each configuration section that is present in the
    /// message.
    /// </summary>
    public void HandleMqttConfigurationDataMessage(string messagePayload)
    {
        _logger.LogDebug($"CollectService Configuration Data Message received : {messagePayload}");
        try
        {
            var result = messagePayload.TryDeserialize<ProductConfigurationData>();
            if (result.Success)
            {
                var productConfigurationData = result.Value;

                Product storedProduct = null;
                bool foundProduct = _productId2Products.TryGetValue(productConfigurationData.ProductId, out storedProduct);
                if (foundProduct && storedProduct is not null && !storedProduct.IsDeletionInProgress)
                {
                    bool hasChanged = false;

                    if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.FleetMonitoring))
                    {
                        // Previous reachability, used so the reachability handler fires only when
                        // the product was unreachable before this message.
                        bool updateReachable = storedProduct.CurrentStatus.IsReachable;
                        storedProduct.CurrentStatus.IsReachable = true;
                        storedProduct.CurrentStatus.LastDetectionDateTime_Utc = DateTime.UtcNow;
                        storedProduct.NextReachabilityCheckDateTime_Utc = DateTime.UtcNow;
                        if (!updateReachable)
                        {
                            HandleProductReachabilityChanges(storedProduct);
                        }
                        
                        hasChanged = true;
                    }

                    if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.InventoryView))
                    {
                        // Null sections are skipped, so a message with only some sections leaves
                        // the other stored configurations as they are.
                        if (productConfigurationData.SystemConfiguration is not null)
                        {
                            UpdateProductSystemConfiguration(storedProduct, productConfigurationData.SystemConfiguration);
                        }
                        
                        if (productConfigurationData.CapabilityConfiguration is not null)
                        {
                            UpdateProductCapabilityConfiguration(storedProduct, productConfigurationData.CapabilityConfiguration);
                        }

                        if(productConfigurationData.PhysicalInterfaceConfigurations is not null)
                        {
                            UpdateProductPhysicalInterfaceConfigurations(storedProduct, productConfigurationData.PhysicalInterfaceConfigurations);
                        }

                        if (productConfigurationData.WirelessConfigurations is not null)
                        {
                            UpdateProductWirelessConfigurations(storedProduct, productConfigurationData.WirelessConfigurations);
                        }

                        if (productConfigurationData.NetworkConfigurations is not null)
                        {
                            UpdateProductNetworkConfigurations(storedProduct, productConfigurationData.NetworkConfigurations);
                        }
                        
                        if (productConfigurationData.StatusServiceConfiguration is not null)
                        {
                            UpdateProductStatusServiceConfiguration(storedProduct, productConfigurationData.StatusServiceConfiguration);
                        }

                        // Set whenever InventoryView is licensed, even if every section was null,
                        // so the product is persisted anyway.
                        hasChanged = true;
                    }

                    if (hasChanged)
                    {
                        // Single persistence point for both licensed blocks; without either
                        // license nothing is saved.
                        UpdateStoredProducts(new List<Product>() { storedProduct });
                    }
                }
                else
                {
                    _logger.LogWarning($"CollectService : Cannot find product to handle product configuration data, received product id: {productConfigurationData.ProductId}");
                }
            }
            else
            {
                _logger.LogWarning($"CollectService : error during parsing configuration data message, error is : {result.ErrorMessage}");
            }
        }
        catch (Exception e)
        {
            _logger.LogError($"CollectService : Cannot handle product configuration data, error: {e.Message}");
        }
    }
    #endregion Handle product configuration data message
    #endregion
}
