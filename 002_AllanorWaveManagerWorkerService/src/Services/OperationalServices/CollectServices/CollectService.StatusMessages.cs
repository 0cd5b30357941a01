/*
 * Handles product status and configuration traffic for the collect service over MQTT. Compressed
 * status payloads are deserialized and decompressed, then passed to the same handler as plain JSON
 * status messages. That handler looks the product up in _productId2Products and skips repeated
 * message orders. It then refreshes reachability and the per-area detailed statuses, each only if
 * the product is licensed for that feature, and finally stamps and enqueues the product. The
 * configuration part publishes state and data requests, then applies received system, capability
 * and physical interface configurations, clearing each component's flag from
 * WaitedConfigurationComponents as it is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.MqttData.CompressedDatas;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices
{
    public partial class CollectService : BaseMqttMessageConsumer, ICollectService
    {
        #region Methods

        /// <summary>
        /// Entry point for uncompressed status payloads and for HandleMqttCompressedStatusMessage
        /// after decompression. Any exception is caught at the end and only its message is logged,
        /// so nothing propagates to the MQTT consumer.
        /// </summary>
        public void HandleMqttStatusMessage(string messagePayload)
        {
            try
            {
                // Try deserialize generic product status
                (bool isSucceded, GenericProductStatus deserializedGenericProductStatus, string errorMessage) = messagePayload.TryDeserialize<GenericProductStatus>();
                // A payload that does not deserialize is logged together with its raw text and
                // dropped before any product state is read or changed.
                if (!isSucceded)
                {
                    _logger.LogError($"CollectService : error during parsing status message, error is : {errorMessage}, messagePayload {messagePayload}");
                    return;
                }

                // Try to get the associated product
                _productId2Products.TryGetValue(deserializedGenericProductStatus.ProductId, out Allanor.WaveManager.Data.Models.Product? receivedProduct);
                // An unknown product id and a product whose deletion is in progress both fall
                // through to the warning branch, so neither gets its status updated.
                if (receivedProduct != null && !receivedProduct.IsDeletionInProgress)
                {
                    // Check message order
                    if (receivedProduct.LastStatusMessageOrder != deserializedGenericProductStatus.MessageOrder)
                    {
                        // The check is inequality, not ordering: with a stored order of 5, an
                        // incoming 5 is skipped as a repeat, while 3 or 6 are both accepted and
                        // become the new stored value. The order is recorded before any update, so
                        // if a later handler throws, a resend with the same order is still
                        // skipped.
                        receivedProduct.LastStatusMessageOrder = deserializedGenericProductStatus.MessageOrder;

                        #region Update Product Status
                        // Stays false when neither Reachability nor Detailed is licensed. In that
                        // case the message order is still recorded, but the product is neither
                        // timestamped nor enqueued.
                        bool isProductUpdated = false;
                        // Get product licensing on "Reachability" feature
                        if (_licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.Reachability))
                        {
                            // HasChanged
                            bool isProductStatusChanged = receivedProduct.CurrentStatus.IsReachable != true;

                            // Reset Reachability
                            receivedProduct.CurrentStatus.IsReachable = true;
                            // isProductStatusChanged was taken before this overwrite, which is how
                            // the switch from not reachable to reachable is detected.
                            receivedProduct.CurrentStatus.LastDetectionDateTime_Utc = DateTime.UtcNow;
                            // Compute next scheduled Reachability
                            receivedProduct.NextReachabilityCheckDateTime_Utc = DateTime.UtcNow;

                            // Manage Reachability changes
                            if (isProductStatusChanged)
                            {
                                // Called only on that transition, after CurrentStatus already
                                // reads as reachable and the detection time has been set, so the
                                // handler sees the new state.
                                HandleProductReachabilityChanges(receivedProduct);
                            }
                            // Set whether or not reachability changed, so every new-order message
                            // for a licensed product leads to a timestamp and an enqueue.
                            isProductUpdated = true;
                        }

                        // Get product licensing on "Detailed Status" feature
                        if (_licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.Detailed))
                        {
                            // Convert to "DetailledProductStatus"
                            DetailledProductStatus deserializedDetailledProductStatus = new(deserializedGenericProductStatus);

                            // Wireless Statuses Updates
                            if (deserializedDetailledProductStatus.WirelessStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.Wireless))
                            {
                                // Each sub-status list is handled only when it is non-empty and
                                // the product holds that list's own feature license, on top of
                                // Detailed. Because Any() is evaluated first, no license lookup is
                                // made for an empty list. If one handler throws, the remaining
                                // handlers and the enqueue are skipped, but the changes already
                                // made stay on the product.
                                HandleWirelessStatuses(receivedProduct, deserializedDetailledProductStatus.WirelessStatuses);
                            }

                            // Gnss Statuses Updates
                            if (deserializedDetailledProductStatus.GnssStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.GNSS))
                            {
                                // Same gating as the wireless block, using the GNSS feature.
                                HandleGnssStatuses(receivedProduct, deserializedDetailledProductStatus.GnssStatuses);
                            }

                            // Cellular Statuses Updates
                            if (deserializedDetailledProductStatus.CellularStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.Cellular))
                            {
                                // Same gating, using the Cellular feature.
                                HandleCellularStatuses(receivedProduct, deserializedDetailledProductStatus.CellularStatuses);
                            }

                            // Roaming Statuses Updates
                            if (deserializedDetailledProductStatus.RoamingStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.RoamingOS))
                            {
                                // Same gating, using the RoamingOS feature.
                                HandleRoamingStatuses(receivedProduct, deserializedDetailledProductStatus.RoamingStatuses);
                            }

                            // Association Statuses Updates
                            if (deserializedDetailledProductStatus.AssociationStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.AssociationOS))
                            {
                                // Same gating, using the AssociationOS feature.
                                HandleAssociationStatuses(receivedProduct, deserializedDetailledProductStatus.AssociationStatuses);
                            }

                            // Mesh Link Statuses Updates
                            if (deserializedDetailledProductStatus.MeshLinkStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.MeshOS))
                            {
                                // Same gating, using the MeshOS feature.
                                HandleMeshLinkStatuses(receivedProduct, deserializedDetailledProductStatus.MeshLinkStatuses);
                            }

                            // Bandwidth Statuses Updates
                            if (deserializedDetailledProductStatus.BandwidthStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.BandwidthOS))
                            {
                                // Same gating, using the BandwidthOS feature.
                                HandleBandwidthStatuses(receivedProduct, deserializedDetailledProductStatus.BandwidthStatuses);
                            }

                            // System Statuses Updates
                            if (deserializedDetailledProductStatus.SystemStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.System))
                            {
                                // Same gating, using the System feature.
                                HandleSystemStatuses(receivedProduct, deserializedDetailledProductStatus.SystemStatuses);
                            }

                            // Network Statuses Updates
                            if (deserializedDetailledProductStatus.NetworkStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.Network))
                            {
                                // Same gating, using the Network feature.
                                HandleNetworkStatuses(receivedProduct, deserializedDetailledProductStatus.NetworkStatuses);
                            }

                            // Syslog Statuses Updates
                            if (deserializedDetailledProductStatus.SyslogStatuses.Any() &&
                                _licenseService.IsAuthorized(receivedProduct.Id, Allanor.WaveManager.Shared.Enums.ELicensedFeature.Syslog))
                            { 
                                // Same gating, using the Syslog feature.
                                HandleSyslogStatuses(receivedProduct, deserializedDetailledProductStatus.SyslogStatuses);
                            }

                            // Set whenever Detailed is licensed, even if every list was empty or
                            // unlicensed and no handler ran.
                            isProductUpdated = true;
                        }

                        // Is Product Updated
                        if (isProductUpdated)
                        {
                            // Set Updated timestamp
                            receivedProduct.CurrentStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;
                            // Enqueue pending updated product to handle
                            EnqueuePendingProductStatus(receivedProduct);
                        }
                        #endregion

                    }
                }
                else
                {
                    // Reached for a missing product and for one being deleted alike. The log shows
                    // the id that came in the payload.
                    _logger.LogWarning($"CollectService : Cannot find product to handle product status, received product id: {deserializedGenericProductStatus.ProductId}");
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, not the payload. Updates applied before
                // the failure, such as the message order or reachability, are not rolled back.
                _logger.LogError($"CollectService : Cannot handle product status, error: {exception.Message}");
            }
        }

        /// <summary>
        /// Wraps the status handler for compressed payloads. A deserialize or decompress failure
        /// that is reported through the returned flags is logged and the message is dropped.
        /// Otherwise the decompressed text follows exactly the same path as an uncompressed status
        /// message.
        /// </summary>
        public void HandleMqttCompressedStatusMessage(string messagePayload)
        {
            // Try deserialize compressed data
            (bool isSucceded, CompressedData? deserializedCompressedData, string errorMessage) = messagePayload.TryDeserialize<CompressedData>();
            if (!isSucceded)
            {
                _logger.LogError($"CollectService : error during parsing compressed status message, error is : {errorMessage}, messagePayload {messagePayload}");
                return;
            }

            // Try to decompress received datas
            bool isSuccesss = CompressionTools.TryDecompress(deserializedCompressedData, out string decompressedDatas);
            if (!isSuccesss)
            {
                // The decompression failure is logged without the payload, unlike the parse
                // failure above.
                _logger.LogError($"CollectService : error during decompressing status message");
                return;
            }

            // The full decompressed JSON is written at debug level, which can be large for
            // detailed statuses.
            _logger.LogDebug($"Decompressed status data: {decompressedDatas}");
            // Any exception raised while handling the decompressed status is caught and logged
            // inside HandleMqttStatusMessage.
            HandleMqttStatusMessage(decompressedDatas);
        }

        /// <summary>
        /// Publishes an empty payload as a ping for the product's configuration state. For client
        /// id C1 and product P7, the topic is configuration/state/C1/P7/request. Publish errors are
        /// logged and swallowed.
        /// </summary>
        private void SendProductConfigurationStateRequest(string storedProductId)
        {
            try
            {
                _logger.LogDebug($"CollectService : Send the product configuration state request :: Ping the product");
                _mqttClientService.Publish($"configuration/state/{string.Format("{0}/{1}/request", _clientManagerInterface.GetClientId(), storedProductId)}", string.Empty);
            }
            catch (Exception exception)
            {
                _logger.LogError($"CollectService : Cannot send the product configuration state request, error: {exception.Message}");
            }
        }

        /// <summary>
        /// Turns the waited-component flags into one request item per set flag. For example,
        /// waiting on SystemConfiguration and PhysicalInterfaceConfigurations yields two items, one
        /// built from each flag by GetProductConfigurationDataRequest. The JSON request is then
        /// published on the configuration data topic.
        /// </summary>
        private void SendProductConfigurationComponentsRequest(string storedProductId, EProductConfigurationComponents storedProductWaitedConfigurationComponents)
        {
            try
            {
                _logger.LogDebug($"CollectService : Send the new product configuration datas request");
                ProductConfigurationDataRequest productConfigurationRequest = new()
                {
                    ExpectedConfigurationData = Enum.GetValues(typeof(EProductConfigurationComponents))
                                                .Cast<EProductConfigurationComponents>()
                                                .Where((EProductConfigurationComponents configurationComponent) =>
                                                {
                                                    // Enum.GetValues walks every defined member, so only
                                                    // the members whose bits are all set in the stored
                                                    // flags pass this filter.
                                                    return storedProductWaitedConfigurationComponents.HasFlag(configurationComponent);
                                                })
                                                .Where((EProductConfigurationComponents configurationComponent) =>
                                                {
                                                    // Drops None, which HasFlag would accept for any
                                                    // stored value if None is zero-valued.
                                                    return configurationComponent != EProductConfigurationComponents.None;
                                                })
                                                .Select((EProductConfigurationComponents configurationComponent) =>
                                                {
                                                    return configurationComponent.GetProductConfigurationDataRequest();
                                                })
                                                .ToList()
                };

                 // Topic layout matches the state request with data in place of state, for example
                 // configuration/data/C1/P7/request, and the request object is sent as JSON.
                 _mqttClientService.Publish($"configuration/data/{string.Format("{0}/{1}/request", _clientManagerInterface.GetClientId(), storedProductId)}", JsonSerializer.Serialize(productConfigurationRequest));
            }
            catch (Exception exception)
            {
                _logger.LogError($"CollectService : Cannot send the product configuration datas request, error: {exception.Message}");
            }
        }

        /// <summary>
        /// Copies identity, firmware and NTP settings from the received system configuration onto
        /// the stored product.
        /// </summary>
        private void UpdateProductSystemConfiguration(Allanor.WaveManager.Data.Models.Product storedProduct, SystemConfiguration systemConfiguration)
        {
            try
            {
                _logger.LogDebug($"CollectService : Update product system configuration");

                storedProduct.Hostname = systemConfiguration.Hostname;
                storedProduct.Version = systemConfiguration.Version;
                storedProduct.Description = systemConfiguration.Description;
                storedProduct.FirmwareId = systemConfiguration.FirmwareId;
                storedProduct.FirmwareVersion = systemConfiguration.FirmwareVersion;
                storedProduct.FirmwareExtension = systemConfiguration.FirmwareExtension;
                // A missing NTP server list is stored as an empty list, so the product never holds
                // null there.
                storedProduct.NTPServerNames = systemConfiguration.NTPServerNames ?? new List<string>();
                storedProduct.NTPServerPort = systemConfiguration.NTPServerPort;
                // The flag is cleared last, so if any assignment above throws, SystemConfiguration
                // remains waited on the product.
                storedProduct.WaitedConfigurationComponents &= ~EProductConfigurationComponents.SystemConfiguration;
            }
            catch (Exception exception)
            {
                _logger.LogError($"CollectService : Cannot update product system configuration, error: {exception.Message}");
            }
        }

        private void UpdateProductCapabilityConfiguration(Allanor.WaveManager.Data.Models.Product storedProduct, CapabilityConfiguration capabilityConfiguration)
        {
            try
            {
                _logger.LogDebug($"CollectService : Update product capability configuration");
                // Clearing this flag marks the capability component as received.
                storedProduct.WaitedConfigurationComponents &= ~EProductConfigurationComponents.CapabilityConfiguration;
            }
            catch (Exception exception)
            {
                _logger.LogError($"CollectService : Update clear product capability configuration, error: {exception.Message}");
            }
        }

        /// <summary>
        /// Reconciles the product's stored elements with the received physical interface list,
        /// matched by ProductItemComparer. For example, stored {A, B} and received {B', C} add C,
        /// update B from B' only if the configurations differ, and remove A.
        /// </summary>
        private void UpdateProductPhysicalInterfaceConfigurations(Allanor.WaveManager.Data.Models.Product storedProduct, List<PhysicalInterfaceConfiguration> physicalInterfaceConfigurations)
        {
            try
            {
                _logger.LogDebug($"CollectService : Update product physical interface configurations");
                // Find product associated wireless interfaces
                List<Allanor.WaveManager.Data.Models.Element> storedElements = _formattedId2Elements.Values.Where((Allanor.WaveManager.Data.Models.Element wirelessInterface) =>
                {
                    // Stored elements are every entry of _formattedId2Elements that belongs to
                    // this product, whatever their kind.
                    return wirelessInterface.ProductId == storedProduct.Id;
                }).ToList();

                Allanor.WaveManager.Data.Models.Comparers.ProductItemComparer<Allanor.WaveManager.Data.Models.Element> wirelessInterfaceComparer = new();

                // Get received physical interfaces
                List<Allanor.WaveManager.Data.Models.Element> receivedElements = new();
                physicalInterfaceConfigurations.ForEach((PhysicalInterfaceConfiguration physicalInterfaceConfiguration) =>
                {
                    // Create stored physical interfaces
                    Allanor.WaveManager.Data.Models.Element? receivedElement = Allanor.WaveManager.Data.Models.Factories.ConfigurationModelFactory.CreateElement(storedProduct.Id, physicalInterfaceConfiguration);
                    // Configurations for which the factory returns null are skipped, so they count
                    // as absent and can cause a matching stored element to be removed.
                    if (receivedElement != null)
                    {
                        // A chart color is computed for every received element, including ones
                        // that match stored elements and are not added.
                        receivedElement.ChartColor = GetChartColor(receivedElement.FormattedId, true);
                        receivedElements.Add(receivedElement);
                    }
                });

                // Get new wireless interfaces
                List<Allanor.WaveManager.Data.Models.Element> newStoredElements = receivedElements.Except(storedElements, wirelessInterfaceComparer).ToList();

                // Get updated stored wireless interfaces
                List<Allanor.WaveManager.Data.Models.Element> updatedStoredElements = new();
                // Intersect yields distinct elements taken from the first sequence, so this list
                // holds the stored instances, which are then modified in place.
                List<Allanor.WaveManager.Data.Models.Element> updatedReceivedElements = storedElements.Intersect(receivedElements, wirelessInterfaceComparer).ToList();
                updatedReceivedElements.ForEach((Allanor.WaveManager.Data.Models.Element storedElement) =>
                {
                    // Get associated received wireless interface
                    Allanor.WaveManager.Data.Models.Element receivedElement = receivedElements.FirstOrDefault((Allanor.WaveManager.Data.Models.Element receivedElement) =>
                    {
                        // If several received elements match one stored element, the first of them
                        // supplies the configuration.
                        return (wirelessInterfaceComparer.Equals(receivedElement, storedElement));
                    })!;

                    // Compare wireless interface configuration
                    if ((receivedElement != null) && (!storedElement.IsConfigurationEquals(receivedElement)))
                    {
                        // The stored instance is modified in place, and only elements whose
                        // configuration actually differs are passed on for update.
                        storedElement.UpdateConfiguration(receivedElement);
                        updatedStoredElements.Add(storedElement);
                    }
                });

                // Get deleted stored wireless interfaces
                List<Allanor.WaveManager.Data.Models.Element> oldStoredElements = storedElements.Except(receivedElements, wirelessInterfaceComparer).ToList();

                // Add new physical interfaces
                if (newStoredElements.Any())
                {
                    // Except also yields distinct elements, so received duplicates under the
                    // comparer are added only once.
                    AddStoredElements(newStoredElements);
                }

                // Update existing physical interfaces
                if (updatedStoredElements.Any())
                {
                    UpdateStoredElements(updatedStoredElements);
                }

                // Remove old physical interfaces
                if (oldStoredElements.Any())
                {
                    // Stored elements that the product no longer reports are removed.
                    RemoveStoredElements(oldStoredElements);
                }

                // Reached only after the add, update and remove steps succeed. If any step throws,
                // the flag stays set and the component is still waited for.
                storedProduct.WaitedConfigurationComponents &= ~EProductConfigurationComponents.PhysicalInterfaceConfigurations;
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed, leaving whichever of the add, update or
                // remove steps already ran in effect.
                _logger.LogError($"CollectService : Cannot update product physical interface configurations, error: {exception.Message}");
            }
        }

        #endregion Methods
    }
}
