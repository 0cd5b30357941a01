/*
 * Turns one product's batch of received GNSS, cellular, roaming and association statuses into
 * in-memory current-status updates and queued telemetry records. Each handler filters or groups
 * the incoming statuses, uses the latest one per item to update the current status, and queues
 * records only when the license service authorizes the matching feature for that product.
 * Elements, wireless interfaces and clients are looked up in shared dictionaries keyed by
 * formatted id or MAC address. Roaming handling keeps a list of known BSSIDs per interface across
 * calls, under a per-interface lock, so that access points missing from a later status are added
 * as null entries. Each handler catches and logs its own exceptions, so a failing batch is dropped
 * rather than propagated.
 */
using System.Collections.Concurrent;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Factories;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.MqttData;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Microsoft.EntityFrameworkCore.Storage;
using Allanor.WaveManager.Shared.Tools;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices;

public partial class CollectService
    : BaseMqttMessageConsumer, 
        ICollectService, IInterServiceSignalListener
{
    private void HandleGnssStatuses(Product storedProduct, List<GNSSStatus> gnssStatuses)
        {
            try
            {
                _logger.LogDebug("CollectService : Handle received gnss statuses");
                // Statuses without a valid position are excluded from both the current status and
                // the telemetry records; this is a deferred query, so it is re-evaluated each time
                // it is enumerated below.
                IEnumerable<GNSSStatus> validGnssStatuses = gnssStatuses.Where(static gnssStatus => gnssStatus.IsPositionValid) ?? new List<GNSSStatus>();
                // OrderBy is stable, so if several statuses share the latest timestamp, the last
                // of them in input order is taken; the result is null when no status has a valid
                // position.
                GNSSStatus? lastGnssStatus = validGnssStatuses.OrderBy(static gnssStatus => gnssStatus.DateTime_Utc).LastOrDefault();
                if (lastGnssStatus != null)
                {
                    //Always Save Product Status
                    GnssStatus gnssStatus = StatusModelFactory.CreateGnssStatus(lastGnssStatus);
                    // A batch older than the stored status is ignored for the current status. For
                    // example, a stored production time of 10:05 and a new one of 10:03 leave the
                    // stored status untouched.
                    if (storedProduct.CurrentStatus.GnssStatus == null
                        || storedProduct.CurrentStatus.GnssStatus.ProductionDateTime_Utc <= gnssStatus.ProductionDateTime_Utc)
                    {
                        // With no stored status, the ?? false makes the condition true and the new
                        // status is assigned; when the content is equal, the existing object is
                        // kept and only its timestamp moves forward.
                        if (!(storedProduct.CurrentStatus.GnssStatus?.IsStatusEquals(gnssStatus) ?? false))
                        {
                            storedProduct.CurrentStatus.GnssStatus = gnssStatus;
                        }
                        else
                        {
                            storedProduct.CurrentStatus.GnssStatus.ProductionDateTime_Utc = gnssStatus.ProductionDateTime_Utc;
                        }

                        // The flag is set only when the received status was accepted, whether it
                        // replaced the stored one or only refreshed its timestamp.
                        storedProduct.CurrentStatus.IsGnssStatusAutoDefined = true;
                    }
                }
                // Records are queued whether or not the current status changed; the only
                // conditions are at least one valid status and the GNSS_TELEMETRY license for this
                // product.
                if (validGnssStatuses.Any() && _licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.GNSS_TELEMETRY))
                {
                    //Save Product Records for telemetry
                    List<GnssRecord> gnssRecords = [];
                    gnssRecords.AddRange(validGnssStatuses.OrderBy(static gnssStatus => gnssStatus.DateTime_Utc).Select(gnssStatus => RecordModelFactory.CreateGnssRecord(storedProduct.Id, gnssStatus)));
                    EnqueuePendingGnssRecords(gnssRecords);
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and any current-status change made before the
                // exception is kept.
                _logger.LogError("Error during handling product gnss statuses, error: " + e.Message);
            }
        }

        private void HandleCellularStatuses(Product storedProduct, List<CellularStatus> cellularStatuses)
        {
            try
            {
                _logger.LogDebug("CollectService : Handle received cellular statuses");
                // Only cellular elements belonging to this product are considered; the list is a
                // snapshot of the shared map taken once for the whole batch.
                List<Element> elements = _formattedId2Elements.Values.Where(element => element.ProductId == storedProduct.Id && element.Type == EElementType.Cellular).ToList();
                // Statuses are grouped by physical interface name, which is matched against the
                // element Name below.
                IEnumerable<IGrouping<string?, CellularStatus>> cellularStatusGroups = cellularStatuses.GroupBy(cellularStatus => cellularStatus.PhysicalInterfaceName);
                List<CellularElement> modifiedCellularElements = new List<CellularElement>();
                List<CellularElementRecord> cellularRecords = new List<CellularElementRecord>();
                foreach (var cellularStatusesGroup in cellularStatusGroups)
                {
                    // Groups with no matching element are skipped. If two elements of the product
                    // share the name, SingleOrDefault throws and the outer catch ends the whole
                    // batch.
                    if (elements.SingleOrDefault(a => a.Name == cellularStatusesGroup.Key) is CellularElement cellularElement)
                    {
                        //Always Save Product Status
                        CellularStatus? lastCellularStatus = cellularStatusesGroup.OrderBy(static cellularStatus => cellularStatus.DateTime_Utc).LastOrDefault();
                        if (lastCellularStatus != null)
                        {
                            CellularElementStatus cellularStatus = StatusModelFactory.CreateCellularElementStatus(lastCellularStatus);
                            // Unlike GNSS, a status equal in content but newer in time changes
                            // nothing here, so the element is not marked as modified.
                            if (cellularElement.CurrentStatus == null || (cellularElement.CurrentStatus.ProductionDateTime_Utc <= cellularStatus.ProductionDateTime_Utc 
                                                                          && !cellularElement.CurrentStatus.IsStatusEquals(cellularStatus)))
                            {
                                cellularElement.CurrentStatus = cellularStatus;
                                // Only elements whose status actually changed are passed on for a
                                // pending status update.
                                modifiedCellularElements.Add(cellularElement);
                            }
                        }
                        // Records are built for every status in the group in time order, even when
                        // the current status was not replaced.
                        cellularRecords.AddRange(cellularStatusesGroup.OrderBy(static cellularStatus => cellularStatus.DateTime_Utc).Select(cellularStatus => RecordModelFactory.CreateCellularElementRecord(storedProduct.Id, cellularElement.Id, cellularStatus)).ToList()); 
                    }
                }
                // Current statuses are updated without any license check; only the telemetry
                // records depend on CELLULAR_TELEMETRY.
                UpdatePendingCellularElementStatuses(modifiedCellularElements);
                if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.CELLULAR_TELEMETRY))
                {
                    //Save Product Records for telemetry
                    EnqueuePendingCellularElementRecords(cellularRecords);
                }

            }
            catch (Exception e)
            {
                _logger.LogError("Error during handling product cellular statuses, error: " + e.Message);
            }
        }
        
        private void HandleRoamingStatuses(Product storedProduct, List<RoamingStatus> roamingStatuses)
        {
            try
            {
                _logger.LogDebug("CollectService : Handle received roaming statuses");
                // Without the WIFI_ROAMING_TELEMETRY license nothing is done, including the
                // known-BSSID tracking, so tracking resumes from whatever list was last stored.
                if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.WIFI_ROAMING_TELEMETRY))
                {
                    List<WirelessInterface> wirelessInterfaces = _formattedId2WirelessInterfaces.Values.Where(wirelessInterface => wirelessInterface.ProductId == storedProduct.Id).ToList();
                    IEnumerable<IGrouping<string?, RoamingStatus>> roamingStatusGroups = roamingStatuses.GroupBy(roamingStatus => roamingStatus.WirelessInterfaceName);
                    List<RoamingRecord> roamingRecords = [];
                    foreach (var roamingStatusesGroup in roamingStatusGroups)
                    {
                        // Groups whose interface name matches no wireless interface of this
                        // product are ignored.
                        if (wirelessInterfaces.SingleOrDefault(a => a.Name == roamingStatusesGroup.Key) is { } wirelessInterface)
                        {
                            //We need to handle cases where BSsid were known but are missing in recently received status
                            AddNullRoamingAccessPoints(wirelessInterface.FormattedId, roamingStatusesGroup.ToList());
                            
                            //Convert roamingStatuses to Records
                            roamingRecords.AddRange(roamingStatusesGroup.OrderBy(static roamingStatus => roamingStatus.DateTime_Utc).Select(roamingStatus => RecordModelFactory.CreateRoamingRecord(storedProduct.Id, wirelessInterface.Id, roamingStatus)).ToList()); 
                        }
                    }
                    //Save Product Records for telemetry
                    EnqueuePendingRoamingRecords(roamingRecords);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Error during handling product roaming statuses, error: " + e.Message);
            }
        }

        private void AddNullRoamingAccessPoints(string formattedId, List<RoamingStatus> newRoamingStatuses)
        {
            // One lock object per interface formatted id is created on first use, so concurrent
            // batches for the same interface update its known-BSSID list one at a time.
            var lockObj = _formattedId2RoamingLockObjects.GetOrAdd(formattedId, _ => new object());

            lock (lockObj)
            {
                // Statuses are processed oldest first so the known list evolves in time order
                // within the batch.
                List<RoamingStatus> sortedNewRoamingStatuses = newRoamingStatuses.OrderBy(static roamingStatus => roamingStatus.DateTime_Utc).ToList();
                foreach (RoamingStatus roamingStatus in sortedNewRoamingStatuses)
                {
                    if (_formattedId2KnownRoamingBSsids.TryGetValue(formattedId, out var knownRoamingBSsids))
                    {
                        //Missed Bssids
                        List<string> nonReceivedKnownRoamingBSsids = knownRoamingBSsids
                            .Where(kRb => roamingStatus.TopParsedAccessPoints.All(rAc => rAc.BSsid != kRb)).ToList();
                        // Each known BSSID missing from this status gets a null access point item
                        // and is removed from the known list, so it is reported as null only once
                        // until it is seen again. Example: known [A, B] and a status with [A, C]
                        // adds a null B, the list becomes [A], then C is appended to give [A, C].
                        foreach (string nonReceivedKnownRoamingBSsid in nonReceivedKnownRoamingBSsids)
                        {
                            roamingStatus.TopParsedAccessPoints.Add(RoamingAccessPointItem
                                .GetNullRoamingAccessPointItem(nonReceivedKnownRoamingBSsid));
                            knownRoamingBSsids.RemoveAll(kRb => kRb == nonReceivedKnownRoamingBSsid);
                        }

                        //New Bssids
                        List<string> receivedRoamingBssids = roamingStatus.TopParsedAccessPoints.Where(rAc => !nonReceivedKnownRoamingBSsids.Contains(rAc.BSsid) && knownRoamingBSsids.All(kRb => kRb != rAc.BSsid)).Select(rAc => rAc.BSsid).ToList();
                        knownRoamingBSsids.AddRange(receivedRoamingBssids);
                    }
                    else
                    {
                        // The first status seen for an interface only seeds the list with all its
                        // BSSIDs; no null items are added for it.
                        knownRoamingBSsids = [];
                        knownRoamingBSsids.AddRange(roamingStatus.TopParsedAccessPoints.Select(rs => rs.BSsid));
                        _formattedId2KnownRoamingBSsids.TryAdd(formattedId, knownRoamingBSsids);
                    }
                }
            }
        }

        private void HandleAssociationStatuses(Product storedProduct, List<AssociationStatus> associationStatuses)
        {
            try
            {
                _logger.LogDebug("CollectService : Handle received association statuses");
                
                //First All Wifi Interfaces
                List<WirelessInterface> wirelessInterfaces = _formattedId2WirelessInterfaces.Values.Where(wirelessInterface => wirelessInterface.ProductId == storedProduct.Id).ToList();
                //First Get Last Association for each Client
                List<AssociationStatus> lastAssociationStatusesPerClient = associationStatuses.GroupBy(associationStatus => associationStatus.ClientMACAddress)
                    .Select(associationStatus => associationStatus.OrderByDescending(a => a.DateTime_Utc).First()).ToList();
                IEnumerable<IGrouping<string?, AssociationStatus>> associationInterfaceStatusGroups = lastAssociationStatusesPerClient.GroupBy(associationStatus => associationStatus.WirelessInterfaceName);
                List<AssociatedClient> newAssociatedClients = [];
                foreach (var associationStatusesGroup in associationInterfaceStatusGroups)
                {
                    // Groups whose interface name matches no wireless interface of this product
                    // are ignored.
                    if (wirelessInterfaces.SingleOrDefault(wirelessInterface => wirelessInterface.Name == associationStatusesGroup.Key) is {} wirelessInterface)
                    {
                        //Where role is Wifi Access Point / Is only available on Access Points
                        if (wirelessInterface.Role == EWirelessRole.AccessPoint || wirelessInterface.Role == EWirelessRole.Mesh)
                        {
                            foreach (AssociationStatus associationStatus in associationStatusesGroup)
                            {
                                AssociatedClient? associatedClient = null;
                                // Known clients are looked up by MAC in a shared dictionary that
                                // is not limited to this product.
                                bool knownClient = _macAddress2AssociatedClients.TryGetValue(associationStatus.ClientMACAddress, out associatedClient);
                                AssociatedClientStatus associatedClientStatus = StatusModelFactory.CreateAssociatedClientStatus(storedProduct.Id, wirelessInterface.Id, associationStatus);
                                if (knownClient && associatedClient != null)
                                {
                                    // A known client's status is replaced with no timestamp or
                                    // equality check and sent for update one client at a time.
                                    associatedClient.CurrentStatus = associatedClientStatus;
                                    UpdatePendingAssociatedClientStatuses([associatedClient]);
                                }
                                else
                                {
                                    // The Id is derived from the MAC, and the first connection
                                    // time is the processing time, not the status time.
                                    newAssociatedClients.Add(new AssociatedClient()
                                    {
                                        Id = MacAddressTools.GetFormattedIdFrmMacAddress(associationStatus.ClientMACAddress),
                                        MacAddress = associationStatus.ClientMACAddress,
                                        Vendor = MacAddressTools.GetMacAddressVendor(associationStatus.ClientMACAddress),
                                        FirstConnectionDateTime_Utc = DateTime.UtcNow,
                                        CurrentStatus = associatedClientStatus
                                    });
                                }
                            }
                        }
                    }
                }
                // New clients from all interfaces are stored in a single call, which is skipped
                // when there are none.
                if(newAssociatedClients.Any())
                {
                    AddStoredAssociatedClients(newAssociatedClients);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Error during handling product association statuses, error: " + e.Message);
            }
        }
}
