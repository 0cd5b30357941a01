/*
 * Keeps the collector's in-memory caches of products, elements, wireless interfaces, associated
 * clients and network interfaces in step with what the business-logic services store. Each helper
 * opens its own dependency-injection scope, resolves the matching business-logic service and runs
 * one batch call. Where the batch changes which items exist, it then adds to or removes from the
 * concurrent dictionaries and the pending-status queues. Removal paths clear dependent records
 * first, such as bandwidth, roaming, cellular and archive records, and only then delete the items.
 * The product checks change cached products in place and pass just the products whose flag flipped
 * to UpdateStoredProducts.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices;

public partial class CollectService : BaseMqttMessageConsumer, ICollectService
{
	/// <summary>
	/// Removes a deleted product and everything hanging off it, one item kind at a time. The
	/// product itself goes first. Then for each kind, the service's data-change call runs before
	/// cache entries and pending statuses with that ProductId are dropped. There is no try/catch,
	/// so an exception skips every later kind and reaches the caller.
	/// </summary>
	private void HandleProductDeletion(string productId)
	{
		// The scope is disposed when the method returns, so every service resolved below shares
		// it.
		using var scope = _rootServiceProvider.CreateScope();
		var productBl = scope.ServiceProvider.GetService<ProductBL>()!;
		productBl.HandleProductDeletion(productId);
		_productId2Products.TryRemove(productId, out _);
		DequeuePendingProductStatus(productId);

		var elementBl = scope.ServiceProvider.GetService<ElementBL>()!;
		elementBl.HandleElementDataChanges();
		// ToList takes a snapshot of the matching keys, so the removals below work on a fixed list
		// rather than on the query over the live dictionary.
		var elementFormattedIdsToRemove = _formattedId2Elements.Where(pair => pair.Value.ProductId == productId)
			.Select(pair => pair.Key).ToList();
		elementFormattedIdsToRemove.ForEach(formattedElementId =>
		{
			_formattedId2Elements.TryRemove(formattedElementId, out _);
			DequeuePendingElementStatus(formattedElementId);
		});

		var wirelessInterfaceBl = scope.ServiceProvider.GetService<WirelessInterfaceBL>()!;
		wirelessInterfaceBl.HandleWirelessInterfaceDataChanges();
		var WirelessInterfaceFormattedIdsToRemove = _formattedId2WirelessInterfaces
			.Where(pair => pair.Value.ProductId == productId)
			.Select(pair => pair.Key).ToList();
		WirelessInterfaceFormattedIdsToRemove.ForEach(formattedWirelessInterfaceId =>
		{
			_formattedId2WirelessInterfaces.TryRemove(formattedWirelessInterfaceId, out _);
			DequeuePendingWirelessInterfaceStatus(formattedWirelessInterfaceId);
			// The known-roaming collection is keyed by the same formatted id as the interface. It
			// is dropped along with the interface and emptied, if one was present.
			var knownRoamingAccessPointRecordsRemoved =
				_formattedId2KnownRoamingBSsids.TryRemove(formattedWirelessInterfaceId, out var knownRoamingRecords);
			if (knownRoamingAccessPointRecordsRemoved && knownRoamingRecords is not null)
				knownRoamingRecords.Clear();
		});
		wirelessInterfaceBl.HandleAssociatedClientDataChanges();
		// Associated clients are matched through their CurrentStatus.ProductId rather than a key
		// of their own.
		var associatedClientsMacAddressesToRemove = _macAddress2AssociatedClients
			.Where(pair => pair.Value.CurrentStatus.ProductId == productId)
			.Select(pair => pair.Key).ToList();
		associatedClientsMacAddressesToRemove.ForEach(associatedClientMacAddress =>
		{
			_macAddress2AssociatedClients.TryRemove(associatedClientMacAddress, out _);
			DequeuePendingAssociatedClientStatus(associatedClientMacAddress);
		});

		var networkInterfaceBl = scope.ServiceProvider.GetService<NetworkInterfaceBL>()!;
		networkInterfaceBl.HandleNetworkInterfaceDataChanges();
		// Network interfaces follow the same pattern as elements: a data-change call, then
		// snapshotted keys removed from the cache and the pending queue.
		var NetworkInterfaceFormattedIdsToRemove = _formattedId2NetworkInterfaces
			.Where(pair => pair.Value.ProductId == productId)
			.Select(pair => pair.Key).ToList();
		NetworkInterfaceFormattedIdsToRemove.ForEach(formattedNetworkInterfaceId =>
		{
			_formattedId2NetworkInterfaces.TryRemove(formattedNetworkInterfaceId, out _);
			DequeuePendingNetworkInterfaceStatus(formattedNetworkInterfaceId);
		});
		var referenceConfigurationService = scope.ServiceProvider.GetService<ReferenceConfigurationBL>();
		referenceConfigurationService!.HandleReferenceConfigurationDataChanges();
	}

	/// <summary>
	/// Only products licensed for Logs are checked. A product's setting is valid when both its
	/// intervals equal the current collect setting. For example, sampling 60 and output 300 against
	/// a collection interval of 60 and a transfer interval of 600 is invalid. Only products whose
	/// flag changes are journaled, if licensed for Journals, and persisted.
	/// </summary>
	private void RecheckStoredProductStatusSettingValidity()
	{
		var updatedStoredProducts = new List<Product>();
		_productId2Products.Values.Where(p => _licenseService.IsAuthorized(p.Id, ELicensedFeature.Logs))
			.ToList().ForEach(storedProduct =>
			{
				var isStatusSettingValid =
					storedProduct.SamplingInterval_S == _currentCollectSetting.ProductStatusCollectionInterval_S &&
					storedProduct.OutputInterval_S == _currentCollectSetting.ProductStatusTransferInterval_S;
				if (storedProduct.CurrentStatus.IsStatusSettingValid != isStatusSettingValid)
				{
					storedProduct.CurrentStatus.IsStatusSettingValid = isStatusSettingValid;
					updatedStoredProducts.Add(storedProduct);
					if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.Journals))
						AddStatusSettingWmlogs(storedProduct);
				}
			});
		// The list may be empty when no flag changed. It is still passed on.
		UpdateStoredProducts(updatedStoredProducts);
	}

	/// <summary>
	/// Flags IP conflicts among products licensed for default-address conflict detection. Products
	/// are grouped by DefaultIPAddress, and every member of a group with more than one product is
	/// marked as conflicting. For example, if products A and B share an address and C is alone, A
	/// and B get true and C gets false.
	/// </summary>
	private void CheckIPAddressesConflict()
	{
		var products = _productId2Products.Values.Where(p => _licenseService.IsAuthorized(p.Id,
			ELicensedFeature.ConflictOnDefaultIPAddressDetection));
		var productIdentifiedByTheSameDefaultIpAddress = products
			.GroupBy(product => product.CurrentStatus.DefaultIPAddress);

		var productId2IPAddressConflictStatuses = new Dictionary<string, bool>();
		foreach (var productGroup in productIdentifiedByTheSameDefaultIpAddress)
		{
			foreach (var product in productGroup)
			{
				productId2IPAddressConflictStatuses.Add(product.Id, productGroup.Count() > 1);
			}
		}

		// The products query is deferred, so it runs its license filter again here. Only products
		// whose stored flag differs from the computed one go on to the journal and the update.
		var storedProductsWithUpdatedIPConflictStatus = products.Where(product =>
			product.CurrentStatus.HasIPConflict != productId2IPAddressConflictStatuses[product.Id]).ToList();
		foreach (var storedProduct in storedProductsWithUpdatedIPConflictStatus)
		{
			storedProduct.CurrentStatus.HasIPConflict = productId2IPAddressConflictStatuses[storedProduct.Id];
			if (_licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.Journals))
				AddIPConflictWmlogs(storedProduct);
		}

		UpdateStoredProducts(storedProductsWithUpdatedIPConflictStatus);
	}

	/// <summary>
	/// Persists whole product records in one batch. Failures are logged with the exception message
	/// only and are not rethrown, so callers carry on.
	/// </summary>
	private void UpdateStoredProducts(List<Product> storedProducts)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var productBl = scope.ServiceProvider.GetService<ProductBL>()!;
			productBl.UpdateMultipleProducts(storedProducts);
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot update products, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Persists only the status part of the given products. It uses the same swallow-and-log
	/// handling as UpdateStoredProducts.
	/// </summary>
	private void UpdateStoredProductStatuses(List<Product> storedProductStatuses)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var productBl = scope.ServiceProvider.GetService<ProductBL>()!;
			productBl.UpdateMultipleProductStatuses(storedProductStatuses);
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot update product statuses, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Entries are cached only after the batch add returns. If it throws, none of the new elements
	/// is cached. TryAdd leaves an existing entry with the same FormattedId in place.
	/// </summary>
	private void AddStoredElements(List<Element> newElements)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var elementBl = scope.ServiceProvider.GetService<ElementBL>()!;
			elementBl.AddMultipleElements(newElements);
			newElements.ForEach(element =>
			{
				_formattedId2Elements.TryAdd(element.FormattedId, element);
			});
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot add elements, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Updates stored elements without touching the cache dictionary. Failures are logged, not
	/// rethrown.
	/// </summary>
	private void UpdateStoredElements(List<Element> updatedElements)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var elementBl = scope.ServiceProvider.GetService<ElementBL>()!;
			elementBl.UpdateMultipleElements(updatedElements);
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot update elements, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Stores only element status data. The cache is left unchanged.
	/// </summary>
	private void UpdateStoredElementStatuses(List<Element> updatedElementStatuses)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var elementBl = scope.ServiceProvider.GetService<ElementBL>()!;
			elementBl.UpdateMultipleElementStatuses(updatedElementStatuses);
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot update element statuses, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Before the batch delete, each element's cellular records and bandwidth records are cleared.
	/// The bandwidth filter excludes the WirelessInterface item type, so a wireless interface with
	/// the same numeric Id keeps its records.
	/// </summary>
	private void RemoveStoredElements(List<Element> removedElements)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var elementBl = scope.ServiceProvider.GetService<ElementBL>()!;
			removedElements.ForEach(element =>
			{
				ClearFilteredCellularElementRecordsAsync(cellularElementRecord =>
					cellularElementRecord.CellularElementId == element.Id);
				ClearFilteredBandwidthRecordsAsync(bandwidthRecord =>
					bandwidthRecord.ProductItemId == element.Id &&
					bandwidthRecord.ProductItemType != EProductItemType.WirelessInterface);
			});
			// The cache and the pending queue are cleaned only after the delete returns. If it
			// throws, the elements stay cached and the error is logged.
			elementBl.DeleteMultipleElements(removedElements);
			removedElements.ForEach(element =>
			{
				_formattedId2Elements.TryRemove(element.FormattedId, out _);
				DequeuePendingElementStatus(element.FormattedId);
			});
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot remove elements, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Caches each new wireless interface after the batch add returns, by FormattedId. An existing
	/// entry with the same key is kept.
	/// </summary>
	private void AddStoredWirelessInterfaces(List<WirelessInterface> newWirelessInterfaces)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var wirelessInterfaceBl = scope.ServiceProvider.GetService<WirelessInterfaceBL>()!;
			wirelessInterfaceBl.AddMultipleWirelessInterfaces(newWirelessInterfaces);
			newWirelessInterfaces.ForEach(wirelessInterface =>
			{
				_formattedId2WirelessInterfaces.TryAdd(wirelessInterface.FormattedId, wirelessInterface);
			});
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot add wireless interfaces, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Updates stored wireless interfaces in one batch, leaving the cache as it is. Failures are
	/// logged.
	/// </summary>
	private void UpdateStoredWirelessInterfaces(List<WirelessInterface> updatedWirelessInterfaces)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var wirelessInterfaceBl = scope.ServiceProvider.GetService<WirelessInterfaceBL>()!;
			wirelessInterfaceBl.UpdateMultipleWirelessInterfaces(updatedWirelessInterfaces);
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot update wireless interfaces, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Stores status data for the given wireless interfaces. Failures are logged, not rethrown.
	/// </summary>
	private void UpdateStoredWirelessInterfaceStatuses(List<WirelessInterface> updatedWirelessInterfaceStatuses)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var wirelessInterfaceBl = scope.ServiceProvider.GetService<WirelessInterfaceBL>()!;
			wirelessInterfaceBl.UpdateMultipleWirelessInterfaceStatuses(updatedWirelessInterfaceStatuses);
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot update wireless interface statuses, error: {Message}",
				e.Message);
		}
	}

	/// <summary>
	/// For each interface, this clears its wireless-interface records, roaming records,
	/// wireless-interface bandwidth records and big-data archives. It then runs
	/// PrepareWirelessInterfaceDeletion, and only after all of them does it run the batch delete
	/// and the cache cleanup. An exception at any step skips the rest and is logged.
	/// </summary>
	private void RemoveStoredWirelessInterfaces(List<WirelessInterface> removedWirelessInterfaces)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var wirelessInterfaceBl = scope.ServiceProvider.GetService<WirelessInterfaceBL>()!;
			removedWirelessInterfaces.ForEach(wirelessInterface =>
			{
				ClearFilteredWirelessInterfaceRecordsAsync(wirelessInterfaceRecord =>
					wirelessInterfaceRecord.WirelessInterfaceId == wirelessInterface.Id);
				ClearFilteredRoamingRecordsAsync(roamingRecord =>
					roamingRecord.WirelessInterfaceId == wirelessInterface.Id);
				ClearFilteredBandwidthRecordsAsync(bandwidthRecord =>
					bandwidthRecord.ProductItemId == wirelessInterface.Id &&
					bandwidthRecord.ProductItemType == EProductItemType.WirelessInterface);
				ClearFilteredWirelessInterfaceBigDataArchivesAsync(
					bigDataArchive => bigDataArchive.ProductItemId == wirelessInterface.Id);
				PrepareWirelessInterfaceDeletion(wirelessInterface.Id);
			});
			wirelessInterfaceBl.DeleteMultipleWirelessInterfaces(removedWirelessInterfaces);
			removedWirelessInterfaces.ForEach(wirelessInterface =>
			{
				_formattedId2WirelessInterfaces.TryRemove(wirelessInterface.FormattedId, out _);
				DequeuePendingWirelessInterfaceStatus(wirelessInterface.FormattedId);
			});
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot remove wireless interfaces, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Opens a scope of its own, separate from the caller's. It runs the service's preparation for
	/// one interface, then drops cached associated clients whose CurrentStatus.WirelessInterfaceId
	/// matches, along with their pending statuses. There is no try/catch, so a failure ends the
	/// caller's loop in its catch block.
	/// </summary>
	private void PrepareWirelessInterfaceDeletion(int wirelessInterfaceId)
	{
		using var scope = _rootServiceProvider.CreateScope();
		var wirelessInterfaceBl = scope.ServiceProvider.GetService<WirelessInterfaceBL>()!;
		wirelessInterfaceBl.PrepareWirelessInterfaceDeletion(wirelessInterfaceId);
		var associatedClientsMacAddressesToRemove = _macAddress2AssociatedClients
			.Where(pair => pair.Value.CurrentStatus.WirelessInterfaceId == wirelessInterfaceId)
			.Select(pair => pair.Key).ToList();
		associatedClientsMacAddressesToRemove.ForEach(associatedClientMacAddress =>
		{
			_macAddress2AssociatedClients.TryRemove(associatedClientMacAddress, out _);
			DequeuePendingAssociatedClientStatus(associatedClientMacAddress);
		});
	}

	/// <summary>
	/// Same pattern as the other add helpers: batch add first, then cache by FormattedId with
	/// TryAdd. Failures are logged.
	/// </summary>
	private void AddStoredNetworkInterfaces(List<NetworkInterface> newNetworkInterfaces)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var networkInterfaceBl = scope.ServiceProvider.GetService<NetworkInterfaceBL>()!;
			networkInterfaceBl.AddMultipleNetworkInterfaces(newNetworkInterfaces);
			newNetworkInterfaces.ForEach(networkInterface =>
			{
				_formattedId2NetworkInterfaces.TryAdd(networkInterface.FormattedId, networkInterface);
			});
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot add networks, error: {Message}", e.Message);
		}
	}

	/// <summary>
	/// Updates stored network interfaces in one batch without changing the cache. Failures are
	/// logged and not rethrown.
	/// </summary>
	private void UpdateStoredNetworkInterfaces(List<NetworkInterface> updatedNetworkInterfaces)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var networkInterfaceBl = scope.ServiceProvider.GetService<NetworkInterfaceBL>()!;
			networkInterfaceBl.UpdateMultipleNetworkInterfaces(updatedNetworkInterfaces);
		}
		catch (Exception e)
		{
			_logger.LogError("CollectService : Cannot update networks, error: {Message}", e.Message);
		}
	}
}
