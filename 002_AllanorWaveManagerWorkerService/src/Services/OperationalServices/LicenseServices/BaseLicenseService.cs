/*
 * Keeps an in-memory map from product id to product license, loaded from LicenseBL, and answers
 * authorization, license-level and status-interval questions from it; products missing from the
 * map get ProductLicense.GetDefaultValue instead. Initialize resolves the collect and alarm
 * services, initializes license status in storage and reloads the map. Start then runs
 * CheckProductLicenses once right away and then on an hourly timer until Stop. Derived classes
 * supply the checking, activation, deactivation and deletion logic, and can refresh the map
 * through ReInitialize. LicenseTools holds static helpers: RSA signature and machine-id checks on
 * signed license data, plus mappings from license level, update type and action type to token
 * counts, status intervals and licensed features.
 */
using System.Collections.Concurrent;

using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using System.Formats.Asn1;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using System.Timers;

using Timer = System.Timers.Timer;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices
{
    /// <summary>
    /// Holds the shared cache and lifecycle plumbing; each abstract member leaves the license
    /// policy itself to the derived service.
    /// </summary>
    public abstract class BaseLicenseService : ILicenseService, IOperationalService
    {
        /// <summary>
        /// A concurrent dictionary because the timer callback runs on a thread-pool thread while
        /// callers read licenses on other threads.
        /// </summary>
        protected ConcurrentDictionary<string, ProductLicense> _productId2ProductLicenses { get; set; } = [];

        protected readonly IServiceProvider _rootServiceProvider;

        protected readonly ILogger<BaseLicenseService> _logger;

        protected readonly IInterServiceSignalClient _interServiceSignalClient;

        protected readonly ILicensedFeatureManager _licensedFeatureManager;

        protected readonly IClientManagerInterface _clientManagerInterface;

        /// <summary>
        /// Assigned only in Initialize; the null! suppression means any use before Initialize
        /// dereferences null.
        /// </summary>
        protected ICollectService _collectService = null!;
        protected IAlarmService _alarmService = null!;

        /// <summary>
        /// Null until Start creates it and null again after Stop, so Start and Stop can be
        /// repeated.
        /// </summary>
        private Timer? _licenseCheckTimer = null;

        /// <summary>
        /// This field is static and mutable. A new value only affects timers created by later Start
        /// calls, because a running timer keeps its interval.
        /// </summary>
        public static int LICENSE_CHECK_INTERVALL_MS = 3600000; // 1 hour

        public BaseLicenseService(IServiceProvider serviceProvider, ILogger<BaseLicenseService> logger, IClientManagerInterface clientManagerInterface, IInterServiceSignalClient interServiceSignalClient, ILicensedFeatureManager licensedFeatureManager)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
            _clientManagerInterface = clientManagerInterface;
            _interServiceSignalClient = interServiceSignalClient;
            _licensedFeatureManager = licensedFeatureManager;
        }

        public int InitializationOrder => 1;

        public string Name => "LicenseService";

        /// <summary>
        /// The order matters. License status is initialized in storage first, and only then is the
        /// cache cleared and refilled from the stored licenses.
        /// </summary>
        public void Initialize()
        {
            _logger.LogDebug("Initialize LicenseService");
            using (IServiceScope scope = _rootServiceProvider.CreateScope())
            {
                // These two services come from the root provider, not from the short-lived scope,
                // so they remain usable after the scope is disposed.
                _collectService = _rootServiceProvider.GetRequiredService<ICollectService>();
                _alarmService = _rootServiceProvider.GetRequiredService<IAlarmService>();
                InitializeLicenseStatus();
                // Clearing before refilling drops licenses that are no longer stored. TryAdd keeps
                // the first entry if two stored licenses share an id.
                _productId2ProductLicenses.Clear();
                LicenseBL licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
                licenseBL.GetAllProductLicenses().ForEach(productLicense =>
                {
                    _productId2ProductLicenses.TryAdd(productLicense.Id, productLicense);
                });
            }
        }


        public void Start()
        {
            _logger.LogDebug("LicenseService is started.....");

            // The guard stops a second Start from attaching another Elapsed handler and creating a
            // second timer.
            if (_licenseCheckTimer == null)
            {
                _licenseCheckTimer = new Timer(LICENSE_CHECK_INTERVALL_MS);
                _licenseCheckTimer.Elapsed += CheckProductLicenses;
                _licenseCheckTimer.AutoReset = true;
                _licenseCheckTimer.Enabled = true;
                _logger.LogDebug("LicenseService: Timer started, CheckProductLicenses will be called periodically.");
            }

            // Appel immédiat à CheckProductLicenses
            _logger.LogDebug("LicenseService: Calling CheckProductLicenses manually for initial update.");
            // This first check runs synchronously on the calling thread with null source and args,
            // so overrides of CheckProductLicenses must not rely on either argument.
            CheckProductLicenses(null!, null!);
        }

        public void Stop()
        {
            _logger.LogDebug("LicenseService is stopped.");
            _licenseCheckTimer?.Stop();
            _licenseCheckTimer?.Dispose();
            // Clearing the reference lets a later Start build a fresh timer instead of touching
            // the disposed one.
            _licenseCheckTimer = null;
        }

        /// <summary>
        /// Unlike Initialize, this neither clears the cache nor reinitializes status. Stored
        /// licenses are added or replaced, while cached entries with no stored counterpart stay.
        /// </summary>
        protected void ReInitialize()
        {
            _logger.LogDebug("ReInitialize LicenseService");
            using (IServiceScope scope = _rootServiceProvider.CreateScope())
            {
                LicenseBL licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
                List<ProductLicense> storedProductLicenses = licenseBL.GetAllProductLicenses();
                foreach (var storedProductLicense in storedProductLicenses)
                {
                    _productId2ProductLicenses.AddOrUpdate(
                          storedProductLicense.Id,
                          storedProductLicense,
                          (key, existing) =>
                          {
                              // An entry is replaced only when IsEqual reports a difference, so
                              // callers holding the existing instance keep it while nothing
                              // changed.
                              return existing.IsEqual(storedProductLicense) ? existing : storedProductLicense;
                          });
                }
            }
        }

        /// <summary>
        /// For an unknown product, this asks about the level of the default license from
        /// GetProductLicense.
        /// </summary>
        public bool IsAuthorized(string productId, ELicensedFeature feature)
        {
            var productLicense = GetProductLicense(productId);
            return _licensedFeatureManager.IsFeatureAuthorized(productLicense.Level, feature);
        }

        public ELicenseLevel GetProductLicenseLevel(string productId)
        {
            var productLicense = GetProductLicense(productId);
            return productLicense.Level;
        }

        /// <summary>
        /// Both intervals must equal the level's status interval. For example, an Advanced product
        /// with sampling 10 and output 30 fails the check (the interval is 10), so an automatic
        /// update to 10 is queued and false is returned.
        /// </summary>
        public bool HandleAndGetLicenseStatusSettingValidity(string productId, int samplingInterval_S, int outputInterval_S)
        {
            var productLicense = GetProductLicense(productId);
            int licenseStatusInterval = LicenseTools.GetLicenseLevelStatusInterval(productLicense.Level);
            bool isValid = licenseStatusInterval == samplingInterval_S && licenseStatusInterval == outputInterval_S;
            if (!isValid)
            {
                _logger.LogWarning($"Status setting for product {productId} is not valid (sampling interval : {samplingInterval_S} , output interval : {outputInterval_S}). A new automatic update will be added to set those value to the license value : {licenseStatusInterval}");
                SendAutomaticMultipleStatusSettingUpdateRequests([productId], licenseStatusInterval);
            }
            return isValid;
        }

        /// <summary>
        /// Never returns null: a missing or null entry is replaced by a default license built for
        /// that id. The default is not stored back in the cache.
        /// </summary>
        protected ProductLicense GetProductLicense(string productId)
        {
            ProductLicense? productLicense = null;
            bool success = _productId2ProductLicenses.TryGetValue(productId, out productLicense);
            if (!success || productLicense == null)
            {
                productLicense = ProductLicense.GetDefaultValue(productId);
            }

            return productLicense;
        }

        /// <summary>
        /// Sends every stored pending request, except those asking for the Inactive level, as one
        /// batched activation.
        /// </summary>
        public async Task ActivatePendingProductLicensesAsync()
        {
            _logger.LogDebug("BaseLicenseService : ActivatePendingProductLicensesAsync");

            List<ActivateProductLicenseInterServiceRequest> multiplePendingProductLicenseActivationRequests = [];
            using (IServiceScope scope = _rootServiceProvider.CreateScope())
            {
                try
                {
                    LicenseBL licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;

                    // Reads pending requests from storage rather than the cache, so requests not
                    // yet reflected in the map are still found.
                    var pendingProductLicenses = licenseBL.GetFilteredProductLicenses(pl => pl.PendingLicenseRequest != null);

                    pendingProductLicenses.ForEach(pendingProductLicense =>
                    {
                        if (pendingProductLicense.PendingLicenseRequest!.Level != ELicenseLevel.Inactive)
                        {
                            multiplePendingProductLicenseActivationRequests.Add(new ActivateProductLicenseInterServiceRequest()
                            {
                                ProductId = pendingProductLicense.Id,
                                LicenseLevel = pendingProductLicense.PendingLicenseRequest!.Level,
                                DurationMonths = pendingProductLicense.PendingLicenseRequest!.DurationMonths,
                                IsAutomaticRenewalEnabled = pendingProductLicense.PendingLicenseRequest!.AutomaticRenewalState == EState.Enabled,
                                UserName = pendingProductLicense.PendingLicenseRequest!.UserName
                            });
                        }
                    });

                    // No batch is sent when nothing qualifies, so the derived activation method is
                    // never called with an empty list.
                    if (multiplePendingProductLicenseActivationRequests.Count > 0)
                    {
                        await ActivateMultipleProductLicensesAsync(
                           new ActivateMultipleProductLicensesInterServiceRequest()
                           {
                               Requests = multiplePendingProductLicenseActivationRequests
                           }
                        );
                    }
                }
                catch (Exception e)
                {
                    // Failures from storage or from activation are logged with the message only
                    // and are not rethrown to the caller.
                    _logger.LogError("BaseLicenseService : Failed to activate pending product licenses, error : " + e.Message);
                }
            }
        }

        public abstract long GetProductLicensiedBigDataSize_B(string productId);

        public string GetUniqueMachineId()
        {
            return UniqueMachineIdentifier.GetUniqueMachineId();
        }

        /// <summary>
        /// Errors are logged and swallowed, so Initialize still goes on to load the cache if this
        /// fails.
        /// </summary>
        public void InitializeLicenseStatus()
        {
            using (IServiceScope scope = _rootServiceProvider.CreateScope())
            {
                try
                {
                    LicenseBL licenseBL = scope.ServiceProvider.GetService<LicenseBL>()!;
                    licenseBL.InitializeLicenseStatus();
                }
                catch (Exception e)
                {
                    _logger.LogError("BaseLicenseService : Failed to intialize license status, error: " + e.Message);
                }
            }
        }

        public abstract void CheckProductLicenses(object source, ElapsedEventArgs e);

        public abstract Task<UpdateOperationInterServiceResponse> ActivateLicenseAsync(ActivateLicenseInterServiceRequest request);

        public abstract Task<MultipleUpdateOperationInterServiceResponse> ActivateMultipleProductLicensesAsync(ActivateMultipleProductLicensesInterServiceRequest request);

        public abstract Task<MultipleUpdateOperationInterServiceResponse> DeactivateMultipleProductLicensesAsync(MultipleUpdateOperationInterServiceRequest request);

        /// <summary>
        /// Uses its own scope, so this can be called from HandleAndGetLicenseStatusSettingValidity
        /// without an ambient scope.
        /// </summary>
        protected void SendAutomaticMultipleStatusSettingUpdateRequests(IEnumerable<string> productIds, int licenseStatusInterval)
        {
            _logger.LogDebug("LicenseService Send Automatic Multiple Status Setting Update Requests");

            using (IServiceScope scope = _rootServiceProvider.CreateScope())
            {
                UpdateBL updateBL = scope.ServiceProvider.GetService<UpdateBL>()!;
                updateBL.AddAutomaticMultipleStatusSettingUpdateRequests(productIds, licenseStatusInterval);
            }
        }

        public abstract void PrepareProductDeletion(string productId);
    }

    /// <summary>
    /// Stateless helpers, except that PUBLIC_KEY_PATH is read on every signature check.
    /// </summary>
    public static class LicenseTools
    {
        /// <summary>
        /// Resolved against the application base directory and mutable, so changing it affects
        /// every later verification.
        /// </summary>
        public static string PUBLIC_KEY_PATH = AppDomain.CurrentDomain.BaseDirectory + "Public.pem";

        /// <summary>
        /// Returns (valid, token number, error message). The number is non-zero and the message
        /// empty only when the signature, parsing and machine id all pass. Any exception, such as a
        /// missing key file or bad Base64, becomes (false, 0, message).
        /// </summary>
        public static (bool, int, string) CheckAndGetLicenseData(string licenseData, string licenseSignature)
        {
            try
            {
                // The signature covers the raw string, so it is checked before parsing; any
                // whitespace or reformatting of the data invalidates it.
                if (!LicenseTools.IsLicenseSignatureValid(licenseData, licenseSignature))
                {
                    return (false, 0, "Invalid license signature");
                }

                // Check number
                var (isLicenseDataValid, licenseDataObject, parsingError) = licenseData.TryDeserialize<LicenseData>();
                // The license is bound to one machine. Data signed for another machine id is
                // rejected even with a valid signature.
                if (isLicenseDataValid)
                {
                    string uuid = UniqueMachineIdentifier.GetUniqueMachineId();
                    if (uuid != licenseDataObject!.UniqueMachineId)
                    {
                        return (false, 0, "Invalid unique machine Id");
                    }
                    // token number check OK
                    return (true, licenseDataObject.Number, string.Empty);
                }
                else
                {
                    return (false, 0, "Error during parsing license data, error is : " + parsingError);
                }
            }
            catch (Exception e)
            {
                return (false, 0, e.Message);
            }
        }

        /// <summary>
        /// The key file is read and imported on every call. A missing file or invalid Base64 throws
        /// from here; only failures during verification are turned into false.
        /// </summary>
        public static bool IsLicenseSignatureValid(string licenseData, string signatureBase64)
        {
            using (RSA rsa = RSA.Create())
            {
                // Imports public key from PEM
                string publicKeyPem = File.ReadAllText(PUBLIC_KEY_PATH);
                // The PEM must hold a public key that RSA can import; otherwise ImportFromPem
                // throws.
                rsa.ImportFromPem(publicKeyPem.ToCharArray());

                byte[] signature = Convert.FromBase64String(signatureBase64);
                byte[] dataBytes = Encoding.UTF8.GetBytes(licenseData);

                // Compute SHA256 hash of LicenceData
                byte[] dataHash;
                // Hashing the UTF-8 bytes and then calling VerifyHash with SHA-256 is the same
                // check as verifying the data directly with SHA-256 and PKCS#1 v1.5 padding.
                using (var sha256 = SHA256.Create())
                {
                    dataHash = sha256.ComputeHash(dataBytes);
                }

                try
                {
                    // Verify the signature of the hash
                    bool isValid = rsa.VerifyHash(
                        dataHash,
                        signature,
                        HashAlgorithmName.SHA256,
                        RSASignaturePadding.Pkcs1
                    );

                    return isValid;
                }
                catch (CryptographicException)
                {
                    // A malformed signature, such as one of the wrong length, is reported as
                    // invalid instead of throwing.
                    return false;
                }
            }
        }


        /// <summary>
        /// The enum's underlying integer is itself the required token count, so reordering or
        /// renumbering ELicenseLevel changes license costs.
        /// </summary>
        public static int GetLicenseLevelRequiredTokenNumber(ELicenseLevel licenseLevel)
        {
            return (int)licenseLevel;
        }

        /// <summary>
        /// Returns the required status interval in seconds, as compared by
        /// HandleAndGetLicenseStatusSettingValidity. Advanced gives 10, Inactive gives 10000, and
        /// every other level gives 30.
        /// </summary>
        public static int GetLicenseLevelStatusInterval(ELicenseLevel licenseLevel)
        {
            switch (licenseLevel)
            {
                case ELicenseLevel.Advanced:
                    return 10;
                case ELicenseLevel.Inactive:
                    return 10000;
                default:
                    return 30;
            }
        }

        /// <summary>
        /// Builds a license with no reserved tokens and no auto-renewal. It is Basic while the
        /// expiration is in the future and Inactive otherwise.
        /// </summary>
        public static ProductLicense GetFreeProductLicense(string productId, DateTime licenseExpiration_utc)
        {
            // SpecifyKind only relabels the value as UTC without converting it, so the input must
            // already be in UTC.
            DateTime expirationDate = DateTime.SpecifyKind(licenseExpiration_utc, DateTimeKind.Utc);
            return new ProductLicense()
            {
                Id = productId,
                Level = expirationDate > DateTime.UtcNow ? ELicenseLevel.Basic : ELicenseLevel.Inactive,
                ExpirationDateTime_Utc = expirationDate,
                ActivatedExpirationDateTime_Utc = expirationDate,
                ReservedNumber = 0,
                IsAutomaticRenewalEnabled = false
            };
        }

        /// <summary>
        /// Maps each update type to the licensed feature that gates it. Unlisted types fall back to
        /// ActivationUpdate, so they are never blocked.
        /// </summary>
        public static ELicensedFeature GetUpdateLicensedFeature(EUpdateType updateType)
        {

            switch (updateType)
            {
                case EUpdateType.Activation:
                    return ELicensedFeature.ActivationUpdate;
                case EUpdateType.Settings:
                // Settings and extent calibration updates are gated by the same feature.
                case EUpdateType.ExtentCalibration:
                    return ELicensedFeature.ApplicativeSettingsUpdate;
                case EUpdateType.ActionSequence:
                    return ELicensedFeature.ActionSequenceUpdate;
                case EUpdateType.SpeedRelay:
                    return ELicensedFeature.SpeedRelayUpdate;
                case EUpdateType.PulseRelay:
                    return ELicensedFeature.PulseRelayUpdate;
                case EUpdateType.PresenceRelay:
                    return ELicensedFeature.PresenceRelayUpdate;
                case EUpdateType.GateRelay:
                    return ELicensedFeature.GateRelayUpdate;
                case EUpdateType.WayRelay:
                    return ELicensedFeature.WayRelayUpdate;
                case EUpdateType.PedestrianSettings:
                    return ELicensedFeature.PedestrianSettingsUpdate;
                case EUpdateType.PedestrianActionSequence:
                    return ELicensedFeature.PedestrianActionSequenceUpdate;
                // For developper allows neutralization in order to allow profiling for example
                case EUpdateType.None:
                    // ActivationUpdate features is in every licenses
                    return ELicensedFeature.ActivationUpdate;
                default:
                    // ActivationUpdate features is in every licenses
                    return ELicensedFeature.ActivationUpdate;
            }
        }

        /// <summary>
        /// Unlisted action types fall back to the Lcd1 feature.
        /// </summary>
        public static ELicensedFeature GetActionLicensedFeature(EActionType actionType)
        {
            switch (actionType)
            {
                case EActionType.Lcd1:
                    return ELicensedFeature.Lcd1;
                case EActionType.Lcd2:
                    return ELicensedFeature.Lcd2;
                case EActionType.LogistemA:
                    return ELicensedFeature.LogistemA;
                case EActionType.LogistemV:
                    return ELicensedFeature.LogistemV;
                case EActionType.RelayGate:
                    return ELicensedFeature.RelayGate;
                case EActionType.RelayWay:
                    return ELicensedFeature.RelayWay;
                case EActionType.RelaySpeed:
                    return ELicensedFeature.RelaySpeed;
                case EActionType.RelayPresence:
                    return ELicensedFeature.RelayPresence;
                default:
                    return ELicensedFeature.Lcd1;
            }
        }
    }

    /// <summary>
    /// The target for deserializing the signed license data. Number is returned as the token
    /// number, and UniqueMachineId must match the local machine id.
    /// </summary>
    public class LicenseData
    {
        public int Number { get; set; }

        public string UniqueMachineId { get; set; }

        public LicenseData()
        {
        }
    }
}
