/*
 * Keeps each product's license level consistent with a stored pool of license seats, and handles
 * new license packages and activating or deactivating licenses per product. Every operation that
 * changes licenses first calls CalculateAndGetValidatedLicenseData. That method recounts active
 * products against the supported number, demotes any beyond capacity and saves the result. It then
 * returns the status and the product list, which the caller edits further. Each call opens its own
 * scope from the root provider and reaches LicenseBL and LogBL through it. Log entries are written
 * only after the license data has been stored.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Licenses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices.LocalLicenseServices
{
    /// <summary>
    /// Local variant of BaseLicenseService: seat counts come from LicenseBL and signed license
    /// packages, and every activated product gets the Advanced level.
    /// </summary>
    public class LocalLicenseService : BaseLicenseService
    {
        public LocalLicenseService(IServiceProvider serviceProvider, ILogger<LocalLicenseService> logger, IClientManagerInterface clientManagerInterface, IInterServiceSignalClient interServiceSignalClient, ILicensedFeatureManager licensedFeatureManager)
        : base(serviceProvider, logger, clientManagerInterface, interServiceSignalClient, licensedFeatureManager)
        {

        }

        /// <summary>
        /// Returns a size in bytes: an Advanced product gets 3 GiB (3 × 1024³ = 3,221,225,472) and
        /// every other level gets 0. The 3L literal makes the product a long, because the result is
        /// above int.MaxValue (2,147,483,647).
        /// </summary>
        public override long GetProductLicensiedBigDataSize_B(string productId)
        {
            var productLicense = GetProductLicense(productId);
            return productLicense.Level switch
            {
                ELicenseLevel.Advanced => 3L * 1024 * 1024 * 1024,
                _ => 0L,
            };
        }

        /// <summary>
        /// Rebuilds the status from scratch instead of trusting the stored counters. Available
        /// starts at the supported number and Used at 0. Each non-inactive product, in stored
        /// order, then moves one seat from Available to Used until none are left, and later ones
        /// are demoted. Example: 2 supported seats and products A, B, C all Advanced gives A and B
        /// kept, C set Inactive, Available 0, Used 2. On any exception it logs and returns a
        /// default status with an empty list.
        /// </summary>
        private (LicenseStatus, List<ProductLicense>) CalculateAndGetValidatedLicenseData()
        {
            using var scope = _rootServiceProvider.CreateScope();
            try
            {
                var licenseBL = scope.ServiceProvider.GetService<LicenseBL>();

                var updatedProductLicenses = new List<ProductLicense>();
                var newProductLicensesLogs = new List<LicenseLog>();
                var currentStoredProductLicenses = licenseBL.GetAllProductLicenses();
                var maximumProductLicensesAvailable = licenseBL.GetCurrentSupportedLicenseNumber();

                var currentLicenseStatus = licenseBL.GetCurrentLicenseStatus();
                // The stored counters are kept before they are overwritten, so the change check
                // below can tell whether the recount differs from what was saved.
                int currentAvailable = currentLicenseStatus.AvailableNumber;
                int currentUsed = currentLicenseStatus.UsedNumber;
                currentLicenseStatus.AvailableNumber = maximumProductLicensesAvailable;
                currentLicenseStatus.UsedNumber = 0;
                currentStoredProductLicenses.ForEach(productLicense =>
                {
                    if (productLicense.Level != ELicenseLevel.Inactive)
                    {
                        // Capacity is used up, so this product loses its level and gets a system
                        // log entry. Inactive products are skipped entirely and never take a seat.
                        if (currentLicenseStatus.AvailableNumber <= 0)
                        {
                            productLicense.Level = ELicenseLevel.Inactive;
                            updatedProductLicenses.Add(productLicense);
                            newProductLicensesLogs.Add(new LicenseLog() { Operation = ELicenseOperation.DeactivateExpiredProductLicense, Description = "The license for the product " + productLicense.Id + " has been deactivated", CreationDateTime_Utc = DateTime.UtcNow, UserName = "SYSTEM" });
                        }
                        else
                        {
                            currentLicenseStatus.AvailableNumber--;
                            currentLicenseStatus.UsedNumber++;
                        }
                    }
                });

                // Writes only when a product was demoted or either counter changed, so the
                // periodic check leaves storage alone when nothing moved.
                if (updatedProductLicenses.Any() || currentAvailable != currentLicenseStatus.AvailableNumber || currentUsed != currentLicenseStatus.UsedNumber)
                {
                    currentLicenseStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;
                    // The status and the demoted products go to storage in one call. Logs and
                    // ReInitialize run only if that call reports success.
                    var licenseUpdateSuccess = licenseBL.TryToUpdateLicenses(currentLicenseStatus, updatedProductLicenses);
                    if (licenseUpdateSuccess)
                    {
                        var logBL = scope.ServiceProvider.GetService<LogBL>();
                        // The returned task is discarded, so this method does not wait for the
                        // logs to be written.
                        _ = logBL.AddMultipleLogsAsync(newProductLicensesLogs);
                        ReInitialize();
                    }
                }

                // Returns the live status and the list from LicenseBL. They hold the recalculated
                // values even if the write above failed, and callers edit these same objects
                // before saving them again.
                return (currentLicenseStatus, currentStoredProductLicenses);
            }
            catch (Exception e)
            {
                _logger.LogError("LocalLicenseService: Error in CheckProductLicenses: " + e.Message);
                return (LicenseStatus.GetDefaultValue(), new List<ProductLicense>());
            }
        }

        /// <summary>
        /// Timer callback. It runs the recount only for its side effects and ignores the returned
        /// data.
        /// </summary>
        public override void CheckProductLicenses(object source, System.Timers.ElapsedEventArgs e)
        {
            _logger.LogDebug("LocalLicenseService: CheckProductLicenses called.");

            _ = CalculateAndGetValidatedLicenseData();
        }

        /// <summary>
        /// Activates a signed license package. It parses the payload, verifies it with
        /// LicenseTools, and then recounts the current seats. It rejects a package whose product
        /// count is below the current total, and otherwise raises Available by the difference. It
        /// then stores the package together with the new status and logs the user's action.
        /// </summary>
        public override async Task<UpdateOperationInterServiceResponse> ActivateLicenseAsync(ActivateLicenseInterServiceRequest request)
        {
            var response = new UpdateOperationInterServiceResponse();
            try
            {

                using var scope = _rootServiceProvider.CreateScope();
                var licenseBL = scope.ServiceProvider.GetRequiredService<LicenseBL>();

                // The tuple is read as (success flag, parsed value, error text). On failure the
                // error text is returned to the caller.
                var parseResult = request.LicenseData.TryDeserialize<ActivatedLicense>();
                if (!parseResult.Item1)
                {
                    response.IsUpdated = false;
                    response.ErrorMessage = "Parsing error: " + parseResult.Item3;
                    return response;
                }
                // The same tuple shape is used here. Item2 is the number of products the package
                // supports, and it is used below as the new seat total.
                var checkResult = LicenseTools.CheckAndGetLicenseData(parseResult.Item2.Data, parseResult.Item2.Signature);
                if (!checkResult.Item1)
                {
                    response.IsUpdated = false;
                    response.ErrorMessage = checkResult.Item3;
                    return response;
                }

                // Recounting first makes the total below reflect any demotions that are due before
                // the new number is compared.
                var currentData = CalculateAndGetValidatedLicenseData();

                var currentLicenseStatus = currentData.Item1;
                int currentNumber = currentLicenseStatus.AvailableNumber + currentLicenseStatus.UsedNumber;
                // A package with the same number as the current total passes this check. Only a
                // smaller number is refused.
                if (checkResult.Item2 < currentNumber)
                {
                    response.IsUpdated = false;
                    response.ErrorMessage = "Invalid license number (lower than the current number)";
                    return response;
                }

                // Only Available grows; active products keep their seats. Example: Available 1 and
                // Used 3 give a total of 4, so a package for 10 adds 6, leaving Available 7, Used
                // 3 and a total of 10.
                currentLicenseStatus.AvailableNumber += checkResult.Item2 - currentNumber;
                currentLicenseStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;

                var storedActivatedLicense = new ActivatedLicense()
                {
                    Id = Guid.NewGuid().ToString(),
                    Number = checkResult.Item2,
                    Data = parseResult.Item2.Data,
                    Signature = parseResult.Item2.Signature,
                    ActivationDateTime_Utc = DateTime.UtcNow
                };

                // The package record and the updated status are stored in one call. The response
                // reports success only if that call returns true.
                var addLicenseSuccess = licenseBL.TryToAddActivatedLicense(currentLicenseStatus, storedActivatedLicense);

                if (!addLicenseSuccess)
                {
                    response.IsUpdated = false;
                    response.ErrorMessage = "Failed to store the activated license in the database";
                    return response;
                }
                response.IsUpdated = true;
                response.ItemId = storedActivatedLicense.Id;
                var logBL = scope.ServiceProvider.GetService<LogBL>();
                logBL.AddLog(new LicenseLog()
                {
                    Operation = ELicenseOperation.ActivateLicense,
                    Description = $"A new license has been used, supporting {checkResult.Item2} products",
                    CreationDateTime_Utc = DateTime.UtcNow,
                    UserName = request.UserName
                });
                // This runs only after the new seats are stored and logged, so it sees the raised
                // Available count.
                await ActivatePendingProductLicensesAsync();
                return response;
            }
            catch (Exception ex)
            {
                // Any exception, including one from the steps after storage, turns into a failed
                // response that carries the exception message.
                _logger.LogError("Exception during license activation: " + ex.Message, ex);
                response.IsUpdated = false;
                response.ErrorMessage = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Activates products one by one against the recounted seats. Each refusal gets its own
        /// failed response. All successful changes are then saved in one TryToUpdateLicenses call.
        /// If that call fails, every requested product is reported as failed.
        /// </summary>
        public override async Task<MultipleUpdateOperationInterServiceResponse> ActivateMultipleProductLicensesAsync(ActivateMultipleProductLicensesInterServiceRequest request)
        {
            using var scope = _rootServiceProvider.CreateScope();
            try
            {
                var licenseBL = scope.ServiceProvider.GetService<LicenseBL>();

                var updateOperationResponses = new List<UpdateOperationInterServiceResponse>();
                var updatedProductLicenses = new List<ProductLicense>();
                var newProductLicensesLogs = new List<LicenseLog>();
                var currentData = CalculateAndGetValidatedLicenseData();
                var currentLicenseStatus = currentData.Item1;
                var currentStoredProductLicenses = currentData.Item2;

                request.Requests.ForEach(r =>
                {
                    // A product with no stored license gets a default record, which is stored
                    // right away. This happens before the level and capacity checks, so it happens
                    // even if activation is later refused.
                    var licenseToActivate = currentStoredProductLicenses.FirstOrDefault(pl => pl.Id == r.ProductId);
                    if (licenseToActivate == null)
                    {
                        licenseToActivate = ProductLicense.GetDefaultValue(r.ProductId);
                        licenseBL.AddProductLicense(licenseToActivate);
                    }
                    // Only Inactive licenses can be activated. If the same product ID appears
                    // twice, the second occurrence finds the object already switched to Advanced
                    // and is refused as already active.
                    if (licenseToActivate.Level != ELicenseLevel.Inactive)
                    {
                        updateOperationResponses.Add(new UpdateOperationInterServiceResponse { ItemId = r.ProductId, IsUpdated = false, ErrorMessage = "The product license is already active" });
                    }
                    else if (currentLicenseStatus.AvailableNumber > 0)
                    {
                        // Activation always sets the Advanced level, clears any pending request
                        // and moves one seat from Available to Used in the shared status.
                        licenseToActivate.Level = ELicenseLevel.Advanced;
                        licenseToActivate.PendingLicenseRequest = null;
                        currentLicenseStatus.AvailableNumber--;
                        currentLicenseStatus.UsedNumber++;

                        updatedProductLicenses.Add(licenseToActivate);
                        newProductLicensesLogs.Add(new LicenseLog() { Operation = ELicenseOperation.ActivateProductLicense, Description = "The license for the product " + licenseToActivate.Id + " has been activated", CreationDateTime_Utc = DateTime.UtcNow, UserName = r.UserName });
                    }
                    else
                    {
                        updateOperationResponses.Add(new UpdateOperationInterServiceResponse { ItemId = r.ProductId, IsUpdated = false, ErrorMessage = "Insufficient remaining licenses to activate the product" });
                    }
                });

                // This call is made even when no product changed, so a status written by the
                // recount can be saved again.
                var licenseUpdateSuccess = licenseBL.TryToUpdateLicenses(currentLicenseStatus, updatedProductLicenses);
                if (licenseUpdateSuccess)
                {
                    var logBL = scope.ServiceProvider.GetService<LogBL>();
                    _ = logBL.AddMultipleLogsAsync(newProductLicensesLogs);
                    // Successes are added after the refusals, so the responses are grouped by
                    // outcome rather than following the order of the request.
                    foreach (var updatedProductLicense in updatedProductLicenses)
                        updateOperationResponses.Add(new UpdateOperationInterServiceResponse { ItemId = updatedProductLicense.Id, IsUpdated = true });
                    ReInitialize();
                    if (updatedProductLicenses.Any())
                    {
                        // Only the product IDs that actually changed are passed to the collect
                        // service.
                        _collectService.RecheckProductConfigurationStates(updatedProductLicenses.Select(pl => pl.Id).ToList());
                        _collectService.RecheckProductStorages(updatedProductLicenses.Select(pl => pl.Id).ToList());
                    }
                }
                else
                    return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.Requests.Select(r => r.ProductId), "Failed to store license data in the database");

                return new MultipleUpdateOperationInterServiceResponse { Responses = updateOperationResponses };
            }
            catch (Exception e)
            {
                _logger.LogError("LicenseService : Failed to activate product licenses, error : " + e.Message);
                return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.Requests.Select(r => r.ProductId), "Failed to activate product licenses, error : " + e.Message);
            }

        }

        /// <summary>
        /// Mirrors activation. Each active product is set Inactive and returns one seat. Products
        /// that are already inactive get a failed response, and a missing product first gets a
        /// default record. Everything is saved in one TryToUpdateLicenses call, with the same
        /// handling of success and failure.
        /// </summary>
        public override async Task<MultipleUpdateOperationInterServiceResponse> DeactivateMultipleProductLicensesAsync(MultipleUpdateOperationInterServiceRequest request)
        {
            using var scope = _rootServiceProvider.CreateScope();
            try
            {
                var licenseBL = scope.ServiceProvider.GetService<LicenseBL>();


                var updateOperationResponses = new List<UpdateOperationInterServiceResponse>();
                var updatedProductLicenses = new List<ProductLicense>();
                var newProductLicensesLogs = new List<LicenseLog>();
                var currentData = CalculateAndGetValidatedLicenseData();
                var currentLicenseStatus = currentData.Item1;
                var currentStoredProductLicenses = currentData.Item2;
                request.ItemIds.ForEach(productId =>
                {
                    var licenseToDeactivate = currentStoredProductLicenses.FirstOrDefault(pl => pl.Id == productId);
                    if (licenseToDeactivate == null)
                    {
                        licenseToDeactivate = ProductLicense.GetDefaultValue(productId);
                        licenseBL.AddProductLicense(licenseToDeactivate);
                    }
                    // A product that appears twice in the request is deactivated by its first
                    // occurrence, so the second is refused.
                    if (licenseToDeactivate.Level == ELicenseLevel.Inactive)
                    {
                        updateOperationResponses.Add(new UpdateOperationInterServiceResponse { ItemId = productId, IsUpdated = false, ErrorMessage = "The product license is already deactived" });
                    }
                    else
                    {
                        // Deactivation clears any pending request along with the level, and moves
                        // one seat from Used back to Available.
                        licenseToDeactivate.Level = ELicenseLevel.Inactive;
                        licenseToDeactivate.PendingLicenseRequest = null;
                        currentLicenseStatus.AvailableNumber++;
                        currentLicenseStatus.UsedNumber--;

                        updatedProductLicenses.Add(licenseToDeactivate);
                        newProductLicensesLogs.Add(new LicenseLog() { Operation = ELicenseOperation.DeactivateProductLicense, Description = "The license for the product " + licenseToDeactivate.Id + " has been deactivated", CreationDateTime_Utc = DateTime.UtcNow, UserName = request.UserName });
                    }
                });

                var licenseUpdateSuccess = licenseBL.TryToUpdateLicenses(currentLicenseStatus, updatedProductLicenses);
                if (licenseUpdateSuccess)
                {
                    var logBL = scope.ServiceProvider.GetService<LogBL>();
                    _ = logBL.AddMultipleLogsAsync(newProductLicensesLogs);
                    foreach (var updatedProductLicense in updatedProductLicenses)
                    {
                        updateOperationResponses.Add(new UpdateOperationInterServiceResponse { ItemId = updatedProductLicense.Id, IsUpdated = true });
                    }
                    ReInitialize();
                    if (updatedProductLicenses.Any())
                    {
                        // Licensied data for the deactivated products is reset before their
                        // storage is rechecked.
                        _collectService.ResetProductLicensiedData(updatedProductLicenses.Select(pl => pl.Id).ToList());
                        _collectService.RecheckProductStorages(updatedProductLicenses.Select(a => a.Id).ToList());
                    }
                }
                else
                    return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.ItemIds, "Failed to store license data in the database");

                return new MultipleUpdateOperationInterServiceResponse { Responses = updateOperationResponses };
            }
            catch (Exception e)
            {
                _logger.LogError("LicenseService : Failed to deactivate product licenses, error : " + e.Message);
                return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.ItemIds, "Failed to deactivate product licenses, error : " + e.Message);
            }
        }


        /// <summary>
        /// Called before a product is deleted. If its license still holds a seat, the seat is
        /// returned to Available and the status is saved. The license record is then deleted.
        /// Nothing is changed for a product that has no license record.
        /// </summary>
        public override void PrepareProductDeletion(string productId)
        {
            _logger.LogDebug("LicenseService : Remove ProductLicense Having product Id : " + productId);

            using var scope = _rootServiceProvider.CreateScope();
            try
            {
                var licenseBL = scope.ServiceProvider.GetService<LicenseBL>();


                var currentData = CalculateAndGetValidatedLicenseData();
                var existingProductLicense = currentData.Item2.FirstOrDefault(pl => pl.Id == productId);
                if (existingProductLicense != null)
                {
                    if (existingProductLicense.Level != ELicenseLevel.Inactive)
                    {
                        // The status update and the deletion are two separate LicenseBL calls, not
                        // one combined write.
                        currentData.Item1.AvailableNumber += 1;
                        currentData.Item1.UsedNumber -= 1;
                        licenseBL.UpdateLicenseStatus(currentData.Item1);
                    }
                    licenseBL.DeleteProductLicense(existingProductLicense);
                    ReInitialize();
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the caller carries on with the deletion
                // whether or not the license cleanup succeeded.
                _logger.LogError("LicenseService : Failed to prepare product deletion, error : " + e.Message);
            }
        }
    }
}
