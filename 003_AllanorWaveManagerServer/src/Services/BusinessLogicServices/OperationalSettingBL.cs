/*
 * Keeps the operational settings rows in an in-memory list that is loaded lazily under a lock and
 * seeded with a default row whenever the table is empty, and offers create, read, update, delete
 * and reset with DTO responses. Reads go through the _operationalSettings getter; writes go to the
 * repository first and then call ReinitCache(true), which reloads the list and notifies
 * UpdateService, CollectService and SignalR clients. The current setting is whichever row is last
 * in the cached list. Failures of create, update and delete are returned in the response objects
 * rather than thrown.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class OperationalSettingBL : ISingletonBL, IWmBL
    {
        private readonly IMapper _mapper;
        private readonly ILogger<OperationalSettingBL> _logger;
        private readonly IStringLocalizer<OperationalSettingBL> _localize;
        private readonly IOperationnalRepository _repository;
        private readonly SignalRHandlerService _signalRHandlerService;
        private readonly CollectService _collectService;
        private readonly UpdateService _updateService;

        /// <summary>
        /// The role of this cache is only to quicken the access to the database.
        /// This cache must remain private! (No read or write outside of the service class)
        /// </summary>
        private List<OperationalSetting> _operationalSettingCache { get; set; }

        /// <summary>
        /// Each time an OperationalSetting is read or written, the cache is accessed to avoid unnecessary database access.
        /// 
        /// However, because memory is not persistent at reboot, a mechanism is added so that when a value is not found inside the cache
        /// (it also happens the first time, and whenever there's an internal problem with the cache), the cache is (re)initialized.
        /// </summary>
        private List<OperationalSetting> _operationalSettings
        {
            get
            {
                // The whole check-and-load sequence runs under the shared lock, so concurrent
                // readers do not both load or both seed the table.
                lock (lockobj)
                {
                    if ((_operationalSettingCache == null))
                    {
                        // A null cache is loaded without notifications, because filling it for the
                        // first time is not a settings change.
                        ReinitCache(false);
                    }

                    // An empty table gets the default row and is reloaded, so callers normally
                    // receive at least one row; the two GetCurrent methods depend on that, since
                    // Last throws on an empty list.
                    if (!_operationalSettingCache.Any())
                    {
                        Initialize();
                        ReinitCache(false);
                    }

                    return _operationalSettingCache;
                }
            }
        }

        public int ResetOrder => 17;

        public OperationalSettingBL(IMapper mapper, ILogger<OperationalSettingBL> logger, IStringLocalizer<OperationalSettingBL> localize, IOperationnalRepository repository, SignalRHandlerService signalRHandlerService, CollectService collectService, UpdateService updateService)
        {
            _mapper = mapper;
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _signalRHandlerService = signalRHandlerService;
            _collectService = collectService;
            _updateService = updateService;
        }

        /// <summary>
        /// Replaces the cache with a fresh copy of every stored row. With dueToUpdate true, the
        /// cache is refreshed first, and UpdateService, CollectService and then the SignalR clients
        /// are notified in that order; the getter passes false so that loading on demand raises no
        /// notifications.
        /// </summary>
        public void ReinitCache(bool dueToUpdate = true)
        {
            _operationalSettingCache = _repository.GetAll<OperationalSetting>().ToList();

            if (dueToUpdate)
            {
                _updateService.HandleOperationalSettingChanges();
                _collectService.HandleOperationalSettingChanges();
                _signalRHandlerService.AddSignal(new OperationalSettingUpdatedServerSignal());
            }
        }

        public void Initialize()
        {
           // Inserts one row with the built-in default values without touching the cache; callers
           // reload afterwards, as the getter and Reset do.
           _repository.Insert(new OperationalSetting()
            {
                IsDiscoveringProductsEnabled = true,
                DiscoveringProductsInterval_S = 30,
                DiscoveringProductsTimeOut_Ms = 250,
                IsPollingProductsEnabled = true,
                PollingProductsInterval_S = 15,
                IsDataCollectionEnabled = true,
                DataCollectionInterval_S = 5,
                IsAutoValidationEnabled = true,
                IsSnmpAutoVersionEnabled = false,
                SnmpVersion = ESnmpVersion.V1,
                SnmpReadCommunity = "public",
                SnmpWriteCommunity = "public",
                SnmpUsm = "admin_allanor_user",
                SnmpSecurityLevel = 0,
                SnmpAuthenticationAlgorithm = Shared.Enums.EAuthenticationAlgorithm.HMAC_MD5,
                SnmpAuthenticationPassword = "",
                SnmpPrivacyAlgorithm = Shared.Enums.EEncryptionAlgorithm.DES,
                SnmpPrivacyPassword = "",
                SnmpTimeOut_Ms = 2000,
                SnmpRetryNumber = 0,
                SignalUnit = Shared.Enums.ESignalUnit.dBm,
                LEDTrackingDuration_M = 1,
                IsProductProtectionEnabled = true,
                IsTelemetryTransferEnabled = false,
                TelemetryServerPort = 8628,
                TelemetryTransferFrequency = 1,
                IsTelemetrySettingEnabled = false,
                TelemetrySettingUpdateMode = Shared.Enums.ETelemetrySettingUpdateMode.Now,
                DelayedTelemetrySettingUpdateTime_Utc = TimeSpan.Zero,
                DataStorageDepth_D = 2
            });
        }

        public IEnumerable<OperationalSettingDTO> GetAllOperationalSettingDTOs()
        {
            // Each row is mapped only when the caller enumerates the result, and the list read is
            // the one cached at the time of this call.
            return _operationalSettings.Select(operationalSetting => _mapper.Map<OperationalSettingDTO>(operationalSetting));
        }

        public OperationalSettingDTO GetOperationalSettingDTO(int id)
        {
            // SingleOrDefault gives null for an unknown id and throws if two cached rows share it.
            OperationalSetting OperationalSetting = _operationalSettings.SingleOrDefault(operationalSetting => operationalSetting.Id == id);
            return _mapper.Map<OperationalSettingDTO>(OperationalSetting);
        }

        public OperationalSettingDTO GetCurrentOperationalSettingDTO()
        {
            OperationalSetting operationalSetting = _operationalSettings.Last();
            return _mapper.Map<OperationalSettingDTO>(operationalSetting);
        }

        public CreateOperationResponseDTO CreateOperationalSetting(OperationalSettingDTO operationalSettingDTO)
        {
            CreateOperationResponseDTO createResponseDTO = new CreateOperationResponseDTO();

            try
            {
                // The entity returned by Insert supplies the Id reported back. The cache is
                // reloaded with notifications before the response is marked as created, so an
                // exception during reload or notification also reports IsCreated false.
                OperationalSetting newOperationalSetting = _repository.Insert(_mapper.Map<OperationalSetting>(operationalSettingDTO));
                ReinitCache(true);
                createResponseDTO.ItemId = newOperationalSetting.Id.ToString();
                createResponseDTO.IsCreated = true;
            }
            catch (Exception ex)
            {
                createResponseDTO.IsCreated = false;
                createResponseDTO.ErrorMessage = ex.Message;
            }

            return createResponseDTO;
        }

        public UpdateOperationResponseDTO UpdateOperationalSetting(OperationalSettingDTO operationalSettingDTO)
        {
            UpdateOperationResponseDTO updateResponseDTO = new UpdateOperationResponseDTO();

            try
            {
                updateResponseDTO.ItemId = operationalSettingDTO.Id.ToString();
                // The DTO is mapped to a new entity and written by its Id; the cache is reloaded
                // only if that write succeeds.
                _repository.Update(_mapper.Map<OperationalSetting>(operationalSettingDTO));
                ReinitCache(true);
                updateResponseDTO.IsUpdated = true;
            }
            catch (Exception ex)
            {
                updateResponseDTO.IsUpdated = false;
                updateResponseDTO.ErrorMessage = ex.Message;
            }

            return updateResponseDTO;
        }

        public ResetOperationResponseDTO ResetOperationalSettings()
        {
            ResetOperationResponseDTO resetOperationResponseDTO = new ResetOperationResponseDTO();
            // IsReset is true only when every delete succeeded; for example, three rows with one
            // failing give false. The ?? true covers a null response array.
            resetOperationResponseDTO.IsReset = DeleteAllOperationalSettings().DeleteOperationResponses?.All(response => response.IsDeleted) ?? true;
            return resetOperationResponseDTO;
        }

        public DeleteMultipleOperationResponseDTO DeleteAllOperationalSettings()
        {
            DeleteMultipleOperationResponseDTO deleteMultipleResponseDTO = new DeleteMultipleOperationResponseDTO();
            // Reading _operationalSettings here seeds the default row if the table is empty, so at
            // least one row is normally deleted. ToArray runs all deletions over the cached list
            // before the single reload; afterwards the cache is empty until the next read, which
            // inserts the default row again.
            deleteMultipleResponseDTO.DeleteOperationResponses = _operationalSettings
                .Select(operationalSetting => DeleteOperationalSetting(operationalSetting))
                .ToArray();
            ReinitCache(true);

            return deleteMultipleResponseDTO;
        }

        public DeleteOperationResponseDTO DeleteOperationalSetting(int id)
        {
            // The lookup searches the cache, not the database, so a row added to the repository
            // without a reload is not found.
            OperationalSetting operationalSettingFound = _operationalSettings.SingleOrDefault(a => a.Id == id);

            if (operationalSettingFound != null)
            {
                DeleteOperationResponseDTO response = DeleteOperationalSetting(operationalSettingFound);

                // Reloads only on success, so a failed delete leaves the cache and listeners
                // untouched.
                if (response.IsDeleted)
                {
                    ReinitCache(true);
                }

                return response;
            }
            else
            {
                return new DeleteOperationResponseDTO()
                {
                    ItemId = id.ToString(),
                    IsDeleted = false,
                    ErrorMessage = _localize["Operational setting not found!"]
                };
            }
        }

        /// <summary>
        /// Deletes without reloading the cache, which lets DeleteAllOperationalSettings remove many
        /// rows and reload once; an exception is caught and returned in the response.
        /// </summary>
        private DeleteOperationResponseDTO DeleteOperationalSetting(OperationalSetting operationalSetting)
        {
            DeleteOperationResponseDTO deleteResponseDTO = new DeleteOperationResponseDTO();

            try
            {
                deleteResponseDTO.ItemId = operationalSetting.Id.ToString();
                _repository.Delete(operationalSetting);
                deleteResponseDTO.IsDeleted = true;
            }
            catch (Exception ex)
            {
                deleteResponseDTO.IsDeleted = false;
                deleteResponseDTO.ErrorMessage = ex.Message;
            }

            return deleteResponseDTO;
        }

        /// <summary>
        /// By convention, the current operational setting is the last operational setting in the list (usually the only one)
        /// </summary>
        internal OperationalSetting GetCurrentOperationalSetting()
        {
            // Unlike GetCurrentOperationalSettingDTO, this returns the cached model itself rather
            // than a mapped DTO.
            return _operationalSettings.Last();
        }

        /// <inheritdoc/>
        public void Reset()
        {
            // Deletes every row, inserts the defaults, then reloads with notifications, so
            // listeners are told once and see the seeded row.
            _repository.DeleteAll<OperationalSetting>(OperationalSetting.IsIdAutoGenerated);
            Initialize();
            ReinitCache(true);
        }

        /// <summary>
        /// Static, so every instance of this class shares one lock; it guards only the
        /// _operationalSettings getter.
        /// </summary>
        private static object lockobj = new object();
    }
}
