/*
 * Turns product state changes into Wmlog entries and reacts to signals from other services. Each
 * Add...Wmlogs helper builds a list of log entries from the product's CurrentStatus, or from the
 * values passed in, and hands it to EnqueuePendingWmlogs. HandleCatalogListChanges recomputes
 * every stored product's firmware support flag and passes only the products whose flag changed to
 * UpdateStoredProducts. RegisterInterServiceSignalHandlers maps three signal types to handlers.
 * Each handler deserializes the payload and runs its check only if that succeeds; the
 * collect-setting handler also rebroadcasts a new signal. When the signal client reconnects, the
 * catalog, collect-setting and network item refreshes are run again directly.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Factories;
using Allanor.WaveManager.MqttData.Topics;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text.Json;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices
{
    public partial class CollectService : BaseMqttMessageConsumer, ICollectService, IOperationalService, IInterServiceSignalListener
    {
        /// <summary>
        /// Handle catalog list changes (firmwares management and new catalog product added)
        /// </summary>
        public void HandleCatalogListChanges()
        {
            // Holds only the products whose IsSupported flag flips in this pass, so
            // UpdateStoredProducts gets just the changed ones, or an empty list when nothing
            // changed.
            List<WaveManager.Data.Models.Product> updatedStoredProducts = new List<WaveManager.Data.Models.Product>();

            // For each product => check if the firmware is supported
            _productId2Products.Values.ToList().ForEach(
                (storedProduct) =>
                {
                    // A product counts as supported only when a catalog exists for its code and
                    // its firmware id is supported. Because of the short-circuit,
                    // IsFirmwareSupported is never asked about a product whose code has no
                    // catalog.
                    var isFirwmareSupported = _catalogBL.GetCatalog(storedProduct.Code) != null &&
                        _catalogBL.IsFirmwareSupported(storedProduct.FirmwareId);

                    // If the firmware supported status changed => update it
                    if (storedProduct.CurrentStatus.IsSupported != isFirwmareSupported)
                    {
                        // The stored product is changed in place before UpdateStoredProducts runs,
                        // so the new flag is already visible through _productId2Products.
                        storedProduct.CurrentStatus.IsSupported = isFirwmareSupported;
                        updatedStoredProducts.Add(storedProduct);
                    }
                });

            // Runs even when the list is empty.
            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Picks the connected or disconnected entry from IsReachable as it is at call time, so the
        /// status must already hold the new value when this is called.
        /// </summary>
        private void AddReachabilityChangeWmlogs(WaveManager.Data.Models.Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            // Log reachable status
            if (!storedProduct.CurrentStatus.IsReachable)
            {
                newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                        "Product disconnected",
                                        ELogItem.NotConnected,
                                        ELogType.Connectivity));
            }
            else
            {
                newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                        "Product connected",
                                        ELogItem.Connected,
                                        ELogType.Connectivity));
            }

            EnqueuePendingWmlogs(newWmlogs);
        }

        /// <summary>
        /// Adds exactly one entry per call, with no check on the product's status.
        /// </summary>
        private void AddProductRebootWmlogs(WaveManager.Data.Models.Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                         "Reboot detected",
                         ELogItem.RebootDetected,
                         ELogType.Connectivity));

            EnqueuePendingWmlogs(newWmlogs);
        }

        /// <summary>
        /// The second argument is a flags value that may combine several configuration components
        /// in one call.
        /// </summary>
        private void AddProductConfigurationChangeWmlogs(WaveManager.Data.Models.Product storedProduct, WaveManager.MqttData.Enums.EProductConfigurationComponents updatedProductConfigurationComponents)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            // Enum.HasFlag returns true for a zero member with any input, so the zero member is
            // filtered out. Example: for a value combining two single-bit members, the list holds
            // those two descriptions, and the message becomes "X, Y configuration(s) updated".
            var updatedEventApis = Enum.GetValues(typeof(WaveManager.MqttData.Enums.EProductConfigurationComponents))
                .Cast<WaveManager.MqttData.Enums.EProductConfigurationComponents>()
                .Where((configurationComponent) => updatedProductConfigurationComponents.HasFlag(configurationComponent))
                .Where((configurationComponent) => configurationComponent != 0)
                .Select((configurationComponent) => configurationComponent.GetDescription()).ToList();


            // When no nonzero component is set, no entry is created and nothing is enqueued.
            if (updatedEventApis.Any())
            {
                newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                            string.Join(", ", updatedEventApis) + " configuration(s) updated",
                                            ELogItem.ConfigurationUpdated,
                                            ELogType.Configuration));
                EnqueuePendingWmlogs(newWmlogs);
            }
        }

        /// <summary>
        /// Only a validated configuration produces an entry. Otherwise an empty list still reaches
        /// EnqueuePendingWmlogs.
        /// </summary>
        private void AddValidationWmlogs(WaveManager.Data.Models.Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            // Log configuration validation
            if (storedProduct.CurrentStatus.IsConfigurationValidated)
            {
                newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                            "Configuration validated",
                                            ELogItem.ConfigurationValidated,
                                            ELogType.Configuration));
            }

            EnqueuePendingWmlogs(newWmlogs);
        }

        /// <summary>
        /// Logs either the start or the end of an IP conflict, depending on HasIPConflict at call
        /// time.
        /// </summary>
        private void AddIPConflictWmlogs(WaveManager.Data.Models.Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            // Log product conflict
            if (storedProduct.CurrentStatus.HasIPConflict)
            {
                newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                            "IP conflit",
                                            ELogItem.IPConflict,
                                            ELogType.Configuration));
            }
            else
            {
                newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                            "End of IP conflit",
                                            ELogItem.IPConflictEnd,
                                            ELogType.Configuration));
            }

            EnqueuePendingWmlogs(newWmlogs);
        }

        /// <summary>
        /// Both outcomes use the same ELogItem.TelemetrySetting, so the valid and invalid entries
        /// differ only in their message text.
        /// </summary>
        private void AddStatusSettingWmlogs(WaveManager.Data.Models.Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            // Check setting
            if (storedProduct.CurrentStatus.IsStatusSettingValid)
            {
                newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                            "Valid status setting",
                                            ELogItem.TelemetrySetting,
                                            ELogType.Configuration));
            }
            else
            {
                newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                            "Invalid status setting",
                                            ELogItem.TelemetrySetting,
                                            ELogType.Configuration));
            }

            EnqueuePendingWmlogs(newWmlogs);
        }

        /// <summary>
        /// Unlike the other helpers, this one records the username on the entry, so the log shows
        /// who switched the collection.
        /// </summary>
        private void AddHighVolumeDataCollectionSatausUpdateWmlogs(WaveManager.Data.Models.Product storedProduct, EHighVolumeDataType dataType, WaveManager.Shared.Enums.EState newCollectionState, string username)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            // These defaults stand for any dataType the switch does not list. Such a type is
            // logged as roaming collection activated, whatever newCollectionState is.
            var collectionStateLogItem = ELogItem.RoamingCollectionActivated;
            var collectionStateMessage = ELogItem.RoamingCollectionActivated.GetDescription();

            switch (dataType)
            {
                case EHighVolumeDataType.RoamingData:

                    collectionStateLogItem = newCollectionState == EState.Enabled ? ELogItem.RoamingCollectionActivated : ELogItem.RoamingCollectionDeactivated;
                    // When enabled, the message adds the time left until
                    // RoamingCollectionEndDateTime_Utc, formatted relative to now. If the end time
                    // is null, the null-conditional call yields null and the message ends with
                    // "for ".
                    collectionStateMessage = newCollectionState == EState.Enabled ? ELogItem.RoamingCollectionActivated.GetDescription() + " for " + storedProduct.RoamingCollectionEndDateTime_Utc?.GetFormattedDateTimeDifference(DateTime.UtcNow) : ELogItem.RoamingCollectionDeactivated.GetDescription();

                    break;

                case EHighVolumeDataType.Syslogs:

                    collectionStateLogItem = newCollectionState == EState.Enabled ? ELogItem.SyslogCollectionActivated : ELogItem.SyslogCollectionDeactivated;
                    // Same pattern for syslogs, using SyslogCollectionEndDateTime_Utc for the
                    // remaining duration.
                    collectionStateMessage = newCollectionState == EState.Enabled ? ELogItem.SyslogCollectionActivated.GetDescription() + " for " + storedProduct.SyslogCollectionEndDateTime_Utc?.GetFormattedDateTimeDifference(DateTime.UtcNow) : ELogItem.SyslogCollectionDeactivated.GetDescription();

                    break;
                default:
                    break;
            }

            // Exactly one entry is enqueued per call, including for a dataType the switch does not
            // list.
            newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                                collectionStateMessage,
                                collectionStateLogItem,
                                ELogType.HighVolumeDataCollection, username));
            EnqueuePendingWmlogs(newWmlogs);
        }

        private void AddProductStorageChangeWmlogs(WaveManager.Data.Models.Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            // The message reports the available space twice: as a size formatted by SizeTools from
            // the byte count, and as the percentage value.
            newWmlogs.Add(LogModelFactory.CreateWmlog(storedProduct.Id,
                $"Product storage space updated, the new available space is {SizeTools.GetFormatttedSize(storedProduct.CurrentStatus.ProductStorageStatus.AvailableDataSize_B)} ({storedProduct.CurrentStatus.ProductStorageStatus.AvailableDataSize_Pr} %)",
                ELogItem.StorageSpaceUpdated,
                ELogType.Storage));

            EnqueuePendingWmlogs(newWmlogs);
        }

        #region Inter Services Signals Management
        /// <summary>
        /// Until this runs, none of these three signal types reach this service. Each handler
        /// receives the raw payload string and the id of the client linked to the signal.
        /// </summary>
        public void RegisterInterServiceSignalHandlers()
        {
            _interServiceSignalClient.RegisterSignalHandler<CatalogUpdatedInterServiceSignal>(HandleCatalogUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<CollectSettingUpdatedInterServiceSignal>(HandleCollectSettingUpdatedInterServiceSignal);
            _interServiceSignalClient.RegisterSignalHandler<ProductStorageUpdatedInterServiceSignal>(HandleProductStorageUpdatedInterServiceSignal);
        }

        public void HandleCatalogUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            // Item1 is the success flag. The deserialized signal itself is not used; a payload
            // that deserializes is only a trigger to recheck the catalog.
            var result = signalPayload.TryDeserialize<CatalogUpdatedInterServiceSignal>();
            if (result.Item1)
            {
                HandleCatalogListChanges();
            }
        }

        public void HandleCollectSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            // Only a payload that deserializes triggers the local update and the forwarding below.
            var result = signalPayload.TryDeserialize<CollectSettingUpdatedInterServiceSignal>();

            if (result.Item1)
            {
                // The local settings are applied before the signal is forwarded, so this service
                // is up to date before the other services are told.
                HandleCollectSettingChanges();

                // Forward signal to other services
                var signal = new CollectSettingUpdatedInterServiceSignal();

                // The forwarded message is a fresh, empty signal. It keeps the incoming
                // associatedClientId, so receivers can still link it to the client that caused the
                // change.
                var interserviceSignalMessage = new InterServiceSignalMessage()
                {
                    Id = signal.GetId(),
                    Payload = JsonSerializer.Serialize(signal),
                    AssociatedClientId = associatedClientId
                };

                // The rebroadcast goes to all services, not only back to the sender.
                _interServiceSignalClient.SendToAll(interserviceSignalMessage);
            }
        }

        public void HandleProductStorageUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            // As with the catalog signal, only the success flag matters here.
            var result = signalPayload.TryDeserialize<ProductStorageUpdatedInterServiceSignal>();

            if (result.Item1)
            {
                // Reevaluates product storage after another service reports a storage change.
                CheckProductStorages();
            }
        }

        /// <summary>
        /// On inter service signal client reconnection => get all inter service signals
        /// </summary>
        private void OnInerServiceSignalClientReConnected(object? sender, EventArgs e)
        {
            // Reruns the catalog and collect-setting checks that the signals would trigger, then
            // reinitializes the network items, without waiting for a signal. The product storage
            // check is not rerun here.
            _logger.LogDebug("CollectService : Handle inter service signal client reconnection");
            HandleCatalogListChanges();
            HandleCollectSettingChanges();
            InitializeNetworkItems();
        }
        #endregion
    }
}
