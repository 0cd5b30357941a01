/*
 * Manages token-based product licenses by moving tokens between the available, reserved and used
 * counters of a stored license status, and by keeping each product license's level and expiry
 * dates in step with them. A timer handler renews or deactivates expired licenses. Request
 * handlers activate purchased license codes and activate or deactivate product licenses in bulk.
 * Each operation reads licenses and status through LicenseBL in a fresh DI scope, changes them in
 * memory, stores them in one TryToUpdateLicenses call, and only then writes logs, calls
 * ReInitialize, notifies MQTT clients and recomputes alarms.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Data.Licenses;
using Allanor.WaveManager.Communication.Data.Provisioning;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using System.Timers;
using Allanor.WaveManager.Shared;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices.AwsLicenseServices
{
	public class AwsLicenseService : BaseLicenseService
	{
		#region Members


		/// <summary>
		/// Read once when the service is built; when true, every billing period in this class is
		/// one hour instead of one calendar month.
		/// </summary>
		private bool _isTestEnvironmentEnabled = LaunchSettingService.IsTestEnvironmentEnabled();

		#endregion

		#region Constructors
		public AwsLicenseService(
			IServiceProvider serviceProvider,
			ILogger<AwsLicenseService> logger,
			IClientManagerInterface clientManagerInterface,
			IInterServiceSignalClient interServiceSignalClient,
			ILicensedFeatureManager licensedFeatureManager) : base(serviceProvider, logger, clientManagerInterface, interServiceSignalClient, licensedFeatureManager) { }
		#endregion

		#region Public API

		/// <summary>
		/// Only the BigData level grants a storage allowance: 1024 * 1024 * 1024 = 1,073,741,824
		/// bytes (1 GiB); Basic, Standard and any other level yield 0.
		/// </summary>
		public override long GetProductLicensiedBigDataSize_B(string productId)
		{
			var productLicense = GetProductLicense(productId);
			return productLicense.Level switch
			{
				ELicenseLevel.Basic => 0,
				ELicenseLevel.Standard => 0,
				ELicenseLevel.BigData => 1024 * 1024 * 1024,
				_ => 0
			};
		}

		/// <summary>
		/// The signature fits a System.Timers elapsed handler. All changes are gathered into
		/// productLicensesToUpdate and newProductLicensesLogs, and nothing is logged or reloaded
		/// unless the single TryToUpdateLicenses call reports success.
		/// </summary>
		public override async void CheckProductLicenses(object? source, ElapsedEventArgs e)
		{
			_logger.LogDebug("AwsLicenseService : CheckProductLicenses");
			var productLicensesToUpdate = new List<ProductLicense>();
			var newProductLicensesLogs = new List<LicenseLog>();
			using (var scope = _rootServiceProvider.CreateScope())
			{
				try
				{
					var licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
					var currentStoredProductLicenses = licenseBL.GetAllProductLicenses();
					var currentStoredLicenseStatus = licenseBL.GetCurrentLicenseStatus();
					currentStoredProductLicenses.ForEach(storedProductLicense =>
					{
						// Only active licenses whose paid-up period
						// (ActivatedExpirationDateTime_Utc) has passed are handled; the overall
						// ExpirationDateTime_Utc may still lie in the future when tokens remain
						// reserved.
						if (storedProductLicense.Level != ELicenseLevel.Inactive && storedProductLicense.ActivatedExpirationDateTime_Utc < DateTime.UtcNow)
						{
							var productTokenNumber = LicenseTools.GetLicenseLevelRequiredTokenNumber(storedProductLicense.Level);
							// First choice: spend tokens already reserved for this product at
							// purchase time, moving one period's cost from reserved to used on
							// both the product and the global status.
							if (storedProductLicense.ReservedNumber >= productTokenNumber)
							{
								var newActivatedExpirationDateTime_Utc = _isTestEnvironmentEnabled ? DateTime.UtcNow.AddHours(1) : DateTime.UtcNow.AddMonths(1);
								// The new paid-up end is capped at the subscription end. Example:
								// run on Mar 5, subscription ends Mar 20, so the one-month target
								// Apr 5 is replaced by Mar 20.
								storedProductLicense.ActivatedExpirationDateTime_Utc = (storedProductLicense.ExpirationDateTime_Utc < newActivatedExpirationDateTime_Utc) ? storedProductLicense.ExpirationDateTime_Utc : newActivatedExpirationDateTime_Utc;
								storedProductLicense.ReservedNumber -= productTokenNumber;
								currentStoredLicenseStatus.ReservedNumber -= productTokenNumber;
								currentStoredLicenseStatus.UsedNumber += productTokenNumber;
								newProductLicensesLogs.Add(
									new LicenseLog()
									{
										Operation = ELicenseOperation.ConsumeReservedToken,
										Description = $"{productTokenNumber} reserved tokens are used for the product {storedProductLicense.Id}, using the {storedProductLicense.Level.GetDescription().ToLower()}",
										CreationDateTime_Utc = DateTime.UtcNow,
										UserName = "SYSTEM"
									} );
							}
							else if (storedProductLicense.IsAutomaticRenewalEnabled && currentStoredLicenseStatus.AvailableNumber >= productTokenNumber)
							{
								// Both dates are extended from the old subscription end rather
								// than from now, so they become equal. Example: an end of Mar 10
								// yields Apr 10 for both.
								storedProductLicense.ActivatedExpirationDateTime_Utc = _isTestEnvironmentEnabled ? storedProductLicense.ExpirationDateTime_Utc.AddHours(1) : storedProductLicense.ExpirationDateTime_Utc.AddMonths(1);
								storedProductLicense.ExpirationDateTime_Utc = _isTestEnvironmentEnabled ? storedProductLicense.ExpirationDateTime_Utc.AddHours(1) : storedProductLicense.ExpirationDateTime_Utc.AddMonths(1);
								currentStoredLicenseStatus.AvailableNumber -= productTokenNumber;
								currentStoredLicenseStatus.UsedNumber += productTokenNumber;
								newProductLicensesLogs.Add(
									new LicenseLog()
									{
										Operation = ELicenseOperation.RenewProductLicense,
										Description = $"A license for the product {storedProductLicense.Id} has been renewed for one month, using the {storedProductLicense.Level.GetDescription().ToLower()}",
										CreationDateTime_Utc = DateTime.UtcNow,
										UserName = "SYSTEM"
									});
							}
							else
							{
								// No reserved tokens and no affordable renewal, so the product
								// drops to Inactive and renewal is switched off so that later runs
								// skip it.
								storedProductLicense.Level = ELicenseLevel.Inactive;
								storedProductLicense.IsAutomaticRenewalEnabled = false;
								newProductLicensesLogs.Add(
									new LicenseLog()
									{
										Operation = ELicenseOperation.SubscriptionExpired,
										Description = $"The license for the product {storedProductLicense.Id} has expired and has been deactivated",
										CreationDateTime_Utc = DateTime.UtcNow,
										UserName = "SYSTEM"
									});
							}
							productLicensesToUpdate.Add(storedProductLicense);
						}
					});
					// Status and changed licenses are stored together. On failure the logs are
					// dropped and the in-memory changes are discarded with the scope.
					var updateStatus = licenseBL.TryToUpdateLicenses(currentStoredLicenseStatus, productLicensesToUpdate);
					if (updateStatus)
					{
						var logBL = scope.ServiceProvider.GetService<LogBL>()!;
						logBL.AddMultipleLogsAsync(newProductLicensesLogs);
						// The license state is reloaded after the store, and the alarms are then
						// recomputed against the new expiry dates.
						ReInitialize();
						CheckLicenseAlarms();
					}
				}
				catch (Exception ex)
				{
					_logger.LogError("AwsLicenseService : Failed to check product licenses, error: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Projects when the shared pool will run out, using a local copy of the status. The method
		/// calls no update on LicenseBL, so the shifted dates and token counts only feed the
		/// projection.
		/// </summary>
		public void CheckLicenseAlarms()
		{
			_logger.LogDebug("AwsLicenseService : CheckLicenseAlarms");
			using (var scope = _rootServiceProvider.CreateScope())
			{
				try
				{
					var licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
					// Deferred query over the loaded list, so later enumerations see the same
					// license objects, including the expiry dates moved in the loop below.
					var productLicenses = licenseBL.GetAllProductLicenses().Where(pl => pl.Level != ELicenseLevel.Inactive);
					var licenseStatus = licenseBL.GetCurrentLicenseStatus();
					var productLicensesWithAutomaticRenewalEnabled = productLicenses.Where(pl => pl.IsAutomaticRenewalEnabled);
					if (productLicensesWithAutomaticRenewalEnabled.Any())
					{
						var passLoop = true;
						// If not even the first renewal is affordable, the depletion moment
						// reported is the current time.
						var licenseDepletionDatetime_Utc = DateTime.UtcNow;
						while (passLoop)
						{
							// Each pass renews the license due soonest. Example: 5 tokens, two
							// licenses costing 2 each, ending Jan 1 and Jan 15. Jan 1 moves to Feb
							// 1 (3 left) and Jan 15 to Feb 15 (1 left). The next candidate, Feb 1,
							// costs 2, so the loop stops and the depletion date is Feb 15.
							var projectedProductLicenseWithClosestLicenseExpiration = productLicensesWithAutomaticRenewalEnabled.MinBy(pl => pl.ExpirationDateTime_Utc)!;
							var productTokenNumber = LicenseTools.GetLicenseLevelRequiredTokenNumber(projectedProductLicenseWithClosestLicenseExpiration.Level);
							if (licenseStatus.AvailableNumber >= productTokenNumber)
							{
								projectedProductLicenseWithClosestLicenseExpiration.ExpirationDateTime_Utc = _isTestEnvironmentEnabled ? projectedProductLicenseWithClosestLicenseExpiration.ExpirationDateTime_Utc.AddHours(1) : projectedProductLicenseWithClosestLicenseExpiration.ExpirationDateTime_Utc.AddMonths(1);
								licenseStatus.AvailableNumber -= productTokenNumber;
								licenseDepletionDatetime_Utc = projectedProductLicenseWithClosestLicenseExpiration.ExpirationDateTime_Utc;
							}
							else
							{
								passLoop = false;
							}
						}
						_alarmService.HandleLicenseDepletionDateTime(licenseDepletionDatetime_Utc);
					}
					// Licenses without automatic renewal get a per-product expiration alarm.
					// Licenses whose product no longer exists are skipped.
					var productLicensesWithoutAutomaticRenewalEnabled = productLicenses.Where(pl => !pl.IsAutomaticRenewalEnabled);
					if (productLicensesWithoutAutomaticRenewalEnabled.Any())
					{
						var productBL = scope.ServiceProvider.GetService<ProductBL>()!;
						foreach (var productLicense in productLicensesWithoutAutomaticRenewalEnabled)
						{
							var product = productBL.GetProduct(productLicense.Id);
							if (product != null)
							{
								_alarmService.HandleProductLicenseExpiration(product, productLicense.ExpirationDateTime_Utc);
							}
						}
					}
				}
				catch (Exception ex)
				{
					_logger.LogError("AwsLicenseService : Failed to check license alarms, error: " + ex.Message);
				}
			}
		}
		/// <summary>
		/// The license code is first activated through the client manager. Local storage happens
		/// only if that succeeds, and the response echoes the returned code, flag and error
		/// message.
		/// </summary>
		public override async Task<UpdateOperationInterServiceResponse> ActivateLicenseAsync(ActivateLicenseInterServiceRequest request)
		{
			var response = await _clientManagerInterface.ActivateLicenseAsync(request.LicenseData);
			var interServiceResponse = new UpdateOperationInterServiceResponse()
			{
				ItemId = response.Code,
				IsUpdated = response.IsActivated,
				ErrorMessage = response.ErrorMessage
			};
			if (response.IsActivated)
			{
				using (var scope = _rootServiceProvider.CreateScope())
				{
					try
					{
						var licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
						var licenseStatus = licenseBL.GetCurrentLicenseStatus();
						// The purchased tokens go straight into the available pool, not into any
						// product's reservation.
						licenseStatus.AvailableNumber += response.TokenNumber;
						licenseStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;
						// The activated license record is stored with empty Data and Signature,
						// together with the updated status.
						var updateStatus = licenseBL.TryToAddActivatedLicense(
							licenseStatus,
							new ActivatedLicense()
							{
								Id = response.Code,
								Number = response.TokenNumber,
								ActivationDateTime_Utc = DateTime.UtcNow
								,
								Data = string.Empty,
								Signature = string.Empty
							});
						// A store failure reports the request as not updated, even though the
						// remote activation already succeeded.
						if (!updateStatus)
						{
							interServiceResponse.IsUpdated = false;
							interServiceResponse.ErrorMessage = "Failed to store the activated license in the database";
							return interServiceResponse;
						}
						var logBL = scope.ServiceProvider.GetService<LogBL>()!;
						logBL.AddLog(new LicenseLog()
						{
							Operation = ELicenseOperation.ActivateLicense,
							Description = $"A new license having code {response.Code} has been activated, adding {response.TokenNumber} tokens to the available token pool",
							CreationDateTime_Utc = DateTime.UtcNow,
							UserName = request.UserName
						});
						// Newly added tokens may now cover pending product requests, so those are
						// retried last, after the log is written.
						await ActivatePendingProductLicensesAsync();
					}
					catch (Exception ex)
					{
						_logger.LogError("AwsLicenseService : Failed to activate the license, error: " + ex.Message);
						interServiceResponse.IsUpdated = false;
						interServiceResponse.ErrorMessage = "Failed to activate the license, error : " + ex.Message;
					}
				}
			}
			return interServiceResponse;
		}

		/// <summary>
		/// Each request is checked against the running status, so tokens taken by an earlier
		/// request are no longer available to later ones in the same batch. Invalid or unaffordable
		/// requests add a failure response right away, while accepted ones receive their response
		/// from the MQTT activation step.
		/// </summary>
		public override async Task<MultipleUpdateOperationInterServiceResponse> ActivateMultipleProductLicensesAsync(ActivateMultipleProductLicensesInterServiceRequest request)
		{
			var interServiceResponses = new List<UpdateOperationInterServiceResponse>();
			var productLicensesToActivate = new List<ProductLicense>();
			var newProductLicensesLogs = new List<LicenseLog>();
			using (var scope = _rootServiceProvider.CreateScope())
			{
				try
				{
					var licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
					var currentStoredProductLicenses = licenseBL.GetAllProductLicenses();
					var currentStoredLicenseStatus = licenseBL.GetCurrentLicenseStatus();
					request.Requests.ForEach(r =>
					{
						// Only Standard and BigData can be bought, and only for at least one
						// month; other levels such as Basic or Inactive are rejected.
						if ((r.LicenseLevel != ELicenseLevel.Standard && r.LicenseLevel != ELicenseLevel.BigData) || r.DurationMonths < 1)
						{
							interServiceResponses.Add(new UpdateOperationInterServiceResponse()
							{
								ItemId = r.ProductId,
								IsUpdated = false,
								ErrorMessage = "The specified activation request data is invalid"
							});
							return;
						}
						var currentStoredProductLicense = currentStoredProductLicenses.FirstOrDefault(pl => pl.Id == r.ProductId);
						if (currentStoredProductLicense == null)
						{
							// A product with no stored license gets a default one, which is added
							// immediately and outside the later TryToUpdateLicenses call.
							currentStoredProductLicense = ProductLicense.GetDefaultValue(r.ProductId);
							licenseBL.AddProductLicense(currentStoredProductLicense);
						}
						// Any tokens still reserved for this product are refunded before the new
						// purchase is priced, so they count toward its cost.
						var futureAvailableLicenseTokenNumber = currentStoredLicenseStatus.AvailableNumber + currentStoredProductLicense.ReservedNumber;
						var requiredLicenseTokenNumberByMonth = LicenseTools.GetLicenseLevelRequiredTokenNumber(r.LicenseLevel);
						var requiredLicenseTokenNumber = requiredLicenseTokenNumberByMonth * r.DurationMonths;
						if (futureAvailableLicenseTokenNumber >= requiredLicenseTokenNumber)
						{
							// Example: 10 available, 2 reserved on the product, 3 per month, 4
							// months. Refund gives 12 available; used +3; reserved −2 +9;
							// available 12 − 12 = 0; product reserved 9.
							currentStoredLicenseStatus.AvailableNumber += currentStoredProductLicense.ReservedNumber;
							currentStoredLicenseStatus.ReservedNumber -= currentStoredProductLicense.ReservedNumber;
							currentStoredLicenseStatus.UsedNumber += requiredLicenseTokenNumberByMonth;
							currentStoredLicenseStatus.ReservedNumber += requiredLicenseTokenNumber - requiredLicenseTokenNumberByMonth;
							currentStoredLicenseStatus.AvailableNumber -= requiredLicenseTokenNumber;
							currentStoredLicenseStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;
							currentStoredProductLicense.Level = r.LicenseLevel;
							// The first month is paid immediately, while the later months stay
							// reserved and are spent one at a time by CheckProductLicenses.
							currentStoredProductLicense.ActivatedExpirationDateTime_Utc = _isTestEnvironmentEnabled ? DateTime.UtcNow.AddHours(1) : DateTime.UtcNow.AddMonths(1);
							// In the test environment the whole subscription lasts one hour
							// whatever DurationMonths is, so no reserved month is ever reached
							// before it ends.
							currentStoredProductLicense.ExpirationDateTime_Utc = _isTestEnvironmentEnabled ? DateTime.UtcNow.AddHours(1) : DateTime.UtcNow.AddMonths(r.DurationMonths);
							currentStoredProductLicense.ReservedNumber = requiredLicenseTokenNumber - requiredLicenseTokenNumberByMonth;
							currentStoredProductLicense.IsAutomaticRenewalEnabled = r.IsAutomaticRenewalEnabled;
							// A direct activation replaces any pending request for this product.
							currentStoredProductLicense.PendingLicenseRequest = null;
							productLicensesToActivate.Add(currentStoredProductLicense);
							newProductLicensesLogs.Add(
								new LicenseLog()
								{
									Operation = ELicenseOperation.SubscriptionStarted,
									Description = $"The license for the product {currentStoredProductLicense.Id} has been activated for a duration of {r.DurationMonths} month(s) using the {currentStoredProductLicense.Level.GetDescription().ToLower()}, with {(currentStoredProductLicense.IsAutomaticRenewalEnabled ? "automatic license renewal enabled" : "automatic license renewal disabled")}",
									CreationDateTime_Utc = DateTime.UtcNow,
									UserName = r.UserName
								});
						}
						else
						{
							interServiceResponses.Add(new UpdateOperationInterServiceResponse()
							{
								ItemId = r.ProductId,
								IsUpdated = false,
								ErrorMessage = "The available tokens are insufficient to activate the product license"
							});
						}
					});
					// Only successful storage triggers the follow-up steps. A failed store returns
					// the same error for every requested product, replacing any per-request
					// failures gathered so far.
					var updateStatus = licenseBL.TryToUpdateLicenses(currentStoredLicenseStatus, productLicensesToActivate);
					if (updateStatus)
					{
						var logBL = scope.ServiceProvider.GetService<LogBL>()!;
						logBL.AddMultipleLogsAsync(newProductLicensesLogs);
						ReInitialize();
						// MQTT clients are activated per license level, because each level has its
						// own status reporting interval.
						var productLicensesByLicenseLevelGroup = productLicensesToActivate.GroupBy(pl => pl.Level);
						foreach (var productLicensesLicenseLevelGroup in productLicensesByLicenseLevelGroup)
						{
							var licenseLevelStatusInterval = LicenseTools.GetLicenseLevelStatusInterval(productLicensesLicenseLevelGroup.Key);
							var mqttUpdateResponses = await _clientManagerInterface.ActivateMqttClientsAsync(productLicensesLicenseLevelGroup.Select(pl => pl.Id).ToList(), licenseLevelStatusInterval);
							foreach (var mqttUpdateResponse in mqttUpdateResponses)
							{
								interServiceResponses.Add(new UpdateOperationInterServiceResponse()
								{
									ItemId = mqttUpdateResponse.Id,
									IsUpdated = mqttUpdateResponse.IsUpdated,
									ErrorMessage = mqttUpdateResponse.IsUpdated ? string.Empty : "Failed to activate the MQTT client"
								});
							}
							// Deferred query, re-run by each Any and ToList call below; only
							// products whose MQTT client was updated get status settings pushed
							// and their configuration and storage rechecked.
							var productsWithAChange = mqttUpdateResponses.Where(a => a.IsUpdated).Select(a => a.Id);
							if (productsWithAChange.Any())
							{
								SendAutomaticMultipleStatusSettingUpdateRequests(productsWithAChange, licenseLevelStatusInterval);
							}
							if (productsWithAChange.Any())
							{
								_collectService.RecheckProductConfigurationStates(productsWithAChange.ToList());
								_collectService.RecheckProductStorages(productsWithAChange.ToList());
							}
						}
						CheckLicenseAlarms();
					}
					else
					{
						return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.Requests.Select(r => r.ProductId), "Failed to store license data in the database");
					}
				}
				catch (Exception ex)
				{
					_logger.LogError("AwsLicenseService : Failed to activate product licenses, error : " + ex.Message);
					return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.Requests.Select(r => r.ProductId), "Failed to activate product licenses, error : " + ex.Message);
				}
			}
			return new MultipleUpdateOperationInterServiceResponse()
			{
				Responses = interServiceResponses
			};
		}

		/// <summary>
		/// Deactivation refunds each product's remaining reservation to the pool, but tokens
		/// already moved to used stay spent. Unknown product ids get a default license first, so
		/// they are also reset and reported.
		/// </summary>
		public override async Task<MultipleUpdateOperationInterServiceResponse> DeactivateMultipleProductLicensesAsync(MultipleUpdateOperationInterServiceRequest request)
		{
			var interServiceResponses = new List<UpdateOperationInterServiceResponse>();
			var productLicensesToDeactivate = new List<ProductLicense>();
			var newProductLicensesLogs = new List<LicenseLog>();
			using (var scope = _rootServiceProvider.CreateScope())
			{
				try
				{
					var licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
					var currentStoredProductLicenses = licenseBL.GetAllProductLicenses();
					var currentStoredLicenseStatus = licenseBL.GetCurrentLicenseStatus();
					request.ItemIds.ForEach(productId =>
					{
						var currentStoredProductLicense = currentStoredProductLicenses.FirstOrDefault(pl => pl.Id == productId);
						if (currentStoredProductLicense == null)
						{
							currentStoredProductLicense = ProductLicense.GetDefaultValue(productId);
							licenseBL.AddProductLicense(currentStoredProductLicense);
						}
						currentStoredLicenseStatus.AvailableNumber += currentStoredProductLicense.ReservedNumber;
						currentStoredLicenseStatus.ReservedNumber -= currentStoredProductLicense.ReservedNumber;
						currentStoredLicenseStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;
						currentStoredProductLicense.Level = ELicenseLevel.Inactive;
						currentStoredProductLicense.PendingLicenseRequest = null;
						// Both expiry dates are set to the Unix epoch, so CheckProductLicenses
						// treats them as long past, though it skips the license because its level
						// is Inactive.
						currentStoredProductLicense.ExpirationDateTime_Utc = DateTime.UnixEpoch;
						currentStoredProductLicense.ActivatedExpirationDateTime_Utc = DateTime.UnixEpoch;
						currentStoredProductLicense.ReservedNumber = 0;
						currentStoredProductLicense.IsAutomaticRenewalEnabled = false;
						productLicensesToDeactivate.Add(currentStoredProductLicense);
						newProductLicensesLogs.Add(
							new LicenseLog()
							{
								Operation = ELicenseOperation.LicenseDeactivation,
								Description = $"The license has been deactivated for product {currentStoredProductLicense.Id}",
								CreationDateTime_Utc = DateTime.UtcNow,
								UserName = request.UserName
							});
					});
					var updateStatus = licenseBL.TryToUpdateLicenses(currentStoredLicenseStatus, productLicensesToDeactivate);
					if (updateStatus)
					{
						var logBL = scope.ServiceProvider.GetService<LogBL>()!;
						logBL.AddMultipleLogsAsync(newProductLicensesLogs);
						// MQTT deactivation runs only after storage succeeded, and its per-client
						// results form the whole success response.
						var mqttUpdateResponses = await _clientManagerInterface.DeactivateMqttClientsAsync(productLicensesToDeactivate.Select(pl => pl.Id).ToList());
						foreach (var mqttUpdateResponse in mqttUpdateResponses)
						{
							interServiceResponses.Add(new UpdateOperationInterServiceResponse()
							{
								ItemId = mqttUpdateResponse.Id,
								IsUpdated = mqttUpdateResponse.IsUpdated,
								ErrorMessage = mqttUpdateResponse.IsUpdated ? string.Empty : "Failed to deactivate the MQTT client"
							});
						}
						ReInitialize();
						var productsWithAChange = mqttUpdateResponses.Where(a => a.IsUpdated).Select(a => a.Id);

						if (productsWithAChange.Any())
						{
							// Only storage is rechecked here, while activation also rechecks
							// configuration states.
							_collectService.RecheckProductStorages(productsWithAChange.ToList());
						}
						CheckLicenseAlarms();
					}
					else
					{
						return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.ItemIds, "Failed to store license data in the database");
					}
				}
				catch (Exception ex)
				{
					_logger.LogError("AwsLicenseService : Failed to deactivate product licenses, error : " + ex.Message);
					return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.ItemIds, "Failed to deactivate product licenses, error : " + ex.Message);
				}
			}
			return new MultipleUpdateOperationInterServiceResponse()
			{
				Responses = interServiceResponses
			};
		}

		/// <summary>
		/// Runs before a product is removed. If no license is stored for the product, nothing
		/// happens.
		/// </summary>
		public override void PrepareProductDeletion(string productId)
		{
			_logger.LogDebug("LicenseService : Remove ProductLicense Having product Id : " + productId);
			using (var scope = _rootServiceProvider.CreateScope())
			{
				try
				{
					var licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
					var productLicense = licenseBL.GetProductLicense(productId);
					if (productLicense != null)
					{
						// Reserved tokens are returned to the available pool and the status is
						// stored on its own before the license row is deleted. Used tokens are not
						// refunded.
						if (productLicense.ReservedNumber>0)
						{
							var licenseStatus = licenseBL.GetCurrentLicenseStatus();
							licenseStatus.AvailableNumber += productLicense.ReservedNumber;
							licenseStatus.ReservedNumber -= productLicense.ReservedNumber;
							licenseBL.UpdateLicenseStatus(licenseStatus);
							var logBL = scope.ServiceProvider.GetService<LogBL>()!;
							logBL.AddMultipleLogsAsync(new List<LicenseLog> {
								new LicenseLog() {
									// The description reads productLicense.ReservedNumber, which
									// this method never changes, so it shows the refunded amount.
									Operation = Shared.Enums.ELicenseOperation.RefundReservedToken,
									Description = $"{productLicense.ReservedNumber} reserved tokens are refunded to the available pool due to the deletion of the product {productLicense.Id}",
									CreationDateTime_Utc = DateTime.UtcNow,
									UserName = "SYSTEM"
								}
							});
							ReInitialize();
						}
						// Deletion happens whether or not a refund was needed.
						licenseBL.DeleteProductLicense(productLicense);
					}
				}
				catch (Exception ex)
				{
					_logger.LogError("AwsLicenseService : Failed to prepare product deletion, error : " + ex.Message);
				}
			}
		}
		#endregion
	}
}
