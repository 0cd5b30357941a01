/*
 * Stores collected product data through scoped business-logic services and keeps the service's
 * in-memory concurrent caches in step with what it stores. Each helper creates its own DI scope
 * from _rootServiceProvider, resolves one BL service, hands it the batch or filter and lets the
 * scope dispose it. Every helper except AddAutomaticStoppingHighVolumeDataCollectionUpdate catches
 * and logs its exceptions instead of rethrowing. ResetProductLicensiedData brings these together:
 * per product it clears records, logs, archives and items, queues stop updates, then swaps in a
 * trimmed Product copy and persists the batch. Chart colors are cached per formatted id, and
 * HandleCollectSettingChanges reloads the collect setting before rebuilding timers.
 */
#region Using directives
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using MQTTnet.Protocol;

using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Drawing;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.MqttData;
using Allanor.WaveManager.Shared.Constants;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
#endregion Using directives

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices
{
    /// <summary>
    /// Product data collection service
    /// </summary>
    public partial class CollectService : BaseMqttMessageConsumer, ICollectService
    {
        #region Services
        /// <summary>
        /// Update network interface statuses
        /// </summary>
        /// <param name="updatedNetworkInterfaceStatuses"></param>
        private void UpdateStoredNetworkInterfaceStatuses(List<NetworkInterface> updatedNetworkInterfaceStatuses)
        {
            // Any failure, including a null from GetService when NetworkInterfaceBL is not
            // registered (which then throws on the call), is logged and swallowed, so the caller
            // gets no signal that nothing was stored.
            try
            {
                //one scope per service invocation!!! use create scope to return a service scope with a new ServiceProvider that can be used to resolve scoped services
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    // The BL instance belongs to this scope and is disposed with it when the using
                    // block ends, so it must not be kept past this call.
                    NetworkInterfaceBL networkInterfaceBL = scope.ServiceProvider.GetService<NetworkInterfaceBL>();
                    networkInterfaceBL.UpdateMultipleNetworkInterfaceStatuses(updatedNetworkInterfaceStatuses);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot update network statuses, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Remove network interfaces
        /// </summary>
        /// <param name="removedNetworkInterfaces"></param>
        private void RemoveStoredNetworkInterfaces(List<NetworkInterface> removedNetworkInterfaces)
        {
            // A failure is logged here, not rethrown, so the caller cannot tell whether the store
            // delete or the cache removal happened.
            try
            {
                //one scope per service invocation!!! use create scope to return a service scope with a new ServiceProvider that can be used to resolve scoped services
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    NetworkInterfaceBL networkInterfaceBL = scope.ServiceProvider.GetService<NetworkInterfaceBL>();
                    // The store delete runs first; if it throws, the ForEach below is skipped and
                    // the cache and pending queue keep the interfaces, so cache and store stay
                    // matched.
                    networkInterfaceBL.DeleteMultipleNetworkInterfaces(removedNetworkInterfaces);

                    // Walks the same list that was deleted from the store, so each removed
                    // interface also leaves the cache and the pending status queue.
                    removedNetworkInterfaces.ForEach(network =>
                    {
                        // TryRemove returns false without throwing when the formatted id is not
                        // cached, so ids already missing from the cache are harmless; the removed
                        // value is discarded.
                        _formattedId2NetworkInterfaces.TryRemove(network.FormattedId, out var removedNetworkInterface);
                        // Also drops any queued status for the same formatted id, so cache and
                        // pending queue are pruned together.
                        DequeuePendingNetworkInterfaceStatus(network.FormattedId);
                    });
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot remove networks, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Add associated clients
        /// </summary>
        /// <param name="newAssociatedClients"></param>
        private void AddStoredAssociatedClients(List<AssociatedClient> newAssociatedClients)
        {
            // As with the other helpers, errors are logged and not rethrown.
            try
            {
                //one scope per service invocation!!! use create scope to return a service scope with a new ServiceProvider that can be used to resolve scoped services
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    WirelessInterfaceBL wirelessInterfaceBL = scope.ServiceProvider.GetService<WirelessInterfaceBL>();
                    // The batch is stored before the cache is touched; if storing throws, no
                    // client is cached.
                    wirelessInterfaceBL.AddMultipleAssociatedClients(newAssociatedClients);

                    newAssociatedClients.ForEach(newAssociatedClient =>
                    {
                        // TryAdd keeps an entry that is already cached under the MAC address, so
                        // for a duplicate MAC, whether already cached or repeated in this list,
                        // the first cached object stays and later ones are ignored in the cache.
                        _macAddress2AssociatedClients.TryAdd(newAssociatedClient.MacAddress, newAssociatedClient);
                    });
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot add associated clients, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Update associated client statuses
        /// </summary>
        /// <param name="updatedAssociatedClientStatuses"></param>
        private void UpdateStoredAssociatedClientStatuses(List<AssociatedClient> updatedAssociatedClientStatuses)
        {
            // Errors are logged and not rethrown, like the other helpers.
            try
            {
                //one scope per service invocation!!! use create scope to return a service scope with a new ServiceProvider that can be used to resolve scoped services
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    WirelessInterfaceBL wirelessInterfaceBL = scope.ServiceProvider.GetService<WirelessInterfaceBL>();
                    // Only the store is updated here; the _macAddress2AssociatedClients cache is
                    // not touched by this method.
                    wirelessInterfaceBL.UpdateMultipleAssociatedClientStatuses(updatedAssociatedClientStatuses);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot update associated client statuses, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Add automatic stopping high volume data collection update
        /// </summary>
        /// <param name="productId"></param>
        /// <param name="dataType"></param>
        protected void AddAutomaticStoppingHighVolumeDataCollectionUpdate(string productId, EHighVolumeDataType dataType)
        {
            // Unlike the other helpers there is no try/catch, so a resolution or update failure
            // propagates to the caller, including ResetProductLicensiedData.
            _logger.LogDebug($"CollectService Add Automatic Stopping High Volume Data Collection Update");

            //one scope per service invocation!!! use create scope to return a service scope with a new ServiceProvider that can be used to resolve scoped services
            using (var scope = _rootServiceProvider.CreateScope())
            {
                UpdateBL updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                // The update is keyed by product id and data type, so one call queues exactly one
                // stop request for one kind of high-volume data.
                updateBL.AddAutomaticStoppingHighVolumeDataCollectionUpdate(productId, dataType);
            }
        }
        #endregion Services
        #region Business Logic
        /// <summary>
        /// Save gnss records
        /// </summary>
        /// <param name="gnssRecords"></param>
        private void SavePendingGnssRecords(List<GnssRecord> gnssRecords)
        {
            // Failures are logged and swallowed, so the batch passed in is not retried here.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    ProductRecordBL productRecordBL = scope.ServiceProvider.GetService<ProductRecordBL>();
                    // The whole list goes to the BL in one call; nothing here checks for an empty
                    // list.
                    productRecordBL.AddGnssRecords(gnssRecords);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot add gnss records, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Save roaming records
        /// </summary>
        /// <param name="roamingRecords"></param>
        private void SavePendingRoamingRecords(List<RoamingRecord> roamingRecords)
        {
            // Errors from sorting or storing are logged and swallowed.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    WirelessInterfaceRecordBL wirelessInterfaceRecordBL = scope.ServiceProvider.GetService<WirelessInterfaceRecordBL>();
                    // The records are handed over in ascending ProductionDateTime_Utc order;
                    // OrderBy is stable, so records with equal timestamps keep their input order,
                    // and the caller's list is left unchanged because a new list is built.
                    List<RoamingRecord> sortedRoamingRecords = roamingRecords.OrderBy(rr => rr.ProductionDateTime_Utc).ToList();
                    wirelessInterfaceRecordBL.AddRoamingRecords(sortedRoamingRecords);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot add roaming records, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Save wireless interface records
        /// </summary>
        /// <param name="wirelessInterfaceRecords"></param>
        private void SavePendingWirelessInterfaceRecords(List<WirelessInterfaceRecord> wirelessInterfaceRecords)
        {
            // Errors are logged and not rethrown.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    WirelessInterfaceRecordBL wirelessInterfaceRecordBL = scope.ServiceProvider.GetService<WirelessInterfaceRecordBL>();
                    // Unlike roaming records, these are passed in the order received, with no
                    // sorting.
                    wirelessInterfaceRecordBL.AddRecords(wirelessInterfaceRecords);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot add wireless interface records, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Save cellular element records
        /// </summary>
        /// <param name="cellularElementRecords"></param>
        private void SavePendingCellularElementRecords(List<CellularElementRecord> cellularElementRecords)
        {
            // Errors are logged and not rethrown.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    CellularElementRecordBL cellularElementRecordBL = scope.ServiceProvider.GetService<CellularElementRecordBL>();
                    // The batch is passed unchanged in one call.
                    cellularElementRecordBL.AddRecords(cellularElementRecords);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot add cellular element records, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Save bandwidth records
        /// </summary>
        /// <param name="bandwidthRecords"></param>
        private void SavePendingBandwidthRecords(List<BandwidthRecord> bandwidthRecords)
        {
            // Errors are logged and not rethrown.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    BandwidthRecordBL bandwidthRecordBL = scope.ServiceProvider.GetService<BandwidthRecordBL>();
                    // The batch is passed unchanged in one call.
                    bandwidthRecordBL.AddRecords(bandwidthRecords);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot add bandwidth records, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Save logs
        /// </summary>
        /// <typeparam name="LOG_MODEL"></typeparam>
        /// <param name="logs"></param>
        private void SavePendingLogs<LOG_MODEL>(List<LOG_MODEL> logs) where LOG_MODEL : BaseBigDataModel
        {
            // A null list makes Any throw, which is caught and logged like a store failure.
            try
            {
                // An empty list returns without creating a scope or touching LogBL.
                if (logs.Any())
                {
                    // The generic LOG_MODEL is passed through, so one method serves every
                    // BaseBigDataModel log type.
                    using (var scope = _rootServiceProvider.CreateScope())
                    {
                        LogBL logBL = scope.ServiceProvider.GetService<LogBL>();
                        // The write is waited on before the scope is disposed, so errors are caught
                        // by the surrounding try.
                        logBL.AddMultipleLogsAsync<LOG_MODEL>(logs).GetAwaiter().GetResult();
                    }
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot save new logs error: {exc.Message}");
            }
        }
        #endregion Business Logic

        #region RepositoryAccess
        /// <summary>
        /// Clear wireless interface records matching the filter expression provided
        /// </summary>
        /// <param name="filterExpression"></param>
        private async Task ClearFilteredWirelessInterfaceRecordsAsync(Expression<Func<WirelessInterfaceRecord, bool>> filterExpression)
        {
            // The removal is awaited inside the using block, so the scope and its BL stay alive
            // until the delete completes, and a faulted task is caught here.
            try
            {                
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    WirelessInterfaceRecordBL wirelessInterfaceRecordBL = scope.ServiceProvider.GetService<WirelessInterfaceRecordBL>();
                    // The filter is an expression tree, not a compiled delegate, so it can be
                    // handed on to the BL's filtered delete.
                    await wirelessInterfaceRecordBL.RemoveFilteredWirelessInterfaceRecordsAsync(filterExpression);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot remove wireless interface records error: {exc.Message}");
            }
        }

        /// <summary>
        /// Clear roaming records matching the filter expression provided
        /// </summary>
        /// <param name="filterExpression"></param>
        private async Task ClearFilteredRoamingRecordsAsync(Expression<Func<RoamingRecord, bool>> filterExpression)
        {
            // Awaited inside the scope for the same reason as the wireless interface clear;
            // failures are logged, not rethrown.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    WirelessInterfaceRecordBL wirelessInterfaceRecordBL = scope.ServiceProvider.GetService<WirelessInterfaceRecordBL>();
                    // Uses WirelessInterfaceRecordBL, the same BL that stores roaming records.
                    await wirelessInterfaceRecordBL.RemoveFilteredRoamingRecordsAsync(filterExpression);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot remove wireless interface records error: {exc.Message}");
            }
        }

        /// <summary>
        /// Clear wireless interface big data archives matching the filter expression provided
        /// </summary>
        /// <param name="filterExpression"></param>
        private async Task ClearFilteredWirelessInterfaceBigDataArchivesAsync(Expression<Func<BigDataArchive, bool>> filterExpression)
        {
            // Awaited inside the scope; failures are logged, not rethrown.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    BigDataArchiveBL bigDataArchiveBL = scope.ServiceProvider.GetService<BigDataArchiveBL>();
                    // Only archives matching the filter are removed.
                    await bigDataArchiveBL.RemoveFilteredBigDataArchivesAsync(filterExpression);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot remove wireless interface big data archives error: {exc.Message}");
            }
        }

        /// <summary>
        /// Clear cellular element records matching the filter expression provided
        /// </summary>
        /// <param name="filterExpression"></param>
        private async Task ClearFilteredCellularElementRecordsAsync(Expression<Func<CellularElementRecord, bool>> filterExpression)
        {
            // Awaited inside the scope; failures are logged, not rethrown.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    CellularElementRecordBL cellularElementRecordBL = scope.ServiceProvider.GetService<CellularElementRecordBL>();
                    // Only records matching the filter are removed.
                    await cellularElementRecordBL.RemoveFilteredCellularElementRecordsAsync(filterExpression);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot remove cellular element records error: {exc.Message}");
            }
        }

        /// <summary>
        /// Clear bandwidth records matching the filter expression provided
        /// </summary>
        /// <param name="filterExpression"></param>
        private async Task ClearFilteredBandwidthRecordsAsync(Expression<Func<BandwidthRecord, bool>> filterExpression)
        {
            // Awaited inside the scope; failures are logged, not rethrown.
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    BandwidthRecordBL bandwidthRecordBL = scope.ServiceProvider.GetService<BandwidthRecordBL>();
                    // Only records matching the filter are removed.
                    await bandwidthRecordBL.RemoveFilteredBandwidthRecordsAsync(filterExpression);
                }
            }
            catch (Exception exc)
            {
                _logger.LogError($"CollectService : Cannot remove bandwidth records error: {exc.Message}");
            }
        }
        #endregion RepositoryAccess

        /// <summary>
        /// Reset licensed product data to get fast UI display
        /// </summary>
        /// <param name="productIds"></param>
        public void ResetProductLicensiedData(List<string> productIds)
        {
            // Only products already in _productId2Products are reset; ids in productIds that are
            // not cached are ignored, and a repeated id is processed once because the loop runs
            // over cached products. List.Contains scans productIds for each cached product.
            List<Product> productsToUpdate = _productId2Products.Values.Where(p => productIds.Contains(p.Id)).ToList();
            // Collects the new copies so they can be persisted in one batch after the loop.
            List<Product> updatedProducts = new List<Product>();
            foreach (Product product in productsToUpdate)
            {
                // The timestamp is taken per product and the same value goes to the three clear
                // calls. Their returned tasks are not awaited, so the loop moves on while they
                // run.
                var currentDateTime = DateTime.UtcNow;

                //clean associated records
                ClearProductRecordsAsync(product.Id, currentDateTime);

                //clean associated logs
                ClearProductLogsAsync(product.Id, currentDateTime);

                //clean associated big data archives
                ClearProductBigDataArchivesAsync(product.Id, currentDateTime);

                //clean product items
                ClearProductItems(product.Id);

                //stop roaming
                if (product.RoamingCollectionState == EState.Enabled)
                {
                    // A stop update is queued only when the matching collection state is Enabled,
                    // so products not collecting roaming or syslog data get no update; a failure
                    // here is not caught and ends the loop.
                    AddAutomaticStoppingHighVolumeDataCollectionUpdate(product.Id, EHighVolumeDataType.RoamingData);
                }
                //stop syslog
                if (product.SyslogCollectionState == EState.Enabled)
                {
                    AddAutomaticStoppingHighVolumeDataCollectionUpdate(product.Id, EHighVolumeDataType.Syslogs);
                }

                //reset product
                Product resetProduct = new Product()
                {
                    Id = product.Id,
                    SerialNumber = product.SerialNumber,
                    Code = product.Code,
                    Model = product.Model,
                    AssociationDateTime_Utc = product.AssociationDateTime_Utc,
                    FileTransferIPAddress = product.FileTransferIPAddress,
                    FileTransferPort = product.FileTransferPort,

                };
                // Relies on a new Product already holding a CurrentStatus instance. Only these
                // status fields and the identity and file-transfer fields above carry over; every
                // other property takes the new Product's defaults.
                resetProduct.CurrentStatus.DefaultIPAddress = product.CurrentStatus.DefaultIPAddress;
                resetProduct.CurrentStatus.IsSupported = product.CurrentStatus.IsSupported;
                resetProduct.CurrentStatus.IsReachable = product.CurrentStatus.IsReachable;
                resetProduct.CurrentStatus.LastDetectionDateTime_Utc = product.CurrentStatus.LastDetectionDateTime_Utc;
                resetProduct.CurrentStatus.IsWaitingForConnection = product.CurrentStatus.IsWaitingForConnection;
                resetProduct.CurrentStatus.HasIPConflict = product.CurrentStatus.HasIPConflict;
                resetProduct.CurrentStatus.IsConfigurationValidated = product.CurrentStatus.IsConfigurationValidated;
                // The copy is queued for storage even if the cache swap on the next line does not
                // happen.
                updatedProducts.Add(resetProduct);
                // TryUpdate swaps only if the cached value still equals product as read before the
                // loop; if another thread replaced it meanwhile, the cache keeps that value while
                // resetProduct is still persisted.
                _productId2Products.TryUpdate(product.Id, resetProduct, product);
            }

            //update product
            UpdateStoredProducts(updatedProducts);
        }

        /// <summary>
        /// Clean product related items (wireless interfaces,associated clients, network interfaces, cellular elements)
        /// </summary>
        /// <param name="productId"></param>
        private void ClearProductItems(string productId)
        {
            // Each item kind is removed from the store, then from its cache and pending queue; an
            // exception stops the remaining kinds and is only logged.
            try
            {
                // One scope serves all four BLs resolved below.
                using (var scope = _rootServiceProvider.CreateScope())
                {

                    // Clean wireless interface configurations
                    WirelessInterfaceBL wirelessInterfaceBL = scope.ServiceProvider.GetService<WirelessInterfaceBL>();
                    // Store removal comes before cache pruning, so if it throws the cache entries
                    // remain.
                    wirelessInterfaceBL.RemoveFilteredWirelessInterfaces(wirelessInterface => wirelessInterface.ProductId == productId);
                    // Keys are gathered into a list first, then removed one by one from the
                    // concurrent dictionary.
                    var cachedWifsToRemove = _formattedId2WirelessInterfaces.Where(pair => pair.Value.ProductId == productId).Select(pair => pair.Key).ToList();
                    cachedWifsToRemove.ForEach(formattedWirelessInterfaceId =>
                    {
                        _formattedId2WirelessInterfaces.TryRemove(formattedWirelessInterfaceId, out var removedWifCachedConfiguration);
                        // Each removed interface also has its pending status dequeued so it is not
                        // written later.
                        DequeuePendingWirelessInterfaceStatus(formattedWirelessInterfaceId);
                        // The known roaming BSSID collection is keyed by the same formatted id and
                        // removed with it.
                        var isRemovedWifCachedKnownRoamingBSsids = _formattedId2KnownRoamingBSsids.TryRemove(formattedWirelessInterfaceId, out var removedWifCachedKnownRoamingBSsids);
                        if (isRemovedWifCachedKnownRoamingBSsids && removedWifCachedKnownRoamingBSsids != null)
                        {
                            // The removed collection is emptied, so any other code still holding
                            // that same instance sees it empty.
                            removedWifCachedKnownRoamingBSsids.Clear();
                        }
                    });
                    //clean associated clients
                    wirelessInterfaceBL.RemoveNestedFilteredAssociatedClients(associatedClient => associatedClient.CurrentStatus.ProductId == productId);
                    // Clients are matched on CurrentStatus.ProductId, whereas the other item kinds
                    // are matched on their own ProductId.
                    var cachedAssociatedClientsToRemove = _macAddress2AssociatedClients.Where(pair => pair.Value.CurrentStatus.ProductId == productId).Select(pair => pair.Key).ToList();
                    cachedAssociatedClientsToRemove.ForEach(associatedClientMacAddress =>
                    {
                        _macAddress2AssociatedClients.TryRemove(associatedClientMacAddress, out var removedAssociatedClientCachedStatus);
                        // Pending statuses are keyed by MAC address, matching the cache key.
                        DequeuePendingAssociatedClientStatus(associatedClientMacAddress);
                    });
                    // Clean cellular element configurations
                    ElementBL elementBL = scope.ServiceProvider.GetService<ElementBL>();
                    // Elements are removed from the store before their cache entries are pruned.
                    elementBL.RemoveFilteredElements(element => element.ProductId == productId);
                    var cachedElementsToRemove = _formattedId2Elements.Where(pair => pair.Value.ProductId == productId).Select(pair => pair.Key).ToList();
                    cachedElementsToRemove.ForEach(formattedElementId =>
                    {
                        _formattedId2Elements.TryRemove(formattedElementId, out var removedCachedElement);
                        // Each removed element also has its pending status dequeued.
                        DequeuePendingElementStatus(formattedElementId);
                    });
                    // Clean network interface configurations
                    NetworkInterfaceBL networkInterfaceBL = scope.ServiceProvider.GetService<NetworkInterfaceBL>();
                    // Network interfaces go last; if an earlier step threw, these are not removed.
                    networkInterfaceBL.RemoveFilteredNetworkInterfaces(networkInterface => networkInterface.ProductId == productId);
                    var cachedNetworkInterfacesToRemove = _formattedId2NetworkInterfaces.Where(pair => pair.Value.ProductId == productId).Select(pair => pair.Key).ToList();
                    cachedNetworkInterfacesToRemove.ForEach(formattedNetworkInterfaceId =>
                    {
                        _formattedId2NetworkInterfaces.TryRemove(formattedNetworkInterfaceId, out var removedCachedNetworkInterface);
                        // Each removed network interface also has its pending status dequeued.
                        DequeuePendingNetworkInterfaceStatus(formattedNetworkInterfaceId);
                    });
                }
            }
            catch (Exception exc)
            {
                // Only the message is logged; the items already removed before the failure stay
                // removed.
                _logger.LogError($"CollectService : Cannot clean product configuration, error: {exc.Message}");
            }
        }

        /// <summary>
        /// Get the cached chart color of a formatted id, or create and cache a new one
        /// </summary>
        /// <param name="formattedId"></param>
        /// <param name="fromInterfaceId"></param>
        /// <returns></returns>
        private string GetChartColor(string formattedId, bool fromInterfaceId = true)
        {
            // Returns the cached color if present; otherwise builds one and retries until it finds
            // a color no other id uses.
            string chartColor = null;
            var isCachedChartColor = _formattedId2ChartColors.TryGetValue(formattedId, out chartColor);
            // A cached null counts as missing, so a new color is generated.
            if (isCachedChartColor && chartColor != null)
            {
                return chartColor;
            }
            // create and cache new color
            var newChartColor = GetRandomChartColor(formattedId, fromInterfaceId);
            // Values.Contains scans all cached colors, so a color already taken by another id is
            // rejected.
            if (!_formattedId2ChartColors.Values.Contains(newChartColor))
            {
                // The TryAdd result is ignored; the new color is returned either way.
                _formattedId2ChartColors.TryAdd(formattedId, newChartColor);
                return newChartColor;
            }
            // On a clash the method recurses with fromInterfaceId false, so later tries use fully
            // random colors and stop once an unused one appears.
            return GetChartColor(formattedId, false);
        }

        /// <summary>
        /// Html RGB color selection, derived from the formatted id hash or fully random
        /// </summary>
        private string GetRandomChartColor(string formattedId, bool fromInterfaceId = true)
        {
            // With fromInterfaceId true the color starts from the id's hash; otherwise all three
            // channels are random.
            if (fromInterfaceId)
            {
                var interfaceIdBytes = Encoding.UTF8.GetBytes(formattedId);
                using (var sha256 = SHA256.Create())
                {
                    // SHA-256 of the UTF-8 id gives 32 bytes; only the first three are used below.
                    byte[] hash = sha256.ComputeHash(interfaceIdBytes);
                    var newRand = new Random();
                    // Next's upper bound is exclusive, so the value is 0 to 254; it changes every
                    // call, so one id can get different colors, and only the cache keeps a color
                    // stable.
                    int randBrightness = newRand.Next(0, 255);
                    // Map hash values to RGB channels using XOR with random brightness
                    int r = hash[0] ^ randBrightness;
                    // XOR of two byte-range values stays within 0 to 255, so FromArgb accepts it;
                    // for example 0x12 ^ 0x0F gives 0x1D.
                    int g = hash[1] ^ randBrightness;
                    int b = hash[2] ^ randBrightness;
                    // A color built with FromArgb is not a named color, so ToHtml returns a
                    // six-digit hex string such as #1D3A7F.
                    return ColorTranslator.ToHtml(Color.FromArgb(r, g, b));
                }
            }
            else
            {
                // Uses the shared _random, each channel from 0 to 254.
                return ColorTranslator.ToHtml(Color.FromArgb(_random.Next(0, 255), _random.Next(0, 255), _random.Next(0, 255)));
            }
        }

        #region BaseMqttCommunicationService
        ///<inheritdoc/>
        public void HandleCollectSettingChanges()
        {
            // The setting is read first so that InitializeTimers builds from the new values.
            _currentCollectSetting = _settingBL.GetCurrentSetting<CollectSetting>();
            // Existing timers are disposed before new ones are created, so old and new timers do
            // not run side by side.
            DisposeTimers();
            InitializeTimers();
        }
        #endregion BaseMqttCommunicationService
    }
}
