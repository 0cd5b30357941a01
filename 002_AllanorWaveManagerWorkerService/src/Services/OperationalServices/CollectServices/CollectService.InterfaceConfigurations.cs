/*
 * Reconciles configuration and status data received for one product against in-memory caches of
 * its wireless interfaces, network interfaces and elements. For wireless and network
 * configurations, each received entry becomes a model object, and a ProductItemComparer splits the
 * objects into added, changed and removed sets against the cached items of that product. Those
 * sets go to the store helpers in that order. Each configuration handler clears its own bit in the
 * product's WaitedConfigurationComponents once it succeeds. Wireless statuses are grouped per
 * interface: the newest one may replace the cached current status, and all of them become records
 * if the licence allows. Each method catches and logs its own exceptions.
 */
using System.Text.Json;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Data.Models.Factories;
using Allanor.WaveManager.Data.Models.Comparers;
using MQTTnet;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.NotificationServices;
using Microsoft.EntityFrameworkCore.Query;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using System.Linq.Expressions;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Shared.Constants;
using Allanor.WaveManager.MqttData.Topics;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices {
  public partial class CollectService : BaseMqttMessageConsumer, ICollectService {

    #region Functions

    /// <summary>
    /// Builds interfaces only for configurations whose physical interface name matches an element
    /// of this product, and clears recorded history for interfaces whose change requires it.
    /// </summary>
    private void UpdateProductWirelessConfigurations(Product storedProduct, List<WirelessConfiguration> wirelessConfigurations) {
      try {
        _logger.LogDebug("CollectService : Update product wireless configurations");

        // These elements let a received physical interface name be resolved to an element id; only
        // elements of this product are considered.
        List<Element> currentStoredWirelessElements = _formattedId2Elements.Values.Where(wirelessInterface => wirelessInterface.ProductId == storedProduct.Id).ToList();
        List<WirelessInterface> currentStoredWirelessInterfaces = _formattedId2WirelessInterfaces.Values.Where(wirelessInterface => wirelessInterface.ProductId == storedProduct.Id).ToList();

        ProductItemComparer<WirelessInterface> wirelessInterfaceComparer = new ProductItemComparer<WirelessInterface>();

        List<WirelessInterface> receivedWirelessInterfaces = new List<WirelessInterface>();
        wirelessConfigurations.ForEach(wirelessConfiguration => {
          // SingleOrDefault throws when two elements share a name, and the outer catch then aborts
          // the whole update, leaving the wireless bit in WaitedConfigurationComponents set.
          Element? element = currentStoredWirelessElements.SingleOrDefault(currentStoredWirelessElement => currentStoredWirelessElement.Name == wirelessConfiguration.PhysicalInterfaceName);
          if (element is not null) {
            WirelessInterface wirelessInterface = ConfigurationModelFactory.CreateWirelessInterface(storedProduct.Id, element.Id, wirelessConfiguration);
            wirelessInterface.ChartColor = GetChartColor(wirelessInterface.FormattedId, true);
            receivedWirelessInterfaces.Add(wirelessInterface);
          } else {
            // A skipped configuration never reaches receivedWirelessInterfaces, so a stored
            // interface with the same identity falls into the removed set below.
            _logger.LogError("CollectService : Cannot find wireless element to handle wireless interface configuration, received physical interface name: " + wirelessConfiguration.PhysicalInterfaceName);
          }
        });

        // Identity comes from the comparer, not references. Example: stored {A,B} and received
        // {B,C} give added {C}, common {B} and removed {A}.
        List<WirelessInterface> addedWirelessInterfaces = receivedWirelessInterfaces.Except(currentStoredWirelessInterfaces, wirelessInterfaceComparer).ToList();
        // Intersect yields elements of the first sequence, so the common list holds the cached
        // stored instances, and the updates below change those objects directly.
        List<WirelessInterface> commonWirelessInterfaces = currentStoredWirelessInterfaces.Intersect(receivedWirelessInterfaces, wirelessInterfaceComparer).ToList();
        List<WirelessInterface> updatedStoredWirelessInterfaces = new List<WirelessInterface>();
        commonWirelessInterfaces.ForEach(storedWirelessInterface => {
          WirelessInterface? receivedWirelessInterface = receivedWirelessInterfaces.FirstOrDefault(receivedWirelessInterface => wirelessInterfaceComparer.Equals(receivedWirelessInterface, storedWirelessInterface));
          // Unchanged configurations are left out of the update set, so a repeated identical
          // message causes no store call for them.
          if (receivedWirelessInterface is not null && !storedWirelessInterface.IsConfigurationEquals(receivedWirelessInterface)) {
            if (storedWirelessInterface.MustWirelessInterfaceStatusAndRecordBeCleared(receivedWirelessInterface)) {
              // One timestamp is shared by all four clears, so they cut history at the same
              // instant.
              DateTime clearDateTime_UTC = DateTime.UtcNow;
              ClearFilteredWirelessInterfaceRecordsAsync(wirelessInterfaceRecord => wirelessInterfaceRecord.WirelessInterfaceId == storedWirelessInterface.Id && wirelessInterfaceRecord.ReceptionDateTime_Utc <= clearDateTime_UTC);
              ClearFilteredRoamingRecordsAsync(roamingRecord => roamingRecord.WirelessInterfaceId == storedWirelessInterface.Id && roamingRecord.ReceptionDateTime_Utc <= clearDateTime_UTC);
              ClearFilteredBandwidthRecordsAsync(bandwidthRecord => bandwidthRecord.ProductItemId == storedWirelessInterface.Id && bandwidthRecord.ProductItemType == EProductItemType.WirelessInterface
                && bandwidthRecord.ReceptionDateTime_Utc <= clearDateTime_UTC);
              ClearFilteredWirelessInterfaceBigDataArchivesAsync(a => a.ProductItemId == storedWirelessInterface.Id && a.CreationDateTime_Utc <= clearDateTime_UTC);
            }

            // The configuration is copied onto the stored instance only after any history for the
            // old configuration has been cleared.
            storedWirelessInterface.UpdateConfiguration(receivedWirelessInterface);
            updatedStoredWirelessInterfaces.Add(storedWirelessInterface);
          }
        });

        List<WirelessInterface> removedWirelessInterfaces = currentStoredWirelessInterfaces.Except(receivedWirelessInterfaces, wirelessInterfaceComparer).ToList();

        // Each helper is called only with a non-empty list, in the order add, update, remove.
        if (addedWirelessInterfaces.Any()) { AddStoredWirelessInterfaces(addedWirelessInterfaces); }
        if (updatedStoredWirelessInterfaces.Any()) { UpdateStoredWirelessInterfaces(updatedStoredWirelessInterfaces); }
        if (removedWirelessInterfaces.Any()) { RemoveStoredWirelessInterfaces(removedWirelessInterfaces); }

        // The cache is read again after the add, update and remove calls, so the counts reflect
        // whatever those calls changed.
        List<WirelessInterface> storedWirelessInterfaces = _formattedId2WirelessInterfaces.Values.Where(wirelessInterface => wirelessInterface.ProductId == storedProduct.Id).ToList();
        // Client interfaces are counted both here and in the client count. Example: one
        // AccessPoint, two Client and one Mesh give 3, 2 and 1.
        storedProduct.AccessPointWirelessInterfacesNumber = storedWirelessInterfaces.Count(f => f.Role == EWirelessRole.AccessPoint || f.Role == EWirelessRole.Client);
        storedProduct.ClientWirelessInterfacesNumber = storedWirelessInterfaces.Count(f => f.Role == EWirelessRole.Client);
        storedProduct.MeshWirelessInterfacesNumber = storedWirelessInterfaces.Count(f => f.Role == EWirelessRole.Mesh);

        // The bit is cleared only when no exception occurred above.
        storedProduct.WaitedConfigurationComponents &= ~EProductConfigurationComponents.WirelessConfigurations;
      } catch (Exception e) {
        _logger.LogError("CollectService : Cannot update product wireless configurations, error: " + e.Message);
      }
    }

    /// <summary>
    /// Unlike the wireless case, every received configuration becomes an interface with no element
    /// lookup, and changed interfaces never have history cleared.
    /// </summary>
    private void UpdateProductNetworkConfigurations(Product storedProduct, List<NetworkConfiguration> networkConfigurations) {
      try {
        _logger.LogDebug("CollectService : Update product network configurations");

        List<NetworkInterface> currentStoredNetworkInterfaces = _formattedId2NetworkInterfaces.Values.Where(networkInterface => networkInterface.ProductId == storedProduct.Id).ToList();

        ProductItemComparer<NetworkInterface> networkComparer = new ProductItemComparer<NetworkInterface>();

        List<NetworkInterface> receivedNetworkInterfaces = new List<NetworkInterface>();
        networkConfigurations.ForEach(networkConfiguration => {
          NetworkInterface networkInterface = ConfigurationModelFactory.CreateNetworkInterface(storedProduct.Id, networkConfiguration);
          networkInterface.ChartColor = GetChartColor(networkInterface.FormattedId, true);
          receivedNetworkInterfaces.Add(networkInterface);
        });

        List<NetworkInterface> addedNetworkInterfaces = receivedNetworkInterfaces.Except(currentStoredNetworkInterfaces, networkComparer).ToList();
        // The stored instances are kept here too, so UpdateConfiguration below modifies the cached
        // objects.
        List<NetworkInterface> commonNetworkInterfaces = currentStoredNetworkInterfaces.Intersect(receivedNetworkInterfaces, networkComparer).ToList();
        List<NetworkInterface> updatedStoredNetworkInterfaces = new List<NetworkInterface>();
        commonNetworkInterfaces.ForEach(storedNetworkInterface => {
          // The comparer's Equals pairs each stored interface with its received counterpart.
          NetworkInterface? receivedNetworkInterface = receivedNetworkInterfaces.FirstOrDefault(receivedNetworkInterface => networkComparer.Equals(receivedNetworkInterface, storedNetworkInterface));
          if (receivedNetworkInterface is not null && !storedNetworkInterface.IsConfigurationEquals(receivedNetworkInterface)) {
            storedNetworkInterface.UpdateConfiguration(receivedNetworkInterface);
            updatedStoredNetworkInterfaces.Add(storedNetworkInterface);
          }
        });

        // Stored interfaces of this product that are absent from the message are treated as
        // removed.
        List<NetworkInterface> removedNetworkInterfaces = currentStoredNetworkInterfaces.Except(receivedNetworkInterfaces, networkComparer).ToList();

        // The helpers run in the same add, update, remove order as in the wireless handler.
        if (addedNetworkInterfaces.Any()) { AddStoredNetworkInterfaces(addedNetworkInterfaces); }
        if (updatedStoredNetworkInterfaces.Any()) { UpdateStoredNetworkInterfaces(updatedStoredNetworkInterfaces); }
        if (removedNetworkInterfaces.Any()) { RemoveStoredNetworkInterfaces(removedNetworkInterfaces); }

        // This point is reached only when the whole reconciliation succeeded.
        storedProduct.WaitedConfigurationComponents &= ~EProductConfigurationComponents.NetworkConfigurations;
      } catch (Exception e) {
        _logger.LogError("CollectService : Cannot update product network configurations, error: " + e.Message);
      }
    }

    /// <summary>
    /// Copies the status service settings onto the product and records from the licence service
    /// whether the requested intervals are valid.
    /// </summary>
    private void UpdateProductStatusServiceConfiguration(Product storedProduct, StatusServiceConfiguration statusServiceConfiguration) {
      try {
        _logger.LogDebug("CollectService : Update product status service configuration");
        // Validity is computed from the received intervals before they overwrite the stored ones.
        storedProduct.CurrentStatus.IsStatusSettingValid = _licenseService.HandleAndGetLicenseStatusSettingValidity(storedProduct.Id, statusServiceConfiguration.SamplingInterval_S, statusServiceConfiguration.OutputInterval_S);
        storedProduct.SamplingInterval_S = statusServiceConfiguration.SamplingInterval_S;
        storedProduct.OutputInterval_S = statusServiceConfiguration.OutputInterval_S;
        storedProduct.WirelessCollectionState = statusServiceConfiguration.WirelessCollectionState;
        storedProduct.RoamingCollectionState = statusServiceConfiguration.RoamingCollectionState;
        storedProduct.GnssCollectionState = statusServiceConfiguration.GNSSCollectionState;
        // A missing server address is stored as an empty string rather than null.
        storedProduct.GnssServerIPAddress = statusServiceConfiguration.GNSSServerIPAddress ?? string.Empty;
        storedProduct.GnssServerPort = statusServiceConfiguration.GNSSServerPort;
        storedProduct.CellularCollectionState = statusServiceConfiguration.CellularCollectionState;
        storedProduct.SyslogCollectionState = statusServiceConfiguration.SyslogCollectionState;

        // The bit is cleared before the licence-gated logging, so a failure in
        // AddStatusSettingWmlogs still leaves this component marked as received.
        storedProduct.WaitedConfigurationComponents &= ~EProductConfigurationComponents.StatusServiceConfiguration;

        // Setting logs are added only when the product is licensed for status settings management.
        if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.StatusSettingsManagement)) {
          AddStatusSettingWmlogs(storedProduct);
        }
      } catch (Exception e) {
        _logger.LogError("CollectService : Cannot update product status service configuration, error: " + e.Message);
      }
    }

    /// <summary>
    /// Statuses for interface names not stored for this product are ignored, producing neither a
    /// current status nor records.
    /// </summary>
    private void HandleWirelessStatuses(Product storedProduct, List<WirelessStatus> wirelessStatuses) {
      try {
        _logger.LogDebug("CollectService : Handle received wireless statuses");

        List<WirelessInterface> storedWirelessInterfaces = _formattedId2WirelessInterfaces.Values
          .Where(wirelessInterface => wirelessInterface.ProductId == storedProduct.Id).ToList();

        // Grouping by interface name lets one message carry statuses for several interfaces, each
        // handled on its own.
        IEnumerable<IGrouping<string, WirelessStatus>> wirelessStatusesByWirelessInterface = wirelessStatuses.GroupBy(wirelessStatus => wirelessStatus.WirelessInterfaceName);

        List<WirelessInterface> storedWirelessInterfacesWithCurrentStatusUpdate = new List<WirelessInterface>();
        List<WirelessInterfaceRecord> wirelessInterfaceRecords = new List<WirelessInterfaceRecord>();

        foreach (IGrouping<string, WirelessStatus> wirelessStatusesGroup in wirelessStatusesByWirelessInterface) {
          WirelessInterface? storedWirelessInterface = storedWirelessInterfaces.SingleOrDefault(a => a.Name == wirelessStatusesGroup.Key); // Name i..e PhysicalInterfaceName is unique within product table
          
          if (storedWirelessInterface is not null) {
            // Sorting by time and taking the last gives the newest status of the group.
            WirelessStatus? lastWirelessStatus = wirelessStatusesGroup.OrderBy(wirelessStatus => wirelessStatus.DateTime_Utc).LastOrDefault();
            if (lastWirelessStatus is not null) {
              WirelessInterfaceStatus wirelessInterfaceStatus = StatusModelFactory.CreateWirelessInterfaceStatus(lastWirelessStatus);
              // An older status never replaces the current one. Example: if the current status was
              // produced at 10 s, a received status from 9 s is skipped, while an unequal one from
              // 10 s or later replaces it.
              if (storedWirelessInterface.CurrentStatus is null || (storedWirelessInterface.CurrentStatus.ProductionDateTime_Utc <= wirelessInterfaceStatus.ProductionDateTime_Utc && !storedWirelessInterface.CurrentStatus.IsStatusEquals(wirelessInterfaceStatus))) {
                storedWirelessInterface.CurrentStatus = wirelessInterfaceStatus;
                storedWirelessInterfacesWithCurrentStatusUpdate.Add(storedWirelessInterface);
              }
            }
            // Every status in the group becomes a record in time order, even when the current
            // status did not change.
            wirelessInterfaceRecords.AddRange(
              wirelessStatusesGroup.OrderBy(
                wirelessStatus => wirelessStatus.DateTime_Utc).Select(wirelessStatus => RecordModelFactory.CreateWirelessInterfaceRecord(storedProduct.Id, storedWirelessInterface.Id, wirelessStatus)));
          }
        }

        // Current status updates are not licence-gated, and the call is made even when the list is
        // empty.
        UpdatePendingWirelessInterfaceStatuses(storedWirelessInterfacesWithCurrentStatusUpdate);

        // Records are queued only when wireless and bandwidth monitoring is licensed; otherwise
        // they are discarded.
        if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.WirelessAndBandwidthMonitoring)) {
          EnqueuePendingWirelessInterfaceRecords(wirelessInterfaceRecords);
        }

        // Change handling receives only the interfaces whose current status was actually replaced
        // above.
        if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.VocalEventsManagement)) {
          HandleWirelessInterfaceStatusChanges(storedProduct, storedWirelessInterfacesWithCurrentStatusUpdate);
        }
      } catch (Exception e) {
        _logger.LogError("Error during handling product wireless statuses, error: " + e.Message);
      }
    }

    #endregion
  }
}
