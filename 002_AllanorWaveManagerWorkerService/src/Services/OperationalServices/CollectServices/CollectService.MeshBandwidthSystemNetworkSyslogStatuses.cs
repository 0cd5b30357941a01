/*
 * Applies one product's incoming mesh link, bandwidth, system, network and syslog statuses to the
 * models cached in the service's _formattedId2* dictionaries, then queues the changes through the
 * EnqueuePending* methods. Each status handler keeps only the cached items whose ProductId matches
 * the product and pairs incoming statuses with them by name. It then changes the cached objects in
 * place and hands them to the Update* helpers, which enqueue them one at a time. Bandwidth records
 * and syslogs are queued only when the license service authorizes that feature for the product,
 * while current-status updates are not gated. The reboot and configuration-change helpers pass
 * work on to the alarm service, the deployment service and wmlog generation, each behind a license
 * check.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Factories;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Microsoft.Extensions.Logging;
using BandwidthItemStatus = Allanor.WaveManager.Data.Models.Statuses.BandwidthItemStatus;
using NetworkInterfaceStatus = Allanor.WaveManager.Data.Models.Statuses.NetworkInterfaceStatus;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices
{
    public partial class CollectService : BaseMqttMessageConsumer, ICollectService
    {
        /// <summary>
        /// Each matched wireless interface gets a new mesh link list built from the newest status
        /// per destination MAC. That deduplication runs across the whole message before grouping by
        /// interface. For example, if MAC X is reported on wlan0 at 10:00 and on wlan1 at 10:05,
        /// only wlan1 keeps it. Interfaces with no status in this message keep their previous list.
        /// </summary>
        private void HandleMeshLinkStatuses(Product storedProduct, List<MeshLinkStatus> meshLinkStatuses)
        {
            // Any exception ends the handler and is only logged. This includes the
            // InvalidOperationException that SingleOrDefault throws when two stored interfaces of
            // the product share a name. Interfaces handled before the failure keep their new lists
            // and have already been enqueued.
            try
            {
                _logger.LogDebug("CollectService : Handle received mesh link statuses");
                List<WirelessInterface> storedWirelessInterfaces =
                    _formattedId2WirelessInterfaces.Values.Where(wirelessInterface => wirelessInterface.ProductId == storedProduct.Id).ToList();

                // Get the latest status for each MAC address.
                List<MeshLinkStatus> latestMeshLinkStatuses = meshLinkStatuses.
                    GroupBy(meshLinkStatus => meshLinkStatus.DestinationMACAddress).
                    Select(meshLinkStatus => meshLinkStatus.OrderByDescending(a => a.DateTime_Utc).First()).ToList();

                // Handle case of multiple mesh link statuses for the same wireless interface element.
                IEnumerable<IGrouping<string, MeshLinkStatus>> meshLinkStatusByWirelessInterfaceName =
                    latestMeshLinkStatuses.GroupBy(meshLinkStatus => meshLinkStatus.WirelessInterfaceName);
                foreach (IGrouping<string, MeshLinkStatus> meshLinkStatusesGroup in meshLinkStatusByWirelessInterfaceName)
                {
                    // A group whose name matches no stored interface of this product gets null
                    // here, and its statuses are dropped without a log entry.
                    WirelessInterface? storedWirelessInterface = storedWirelessInterfaces.SingleOrDefault(wirelessInterface => wirelessInterface.Name == meshLinkStatusesGroup.Key);
                    // The list is replaced and the interface enqueued without comparing against
                    // the old statuses, so an unchanged interface is still queued.
                    if (storedWirelessInterface is not null)
                    {
                        // Update the current status.
                        storedWirelessInterface.CurrentMeshLinkStatuses = meshLinkStatusesGroup.Select(meshLinkStatus =>
                            StatusModelFactory.CreateMeshLinkStatus(storedProduct.Id, meshLinkStatus)).ToList();

                        // Update the wireless interface.
                        UpdatePendingWirelessInterfaceStatuses(new List<WirelessInterface>() { storedWirelessInterface });
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during handling product mesh link statuses, error: {ex.Message}");
            }
        }

        /// <summary>
        /// Statuses are grouped by InterfaceName, and each group is applied either to a wireless
        /// interface or to an element. The stored current status is replaced only when none exists,
        /// or when the newest incoming one is not older and differs by IsStatusEquals. Every status
        /// of a matched group becomes a bandwidth record, whether or not the current status
        /// changed.
        /// </summary>
        private void HandleBandwidthStatuses(Product storedProduct, List<BandwidthStatus> bandwidthStatuses)
        {
            // All enqueuing happens after the loop. An exception in any group therefore stops
            // every status and record enqueue for this call, but cached objects already changed
            // keep their new CurrentBandwidthStatus.
            try
            {
                _logger.LogDebug("CollectService : Handle received bandwidth statuses");
                List<Element> storedElements =
                    _formattedId2Elements.Values.Where(element => element.ProductId == storedProduct.Id).ToList();
                List<WirelessInterface> storedWirelessInterfaces =
                    _formattedId2WirelessInterfaces.Values.Where(wirelessInterface => wirelessInterface.ProductId == storedProduct.Id).ToList();

                // Handle case of multiple bandwidth statuses for the same element.
                IEnumerable<IGrouping<string, BandwidthStatus>> bandwidthStatusesGroups =
                    bandwidthStatuses.GroupBy(bandwidthStatus => bandwidthStatus.InterfaceName);
                List<Element> updatedElements = new();
                List<WirelessInterface> updatedWirelessInterfaces = new();
                List<BandwidthRecord> bandwidthRecords = new();
                foreach (IGrouping<string, BandwidthStatus> bandwidthStatusesGroup in bandwidthStatusesGroups)
                {
                    // The route is taken from the first status in the group. If one name carries
                    // both wireless and non-wireless statuses, the whole group follows whichever
                    // arrived first.
                    EProductItemType productType = bandwidthStatusesGroup.First().InterfaceType;
                    if (productType == EProductItemType.WirelessInterface)
                    {
                        WirelessInterface? storedWirelessInterface =
                            storedWirelessInterfaces.SingleOrDefault(a => a.Name == bandwidthStatusesGroup.Key);
                        if (storedWirelessInterface is not null)
                        {
                            // Update the current status.
                            BandwidthStatus? lastBandwidthStatus = bandwidthStatusesGroup.OrderBy(bandwidthStatus => bandwidthStatus.DateTime_Utc).LastOrDefault();
                            if (lastBandwidthStatus is not null)
                            {
                                BandwidthItemStatus bandwidthItemStatus = StatusModelFactory.CreateBandwidthItemStatus(lastBandwidthStatus);
                                // Timestamp guard, traced: stored at 10:00:05 and incoming at
                                // 10:00:00 keeps the stored value even if it differs. Equal
                                // timestamps with different values replace it. Identical values
                                // never re-enqueue the interface.
                                if (storedWirelessInterface.CurrentBandwidthStatus is null ||
                                    (storedWirelessInterface.CurrentBandwidthStatus.ProductionDateTime_Utc <= bandwidthItemStatus.ProductionDateTime_Utc &&
                                    !storedWirelessInterface.CurrentBandwidthStatus.IsStatusEquals(bandwidthItemStatus)))
                                {
                                    storedWirelessInterface.CurrentBandwidthStatus = bandwidthItemStatus;
                                    updatedWirelessInterfaces.Add(storedWirelessInterface);
                                }
                            }

                            // Update historical bandwidths of this interface.
                            bandwidthRecords.AddRange(bandwidthStatusesGroup.OrderBy(status => status.DateTime_Utc).Select(bandwidthStatus =>
                                RecordModelFactory.CreateBandwidthRecord(storedProduct.Id, storedWirelessInterface.Id, bandwidthStatus)));
                        }
                    }
                    else
                    {
                        // Elements are looked up by the same InterfaceName key. Duplicate element
                        // names make SingleOrDefault throw, which aborts the whole batch.
                        Element? storedElement =
                            storedElements.SingleOrDefault(element => element.Name == bandwidthStatusesGroup.Key);
                        if (storedElement is not null)
                        {
                            // Update the current status.
                            BandwidthStatus? lastBandwidthStatus = bandwidthStatusesGroup.OrderBy(bandwidthStatus => bandwidthStatus.DateTime_Utc).LastOrDefault();
                            if (lastBandwidthStatus is not null)
                            {
                                BandwidthItemStatus bandwidthItemStatus = StatusModelFactory.CreateBandwidthItemStatus(lastBandwidthStatus);
                                // Same replacement rule as the wireless branch: an older incoming
                                // production time never overwrites, and an equal status is not
                                // re-enqueued.
                                if (storedElement.CurrentBandwidthStatus is null ||
                                    (storedElement.CurrentBandwidthStatus.ProductionDateTime_Utc <= bandwidthItemStatus.ProductionDateTime_Utc &&
                                    !storedElement.CurrentBandwidthStatus.IsStatusEquals(bandwidthItemStatus)))
                                {
                                    storedElement.CurrentBandwidthStatus = bandwidthItemStatus;
                                    updatedElements.Add(storedElement);
                                }
                            }

                            // Update historical bandwidths of this interface.
                            bandwidthRecords.AddRange(bandwidthStatusesGroup.OrderBy(status => status.DateTime_Utc).Select(bandwidthStatus =>
                                RecordModelFactory.CreateBandwidthRecord(storedProduct.Id, storedElement.Id, bandwidthStatus)));
                        }
                    }
                }

                // Update the elements.
                UpdatePendingElementStatuses(updatedElements);

                // Update the wireless interfaces.
                UpdatePendingWirelessInterfaceStatuses(updatedWirelessInterfaces);

                // Update the bandwidths.
                if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.UseBandwidth))
                {
                    // Only the record enqueue depends on the UseBandwidth license. The records are
                    // still built and the current statuses still updated and enqueued when the
                    // product lacks it.
                    EnqueuePendingBandwidthRecords(bandwidthRecords);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during handling product bandwidth statuses, error: {ex.Message}");
            }
        }

        /// <summary>
        /// Only the status with the latest DateTime_Utc is applied, and earlier ones in the list
        /// are ignored. An empty list makes Last() throw, which is caught and logged with nothing
        /// changed.
        /// </summary>
        private void HandleSystemStatuses(Product storedProduct, List<SystemStatus> systemStatuses)
        {
            try
            {
                // Get the latest status only.
                SystemStatus productStatus =
                    systemStatuses.OrderBy(systemStatus => systemStatus.DateTime_Utc).Last();

                // Handle product reboot detection.
                if (productStatus.SystemUpTime_S < storedProduct.CurrentStatus.SystemUpTime_S)
                {
                    // A reboot is inferred when uptime goes down, for example from a stored 86400
                    // s to an incoming 120 s. This runs before the uptime is overwritten, so the
                    // comparison uses the previous value. A null incoming uptime makes the lifted
                    // comparison false, so no reboot is raised.
                    HandleProductReboot(storedProduct);
                }

                // Register new status.
                storedProduct.CurrentStatus.HorlogeState = productStatus.HorlogeState ?? default;
                storedProduct.CurrentStatus.HorlogeSynchronizationMethod = productStatus.HorlogeSynchronizationMethod ?? default;
                // A missing system time is recorded as the Unix epoch rather than DateTime's
                // default of year 1.
                storedProduct.CurrentStatus.SystemDateTime_Utc = productStatus.SystemDateTime_Utc ?? DateTime.UnixEpoch;
                // A null uptime is stored as 0, so the next status cannot register as a reboot,
                // because no non-negative uptime is below 0.
                storedProduct.CurrentStatus.SystemUpTime_S = productStatus.SystemUpTime_S ?? default;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during handling product system statuses, error: {ex.Message}");
            }
        }

        /// <summary>
        /// Statuses are grouped by NetworkInterfaceName and matched to stored interfaces by Name.
        /// The last status of each group is taken in list order, not sorted by DateTime_Utc, so the
        /// sender's ordering decides which one wins. There is no timestamp guard, so any difference
        /// replaces the stored status.
        /// </summary>
        private void HandleNetworkStatuses(Product storedProduct, List<NetworkStatus> networkStatuses)
        {
            try
            {
                _logger.LogDebug("CollectService : Handle received network statuses");
                List<NetworkInterface> storedNetworkInterfaces =
                    _formattedId2NetworkInterfaces.Values.Where(networkInterface => networkInterface.ProductId == storedProduct.Id).ToList();

                // Handle case of multiple network statuses for the same network interface.
                IEnumerable<IGrouping<string, NetworkStatus>> networkStatusesGroups =
                    networkStatuses.GroupBy(networkStatus => networkStatus.NetworkInterfaceName);
                List<NetworkInterface> updatedNetworkInterfaces = new();
                foreach (IGrouping<string, NetworkStatus> networkStatusesGroup in networkStatusesGroups)
                {
                    NetworkInterface? storedNetworkInterface =
                        storedNetworkInterfaces.SingleOrDefault(networkInterface => networkInterface.Name == networkStatusesGroup.Key);
                    if (storedNetworkInterface is not null)
                    {
                        // Update the current status.
                        NetworkStatus? lastNetworkStatus = networkStatusesGroup.LastOrDefault();
                        if (lastNetworkStatus is not null)
                        {
                            NetworkInterfaceStatus networkInterfaceStatus = StatusModelFactory.CreateNetworkInterfaceStatus(lastNetworkStatus);
                            // Only interfaces whose status is new or differs by IsStatusEquals are
                            // collected, so an unchanged interface produces no enqueue.
                            if (storedNetworkInterface.CurrentStatus is null || !storedNetworkInterface.CurrentStatus.IsStatusEquals(networkInterfaceStatus))
                            {
                                storedNetworkInterface.CurrentStatus = networkInterfaceStatus;
                                updatedNetworkInterfaces.Add(storedNetworkInterface);
                            }
                        }
                    }
                }

                // Update the interfaces.
                UpdatePendingNetworkInterfaceStatuses(updatedNetworkInterfaces);
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during handling product network statuses, error: {ex.Message}");
            }
        }

        /// <summary>
        /// Statuses with a null or empty TextLog are discarded. The UseSyslog license is checked
        /// only when something remains, and the syslogs are created in DateTime_Utc order before
        /// being enqueued. No cached model is changed here. A null list makes Where throw, which is
        /// caught and logged.
        /// </summary>
        private void HandleSyslogStatuses(Product storedProduct, List<SyslogStatus> syslogStatuses)
        {
            try
            {
                _logger.LogDebug("CollectService : Handle received syslog statuses");
                IEnumerable<SyslogStatus> checkedSyslogStatuses = syslogStatuses.Where(syslogStatus => !string.IsNullOrEmpty(syslogStatus.TextLog)) ?? new List<SyslogStatus>();
                // checkedSyslogStatuses is a lazy query, so the filter runs once for Any and again
                // when the syslogs are built.
                if (checkedSyslogStatuses.Any() && _licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.UseSyslog))
                {
                    List<Syslog> updatedSyslogs = new List<Syslog>();
                        updatedSyslogs.AddRange(checkedSyslogStatuses.OrderBy(ss => ss.DateTime_Utc).Select(ss =>
                            LogModelFactory.CreateSyslog(storedProduct.Id, ss)));
                    // Add new syslogs.
                    EnqueuePendingSyslogs(updatedSyslogs);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Error during handling product syslog statuses, error: {ex.Message}");
            }
        }

        #region Utils

        /// <summary>
        /// The caller decides which interfaces changed, and an empty list enqueues nothing.
        /// </summary>
        private void UpdatePendingWirelessInterfaceStatuses(List<WirelessInterface> updatedWirelessInterfaces)
        {
            // Update wireless interfaces.
            foreach (WirelessInterface updatedWirelessInterface in updatedWirelessInterfaces)
            {
                EnqueuePendingWirelessInterfaceStatus(updatedWirelessInterface);
            }
        }

        private void UpdatePendingElementStatuses(List<Element> updatedElements)
        {
            // Update Elements.
            foreach (Element updatedElement in updatedElements)
            {
                   EnqueuePendingElementStatus(updatedElement);
            }
        }
        /// <summary>
        /// Cellular elements go into the same element status queue as plain elements.
        /// </summary>
        private void UpdatePendingCellularElementStatuses(List<CellularElement> updatedCellularElements)
        {
            // Update Elements.
            foreach (CellularElement updatedCellularElement in updatedCellularElements)
            {
                EnqueuePendingElementStatus(updatedCellularElement);
            }
        }

        private void UpdatePendingNetworkInterfaceStatuses(List<NetworkInterface> updatedNetworkInterfaces)
        {
            // Update network interfaces.
            foreach (NetworkInterface updatedNetworkInterface in updatedNetworkInterfaces)
            {
                EnqueuePendingNetworkInterfaceStatus(updatedNetworkInterface);
            }
        }

        /// <summary>
        /// This is the only helper that changes the objects it enqueues. It stamps
        /// LastUpdateDateTime_Utc with the worker's current UTC clock, not a device time, just
        /// before each client is queued.
        /// </summary>
        private void UpdatePendingAssociatedClientStatuses(List<AssociatedClient> updatedAssociatedClients)
        {
            // Update associated clients.
            foreach (AssociatedClient updatedAssociatedClient in updatedAssociatedClients)
            {
                updatedAssociatedClient.CurrentStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;
                EnqueuePendingAssociatedClientStatus(updatedAssociatedClient);
            }
        }

        /// <summary>
        /// The two license checks are independent, so an alarm, wmlogs, both or neither may result,
        /// with the alarm handled first. When reached from HandleSystemStatuses, storedProduct
        /// still holds the status from before the reboot.
        /// </summary>
        private void HandleProductReboot(Product storedProduct)
        {
            // Trigger product reboot alarm if product alarms license is available.
            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.UseProductAlarms))
            {
                _alarmService.HandleProductReboot(storedProduct);
            }

            // Generate product reboot events.
            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.UseEvents))
            {
                AddProductRebootWmlogs(storedProduct);
            }
        }

        /// <summary>
        /// The alarm and the deployment step are both gated on UseRemoteConfiguration, so that one
        /// feature enables both. The deployment service receives the product's Id, FirmwareVersion
        /// and ConfigurationTemplateHash rather than the product itself. The changed-component
        /// flags are passed only to the wmlog generation.
        /// </summary>
        private void HandleProductConfigurationChanges(Product storedProduct, EProductConfigurationComponents updatedProductConfigurationComponents)
        {
            // Trigger product configuration changes alarm if remote configuration license is available.
            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.UseRemoteConfiguration))
            {
                _alarmService.HandleProductConfigurationChanges(storedProduct);
            }
            // Trigger deployment actions if deployment license is available.
            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.UseRemoteConfiguration))
            {
                _deploymentService.HandleProductConfigurationChanges(storedProduct.Id, storedProduct.FirmwareVersion, storedProduct.ConfigurationTemplateHash);
            }

            // Generate product configuration changes events.
            if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.UseEvents))
            {
                AddProductConfigurationChangeWmlogs(storedProduct, updatedProductConfigurationComponents);
            }
        }

        #endregion
    }
}
