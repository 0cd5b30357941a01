/*
 * Answers feature questions about cached products and applies provisioning changes to the
 * in-memory caches of products, elements, wireless interfaces and network interfaces. Each
 * operation looks up its item in a keyed cache, changes the cached object in place, then persists
 * it through the matching UpdateStored* helper. Failures are logged and reported through the
 * returned response or a false result rather than thrown, so callers always get an answer. Product
 * removal follows a fixed sequence: flag the product, detach it from the MQTT broker, prepare
 * dependent services, delete it through ProductBL, clear internal caches, then start a background
 * purge of records, logs and archives older than the deletion time.
 */
using System.Collections.Concurrent;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Data.Provisioning;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using HighVolumeDataCollectionOptions = Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions;
using Allanor.WaveManager.MqttData;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices
{
    public partial class
        CollectService : Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices.BaseMqttMessageConsumer, Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices.ICollectService, IOperationalService, Allanor.WaveManager.Communication.Services.InterServices.IInterServiceSignalListener
    {
        #region IProductFeatureProcessing Implementation

        // ==========================================================================================================================
        public bool IsProductReachable(string productId)
        {
            // Any exception from the lookup or from reading the status is caught here, so the
            // caller gets false instead of an exception.
            try
            {
                Product? product = null;
                // The product cache is keyed by product id, so an unknown or empty id simply fails
                // the lookup and falls through to the error log below.
                bool isSucceeded = _productId2Products.TryGetValue(productId, out product);
                // A successful lookup can still yield a null entry, so both conditions are
                // required before the status is read.
                if (isSucceeded && product != null)
                {
                    // The answer comes only from the cached status last stored for the product; no
                    // call is made to the device here.
                    return product.CurrentStatus.IsReachable;
                }

                // Reached when the id is missing or maps to null; execution then continues to the
                // shared false result below.
                _logger.LogError($"CollectService : Cannot check product reachability, product not found");
            }
            catch (Exception exception)
            {
                _logger.LogError($"CollectService : Cannot check product reachability, error: {exception.Message}");
            }

            // False covers three cases with the same value: product not found, null entry and
            // caught exception, so callers cannot tell these apart from a product that is
            // genuinely unreachable.
            return false;
        }
        // ==========================================================================================================================

        // ==========================================================================================================================
        public bool IsProductHighVolumeDataCollectionActivationAuthorized(string productId)
        {
            // Follows the same lookup, log and false-on-failure pattern as IsProductReachable.
            try
            {
                Product? product = null;
                bool isSucceeded = _productId2Products.TryGetValue(productId, out product);
                if (isSucceeded && product != null)
                {
                    // Authorization depends only on the cached HasAvailableStorageSpace flag; no
                    // license check is made, so a product with free storage is authorized whatever
                    // its license state.
                    return product.CurrentStatus.HasAvailableStorageSpace;
                }
                // The logged text is shared with the roaming and syslog update paths, so the
                // message alone does not identify which method failed.
                _logger.LogError($"CollectService : Cannot update high volume data, product not found");
            }
            catch (Exception exception)
            {
                _logger.LogError($"CollectService : Cannot update high volume data, error: {exception.Message}");
            }
            // Not found, null entry and exception all return false, so activation is refused on
            // any failure.
            return false;
        }
        // ==========================================================================================================================
        
        // ==========================================================================================================================
        public void HandleProductRoamingCollectionChanges(string productId
                                                        , EState roamingCollectionState
                                                        , HighVolumeDataCollectionOptions.RoamingCollectionOptions roamingCollectionOptions
                                                        , DateTime? roamingEndDateTime_Utc
                                                        , string username)
        {
            // Exceptions from the lookup, the persistence call or the log writing are all logged
            // and swallowed; the method returns nothing, so callers get no signal of failure.
            try
            {
                Product? storedProduct = null;
                bool isSucceeded = _productId2Products.TryGetValue(productId, out storedProduct);
                // When the product is missing nothing is stored and no log entry is written; only
                // the error below is recorded.
                if (isSucceeded && storedProduct != null)
                {
                    // The state, options and end time are set on the shared cached object first,
                    // so the persistence call below writes all three together.
                    storedProduct.RoamingCollectionState = roamingCollectionState;
                    storedProduct.RoamingCollectionOptions = roamingCollectionOptions;
                    // A null end time is stored as given, overwriting any earlier end time.
                    storedProduct.RoamingCollectionEndDateTime_Utc = roamingEndDateTime_Utc;

                    // The collection expression builds a one-item list, because the persistence
                    // helper works on a batch of products.
                    UpdateStoredProducts([storedProduct]);

                    // The new settings are stored even for an unlicensed product; only the status
                    // log entry is skipped when the high-volume collection license is missing.
                    if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.HighVolumeDataCollection))
                    {
                        // The log entry carries the roaming data type, the new state and the
                        // username of whoever requested the change, and runs after persistence so
                        // a persistence exception leaves no log entry.
                        AddHighVolumeDataCollectionSatausUpdateWmlogs(storedProduct
                                                                    , EHighVolumeDataType.RoamingData
                                                                    , roamingCollectionState
                                                                    , username);
                    }
                }
                else
                {
                    _logger.LogError($"CollectService : Cannot update roaming collection data, product not found");
                }
            }
            catch (Exception exception)
            {
                // An exception here can come after the cached object was already changed, so the
                // in-memory values may differ from what was persisted.
                _logger.LogError($"CollectService : Cannot update roaming collection data, error: {exception.Message}");
            }
        }
        // ==========================================================================================================================

        // ==========================================================================================================================
        public void HandleProductSyslogCollectionChanges(string productId
                                                       , EState syslogCollectionState
                                                       , HighVolumeDataCollectionOptions.SyslogCollectionOptions syslogCollectionOptions
                                                       , DateTime? syslogEndDateTime_Utc
                                                       , string username)
        {
            // Mirrors the roaming handler step for step, but writes the syslog fields and logs
            // under the syslog data type.
            try
            {
                Product? storedProduct = null;
                bool isSucceeded = _productId2Products.TryGetValue(productId, out storedProduct);
                // A missing product changes nothing and writes only the error log below.
                if (isSucceeded && storedProduct != null)
                {
                    // The three syslog fields are assigned together on the cached object before
                    // the single persistence call.
                    storedProduct.SyslogCollectionState = syslogCollectionState;
                    storedProduct.SyslogCollectionOptions = syslogCollectionOptions;
                    storedProduct.SyslogCollectionEndDateTime_Utc = syslogEndDateTime_Utc;

                    // Persistence happens before the license check, so settings are stored whether
                    // or not the product is licensed.
                    UpdateStoredProducts([storedProduct]);

                    // Only products licensed for high-volume data collection get a status log
                    // entry for the syslog change.
                    if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.HighVolumeDataCollection))
                    {
                        // The state passed in is what gets logged, along with the requesting
                        // username.
                        AddHighVolumeDataCollectionSatausUpdateWmlogs(storedProduct
                                                                    , EHighVolumeDataType.Syslogs
                                                                    , syslogCollectionState
                                                                    , username);
                    }
                }
                else
                {
                    _logger.LogError($"CollectService : Cannot update syslog collection data, product not found");
                }
            }
            catch (Exception exception)
            {
                // As with roaming, a failure after the assignments above can leave the cache
                // changed but not persisted or logged.
                _logger.LogError($"CollectService : Cannot update syslog collection data, error: {exception.Message}");
            }
        }
        // ==========================================================================================================================
        #endregion IProductFeatureProcessing Implementation

        #region Provisioning

        // ==========================================================================================================================
        public MultipleUpdateOperationInterServiceResponse ValidateMultipleCacheProducts(MultipleUpdateOperationInterServiceRequest request)
        {
            // One response is collected per requested id, in the same order as request.ItemIds; an
            // empty list produces an empty Responses list.
            List<UpdateOperationInterServiceResponse> updateOperationInterServiceResponses = [];
            // Ids are validated one after another; a duplicate id is validated twice and produces
            // two responses.
            foreach(string productId in request.ItemIds)
            {
                // ValidateCacheProduct catches its own exceptions and returns a response, so one
                // failing id does not stop the rest of the batch.
                updateOperationInterServiceResponses.Add(ValidateCacheProduct(productId));
            }
            return new MultipleUpdateOperationInterServiceResponse
            {
                Responses = updateOperationInterServiceResponses
            };
        }

        // ==========================================================================================================================
        public UpdateOperationInterServiceResponse ValidateCacheProduct(string productId)
        {
            // Every path, including exceptions, returns a response carrying the requested id, so
            // batch callers can match results to ids.
            try
            {
                Product? storedProduct = null;
                bool isSucceeded = _productId2Products.TryGetValue(productId, out storedProduct);
                // A missing id or null entry skips to the "Product not found" response below
                // without touching any cache.
                if (isSucceeded && storedProduct != null)
                {
                    // ----------------------------------------------------------------------------------------------
                    // A validated product have to be recognized only if it is licensed
                    if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.Product))
                    {
                        // The extra high-volume license is checked separately from the product
                        // license: a product can be validated without it, it just gets no
                        // validation log entry.
                        if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.HighVolumeDataCollection) == true)
                        {
                            // Validation logs are written before the flag is set and persisted, so
                            // an exception in the logging leaves the product unvalidated and
                            // returns the exception message.
                            AddValidationWmlogs(storedProduct);
                        }

                        // The flag is set on the shared cached instance, so other readers of the
                        // cache see the product as validated immediately, before persistence
                        // completes.
                        storedProduct.CurrentStatus.IsConfigurationValidated = true;

                        // Persists the changed product; an exception here is caught below even
                        // though the in-memory flag has already been set.
                        UpdateStoredProducts([storedProduct]);

                        return new UpdateOperationInterServiceResponse
                        {
                            ItemId = productId,
                            IsUpdated = true
                        };
                    }
                    else
                    {
                        // An unlicensed product is not changed at all, so its
                        // IsConfigurationValidated value stays as it was.
                        return new UpdateOperationInterServiceResponse
                        {
                            ItemId = productId,
                            IsUpdated = false,
                            ErrorMessage = "Product not licensed"
                        };
                    }

                    // ----------------------------------------------------------------------------------------------
                }

                // Reached only when the lookup fails or returns null, since both licensed and
                // unlicensed branches return earlier.
                return new UpdateOperationInterServiceResponse
                {
                    ItemId = productId,
                    IsUpdated = false,
                    ErrorMessage = "Product not found"
                };
            }
            catch (Exception exception)
            {
                // The exception message is both logged and returned in ErrorMessage, so the caller
                // sees the same text as the log.
                _logger.LogError($"CollectService : Cannot validate cache product, error: {exception.Message}");

                return new UpdateOperationInterServiceResponse
                {
                    ItemId = productId,
                    IsUpdated = false,
                    ErrorMessage = exception.Message
                };
            }
        }
        // ==========================================================================================================================

        // ==========================================================================================================================
        public UpdateOperationInterServiceResponse UpdateCacheProductGnssStatus(UpdateProductGnssStatusInterServiceRequest request)
        {
            // Applies the GNSS status from the request to the cached product and persists it,
            // returning an id-tagged response on every path.
            try
            {
                Product? storedProduct = null;
                // The id comes from request.ProductId, and the same id is echoed back in every
                // response.
                bool isSucceeded = _productId2Products.TryGetValue(request.ProductId, out storedProduct);
                if (isSucceeded && storedProduct != null)
                {
                    // Update product gnss status            
                    storedProduct.CurrentStatus.GnssStatus = request.GnssStatus;
                    // The new status is written to the cached instance first, so it is visible in
                    // memory even if this persistence call throws.
                    UpdateStoredProducts([storedProduct]);

                    return new UpdateOperationInterServiceResponse
                    {
                        ItemId = request.ProductId,
                        IsUpdated = true
                    };
                }

                // An unknown id leaves every cache untouched and reports "Product not found";
                // unlike the validation path, no error is logged here.
                return new UpdateOperationInterServiceResponse
                {
                    ItemId = request.ProductId,
                    IsUpdated = false,
                    ErrorMessage = "Product not found"
                };
            }
            catch (Exception exception)
            {
                // The exception message is returned to the caller as ErrorMessage as well as
                // logged.
                _logger.LogError($"CollectService : Cannot validate cache product, error: {exception.Message}");

                return new UpdateOperationInterServiceResponse
                {
                    ItemId = request.ProductId,
                    IsUpdated = false,
                    ErrorMessage = exception.Message
                };
            }
        }
        // ==========================================================================================================================

        // ==========================================================================================================================
        public UpdateOperationInterServiceResponse UpdateElementChartColor(UpdateProductItemChartColorInterServiceRequest request)
        {
            // Updates an element's chart color in three places: the color cache keyed by formatted
            // id, the cached element and the persisted element.
            try
            {
                Element? element;
                // Elements are looked up by request.FormattedId; an unknown formatted id takes the
                // "Element not found" branch.
                bool isSucceeded = _formattedId2Elements.TryGetValue(request.FormattedId, out element);

                // After a successful lookup the element is used without a null check, so a null
                // entry in the cache would throw and be reported through the catch block.
                if (isSucceeded == true)
                {
                    // The three-argument TryUpdate replaces the cached color only if it still
                    // equals the element's current ChartColor, which is why it runs before that
                    // property is overwritten; if the values differ, the color cache keeps its
                    // value and the boolean result is not checked.
                    _formattedId2ChartColors.TryUpdate(element.FormattedId, request.ChartColor, element.ChartColor);

                    // The element's own color is set whatever TryUpdate returned.
                    element.ChartColor = request.ChartColor;

                    // Persists the element as a one-item batch.
                    UpdateStoredElements([element]);
                    
                    return new UpdateOperationInterServiceResponse
                    {
                        ItemId = request.FormattedId,
                        IsUpdated = true
                    };
                }
                else
                {
                    // The missing formatted id is included in the log to help trace which chart
                    // item was requested.
                    _logger.LogError($"Error during updating element chart color, element not found, id: {request.FormattedId}");

                    return new UpdateOperationInterServiceResponse
                    {
                        ItemId = request.FormattedId,
                        IsUpdated = false,
                        ErrorMessage = "Element not found"
                    };
                }
            }
            catch(Exception exception)
            {
                // Any exception, including one from persistence after the in-memory color has
                // changed, returns IsUpdated false with the exception message.
                _logger.LogError($"Error during updating welement chart color, error: {exception.Message}");

                return new UpdateOperationInterServiceResponse
                {
                    ItemId = request.FormattedId,
                    IsUpdated = false,
                    ErrorMessage = exception.Message
                };
            }
        }
        // ==========================================================================================================================

        // ==========================================================================================================================
        public UpdateOperationInterServiceResponse UpdateWirelessInterfaceChartColor(UpdateProductItemChartColorInterServiceRequest request)
        {
            // Same three-step color update as for elements, applied to the wireless interface
            // cache.
            try
            {
                WirelessInterface? wirelessInterface;
                // Wireless interfaces are keyed by formatted id, so request.FormattedId must be in
                // that form.
                bool isSucceeded = _formattedId2WirelessInterfaces.TryGetValue(request.FormattedId, out wirelessInterface);

                // As with elements, a found entry is used without a null check.
                if(isSucceeded == true)
                {
                    // The comparison value is the interface's color before this call, so the color
                    // cache changes only if it still matches that old color.
                    _formattedId2ChartColors.TryUpdate(wirelessInterface.FormattedId, request.ChartColor, wirelessInterface.ChartColor);

                    // Set after TryUpdate, because doing it first would make the comparison value
                    // equal to the new color.
                    wirelessInterface.ChartColor = request.ChartColor;

                    // Persists the updated interface as a single-item batch.
                    UpdateStoredWirelessInterfaces([wirelessInterface]);

                    return new UpdateOperationInterServiceResponse
                    {
                        ItemId = request.FormattedId,
                        IsUpdated = true
                    };
                }
                else
                {
                    // The not-found case is logged with the formatted id and reported as "Wireless
                    // interface not found".
                    _logger.LogError($"Error during updating wireless interface chart color, wireless interface not found, id: {request.FormattedId}");

                    return new UpdateOperationInterServiceResponse
                    {
                        ItemId = request.FormattedId,
                        IsUpdated = false,
                        ErrorMessage = "Wireless interface not found"
                    };
                }
            }
            catch(Exception exception)
            {
                // Exceptions are logged and returned as the error message with IsUpdated false.
                _logger.LogError($"Error during updating wireless interface chart color, error: {exception.Message}");

                return new UpdateOperationInterServiceResponse
                {
                    ItemId = request.FormattedId,
                    IsUpdated = false,
                    ErrorMessage = exception.Message
                };
            }
        }
        // ==========================================================================================================================

        // ==========================================================================================================================
        public UpdateOperationInterServiceResponse UpdateNetworkInterfaceChartColor(UpdateProductItemChartColorInterServiceRequest request)
        {
            // Same three-step color update, applied to the network interface cache.
            try
            {
                NetworkInterface? networkInterface;
                // The lookup uses the network interface cache; ids from the other item types are
                // not found here.
                bool isSucceeded = _formattedId2NetworkInterfaces.TryGetValue(request.FormattedId, out networkInterface);

                // The interface is used directly once found, without a null check.
                if (isSucceeded == true)
                {
                    // Must run while networkInterface.ChartColor still holds the old color, which
                    // serves as the comparison value.
                    _formattedId2ChartColors.TryUpdate(networkInterface.FormattedId, request.ChartColor, networkInterface.ChartColor);
                    
                    // The interface's own color changes even when the color cache was left as it
                    // was.
                    networkInterface.ChartColor = request.ChartColor;

                    // Persists the interface as a one-item batch.
                    UpdateStoredNetworkInterfaces([networkInterface]);

                    return new UpdateOperationInterServiceResponse
                    {
                        ItemId = request.FormattedId,
                        IsUpdated = true
                    };
                }
                else
                {
                    // The not-found case is logged with the formatted id.
                    _logger.LogError($"Error during updating network interface chart color, network interface not found, id: {request.FormattedId}");

                    return new UpdateOperationInterServiceResponse
                    {
                        ItemId = request.FormattedId,
                        IsUpdated = false,
                        ErrorMessage = "Network interface not found"
                    };
                }
            }
            catch(Exception exception)
            {
                // Exceptions are logged and reported back with IsUpdated false.
                _logger.LogError($"Error during updating network interface chart color, error: {exception.Message}");

                return new UpdateOperationInterServiceResponse
                {
                    ItemId = request.FormattedId,
                    IsUpdated = false,
                    ErrorMessage = exception.Message
                };
            }
        }
        // ==========================================================================================================================

        // ==========================================================================================================================
        public async Task<MultipleUpdateOperationInterServiceResponse> RemoveMultipleCacheProductsAsync(MultipleUpdateOperationInterServiceRequest request)
        {
            // Each removal task is started immediately and collected without being awaited, so
            // removals for different ids run concurrently rather than one by one.
            List<Task<UpdateOperationInterServiceResponse>> productDeletionResults = [];
            // Duplicate ids start separate removal tasks for the same product.
            foreach(string productId in request.ItemIds)
            {
                // RemoveCacheProductAsync catches its own exceptions, so each task finishes with a
                // response rather than faulting.
                productDeletionResults.Add(RemoveCacheProductAsync(productId));
            }

            // Task.WhenAll returns results in the order the tasks were added, so responses line up
            // with request.ItemIds.
            var responses = await Task.WhenAll(productDeletionResults);
            // The result array is spread into the Responses collection.
            return new MultipleUpdateOperationInterServiceResponse
            {
                Responses = [.. responses]
            };
        }

        // ==========================================================================================================================
        private async Task<UpdateOperationInterServiceResponse> RemoveCacheProductAsync(string productId)
        {        
            // Deletion runs in a fixed order: flag the product, disassociate it from the broker,
            // prepare dependent services, delete the stored product, clean internal caches, then
            // start the bulk data cleanup. A broker disassociation that reports failure, or any
            // exception before the stored product is deleted, rolls the flag back. Any exception raised
            // after that step returns IsUpdated false, but the other work already done is not undone.
            Product? flaggedProduct = null;
            // Everything up to the end of the deletion sequence is inside this try, so the catch
            // block can roll back the flag through flaggedProduct.
            try
            {
                Product? storedProduct = null;
                bool isSucceeded = _productId2Products.TryGetValue(productId, out storedProduct);
                // A missing or null product skips straight to the "Product not found" response
                // without touching any cache or the broker.
                if (isSucceeded && storedProduct != null)
                {
                    // The timestamp is taken before any other step and later bounds the background
                    // purge: with deletion starting at 10:00:00, a record received at 09:59:59 is
                    // removed but one received at 10:00:05 is kept.
                    DateTime productDeletionDateTime = DateTime.UtcNow;
                    
                    // Marking deletion in progress also queues a status update, so consumers learn
                    // about the pending deletion before the slower steps run.
                    UpdateProductDeletionFlag(storedProduct, true);
                    // Recording the flagged product lets the catch block clear the flag if a later
                    // step throws.
                    flaggedProduct = storedProduct;

                    // ==========================================================================================
                    // Mqtt disassociation
                    var mqttClientDisassociationResponses = await _clientManagerInterface.DisassociateMqttClientsAsync([storedProduct.Id]);
                    // Only one product id was sent to the broker, so only the first response is
                    // read.
                    MqttClientDisassociationResponse? mqttClientDisassociationResponse = mqttClientDisassociationResponses.FirstOrDefault();
                    // The lifted comparison is true only for an explicit false; if the broker
                    // returns no responses the value is null, the test is false and deletion
                    // continues.
                    if (mqttClientDisassociationResponse?.IsDisassociated == false)
                    {
                        // Clearing the flag queues a new status, so consumers see the product
                        // return to normal and nothing else has been changed yet.
                        UpdateProductDeletionFlag(storedProduct, false);

                        return new UpdateOperationInterServiceResponse
                        {
                            ItemId = productId,
                            IsUpdated = false,
                            ErrorMessage = $"Cannot disassociate the product from MQTT broker"
                        };
                    }
                    // ==========================================================================================

                    // ==========================================================================================
                    // Preparing deletion
                    PrepareProductDeletion(productId);
                    // ==========================================================================================

                    // ==========================================================================================
                    // Product deletion
                    using(var scope = _rootServiceProvider.CreateScope())
                    {
                        // The scope limits the lifetime of the resolved ProductBL to this
                        // deletion; a missing registration leaves it null and the call below
                        // throws into the catch block.
                        var productBL = scope.ServiceProvider.GetService<ProductBL>();
                        // Once the stored product is deleted, failures in later steps are reported
                        // but cannot restore it.
                        productBL.DeleteProduct(storedProduct);
                    }
                    // A deleted product keeps its flag, so a later failure queues no status for it.
                    flaggedProduct = null;
                    // ==========================================================================================

                    // ==========================================================================================
                    // Handling the deletion for internal services data
                    HandleProductDeletion(productId);                
                    // ==========================================================================================

                    // ==========================================================================================
                    // Clear big data associated asynchronously
                    _ = ClearBigProductDataAsync(productId, productDeletionDateTime);
                    // ==========================================================================================

                    return new UpdateOperationInterServiceResponse
                    {
                        ItemId = productId,
                        IsUpdated = true
                    };
                }

                // Reached only when the product is missing or null, since the found branch always
                // returns or throws.
                _logger.LogError($"Error during removing product cache, product not found, id: {productId}");
                return new UpdateOperationInterServiceResponse
                {
                    ItemId = productId,
                    IsUpdated = false,
                    ErrorMessage = "Product not found"
                };
            }
            catch (Exception exception)
            {
                // The exception message is logged and returned so the caller sees why removal
                // failed.
                _logger.LogError($"CollectService : Cannot remove cache product, error: {exception.Message}");
                // Null either because the product was never flagged or because the stored product
                // had already been deleted; in both cases no rollback status is queued.
                if (flaggedProduct != null)
                {
                    // Clearing the flag also queues a status update, so the product stops
                    // appearing as being deleted.
                    UpdateProductDeletionFlag(flaggedProduct, false);
                }
                // Work done before the failure, such as broker disassociation or preparation of
                // dependent services, is not undone here.
                return new UpdateOperationInterServiceResponse
                {
                    ItemId = productId,
                    IsUpdated = false,
                    ErrorMessage = exception.Message
                };
            }
        }
        // ==========================================================================================================================
        private void UpdateProductDeletionFlag(Product storedProduct, bool isProductDeletionInProgress)
        {
            // The flag is set on the shared cached instance, so other readers see it immediately.
            storedProduct.IsDeletionInProgress = isProductDeletionInProgress;
            // Every flag change, setting or clearing, queues a pending status so the change is
            // published and not only kept in memory.
            EnqueuePendingProductStatus(storedProduct);
        }
        // ==========================================================================================================================
        private async Task ClearBigProductDataAsync(string productId, DateTime productDeletionDateTime_Utc)
        {
            // The three cleanups run one after another; each helper catches its own errors, so a
            // failure in one does not prevent the next from running.
            try
            {                
                // ProductRecordBL
                await ClearProductRecordsAsync(productId, productDeletionDateTime_Utc);
                
                // LogBL
                await ClearProductLogsAsync(productId, productDeletionDateTime_Utc);
                
                // BigDataArchiveBL
                await ClearProductBigDataArchivesAsync(productId, productDeletionDateTime_Utc);
            }
            catch (Exception exception)
            {
                // Only exceptions that escape the helpers reach this log; since the task is not
                // awaited by its caller, this log is the only record of such a failure.
                _logger.LogError($"CollectService : Cannot remove big product data asynchronously error: {exception.Message}");
            }
        }
        // ==========================================================================================================================
        private async Task ClearProductRecordsAsync(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                // One scope serves all record cleanups below, and every business object resolved
                // from it is released when the scope ends.
                using(var scope = _rootServiceProvider.CreateScope())
                {                    
                    var productRecordBL = scope.ServiceProvider.GetService<ProductRecordBL>();               
                    // Each filter matches the product id and a reception time up to the deletion
                    // timestamp, so data received after deletion started is left in place.
                    await productRecordBL.RemoveFilteredGnssRecordsAsync(gnssRecord => gnssRecord.ProductId == productId &&
                                                                                        gnssRecord.ReceptionDateTime_Utc <= productDeletionDateTime_Utc);

                    // The wireless interface business object removes two record types: interface
                    // records and roaming records.
                    var wirelessInterfaceRecordBL = scope.ServiceProvider.GetService<WirelessInterfaceRecordBL>();
                    await wirelessInterfaceRecordBL.RemoveFilteredWirelessInterfaceRecordsAsync(wirelessInterfaceRecord => wirelessInterfaceRecord.ProductId == productId &&
                                                                                                                           wirelessInterfaceRecord.ReceptionDateTime_Utc <= productDeletionDateTime_Utc);
                    // Roaming records use the same product and reception time bounds as the
                    // interface records above.
                    await wirelessInterfaceRecordBL.RemoveFilteredRoamingRecordsAsync(roamingRecord => roamingRecord.ProductId == productId &&
                                                                                                       roamingRecord.ReceptionDateTime_Utc <= productDeletionDateTime_Utc);

                    // Cellular element records are purged with the same id and time filter.
                    var cellularElementRecordBL = scope.ServiceProvider.GetService<CellularElementRecordBL>();
                    await cellularElementRecordBL.RemoveFilteredCellularElementRecordsAsync(cellularElementRecord => cellularElementRecord.ProductId == productId &&
                                                                                                                     cellularElementRecord.ReceptionDateTime_Utc <= productDeletionDateTime_Utc);

                    // Bandwidth records are the last record type purged in this scope.
                    var bandwidthRecordBL = scope.ServiceProvider.GetService<BandwidthRecordBL>();
                    await bandwidthRecordBL.RemoveFilteredBandwidthRecordsAsync(bandwidthRecord => bandwidthRecord.ProductId == productId &&
                                                                                                   bandwidthRecord.ReceptionDateTime_Utc <= productDeletionDateTime_Utc);
                }
            }
            catch (Exception exception)
            {
                // An exception stops the remaining record types in this method, but the caller
                // still goes on to the log and archive cleanup.
                _logger.LogError($"CollectService : Cannot remove product records error: {exception.Message}");
            }
        }
        // ==========================================================================================================================
        private async Task ClearProductLogsAsync(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                // A separate scope from the record cleanup, so the log business object has its own
                // lifetime.
                using(var scope = _rootServiceProvider.CreateScope())
                {
                    var logBL = scope.ServiceProvider.GetService<LogBL>();               
                    // Wmlogs and license logs filter on creation time, while syslogs filter on
                    // reception time, because those are the timestamp fields each model provides.
                    await logBL.RemoveFilteredLogsAsync<Allanor.WaveManager.Data.Models.Wmlog>(wmlog => wmlog.ProductId == productId &&
                                                                                                       wmlog.CreationDateTime_Utc <= productDeletionDateTime_Utc);

                    // Syslogs are bounded by when they were received rather than created.
                    await logBL.RemoveFilteredLogsAsync<Allanor.WaveManager.Data.Models.Syslog>(syslog => syslog.ProductId == productId &&
                                                                                                         syslog.ReceptionDateTime_Utc <= productDeletionDateTime_Utc);

                    // License logs for the product are removed up to the deletion timestamp.
                    await logBL.RemoveFilteredLogsAsync<Allanor.WaveManager.Data.Models.LicenseLog>(licenseLog => licenseLog.ProductId == productId &&
                                                                                                                  licenseLog.CreationDateTime_Utc <= productDeletionDateTime_Utc);
                }
            }
            catch (Exception exception)
            {
                // A failure skips the remaining log types in this method only.
                _logger.LogError($"CollectService : Cannot remove product wmlog error: {exception.Message}");
            }
        }
        // ==========================================================================================================================
        private async Task ClearProductBigDataArchivesAsync(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                // Archives are purged in their own scope after records and logs.
                using(var scope = _rootServiceProvider.CreateScope())
                {
                    var bigDataArchiveBL = scope.ServiceProvider.GetService<BigDataArchiveBL>();               
                    // Archives are bounded by creation time up to the deletion timestamp.
                    await bigDataArchiveBL.RemoveFilteredBigDataArchivesAsync(bigDataArchive => bigDataArchive.ProductId == productId &&
                                                                                                bigDataArchive.CreationDateTime_Utc <= productDeletionDateTime_Utc);
                }
            }
            catch (Exception exception)
            {
                // Logged and swallowed, as this is the last step of the background purge.
                _logger.LogError($"CollectService : Cannot remove product big data archive error: {exception.Message}");
            }
        }
        // ==========================================================================================================================
        private void PrepareProductDeletion(string productId)
        {
            // Exceptions are logged and swallowed, so RemoveCacheProductAsync goes on to delete
            // the stored product even if preparation fails.
            try
            {
                // The scope covers the wireless interface and notification business objects; the
                // license service is a field and is not resolved from the scope.
                using(var scope = _rootServiceProvider.CreateScope())
                {
                    // Wireless interface data is prepared first, then notifications, then
                    // licensing; an exception at any point skips the remaining preparations.
                    var wirelesInterfaceBL = scope.ServiceProvider.GetService<WirelessInterfaceBL>();
                    wirelesInterfaceBL.PrepareProductDeletion(productId);

                    var notificationBL = scope.ServiceProvider.GetService<NotificationBL>();
                    notificationBL.PrepareProductDeletion(productId);

                    // The license service is called last, so it is skipped if either scoped
                    // preparation throws.
                    _licenseService.PrepareProductDeletion(productId);
                }
            }
            catch (Exception exception)
            {
                // The log text names a different service, but the failure comes from this method's
                // preparation steps.
                _logger.LogError($"NotificationService : Cannot Handle Product Deletion, error: {exception.Message}");
            }
        }
        // ==========================================================================================================================

        #endregion Provisioning
    }
}
