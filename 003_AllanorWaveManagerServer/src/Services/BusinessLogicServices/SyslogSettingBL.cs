/*
 * Manages syslog settings kept in a repository and serves reads from an in-memory list that is
 * loaded lazily and rebuilt after each change. The _syslogSettings property keeps at least one
 * setting available by inserting defaults when the store is empty, and the final row in repository
 * order is treated as the current setting. Create, update and delete write to the repository and
 * then call ReinitCache. ReinitCache reloads the list, makes the syslog service apply the changes
 * and queues a SignalR update signal for clients. Reset wipes the table, reinserts the defaults
 * and reloads.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class SyslogSettingBL : ISingletonBL
    {
        private readonly AutoMapper.IMapper _mapper;
        private readonly ILogger<SyslogSettingBL> _logger;
        private readonly IStringLocalizer<SyslogSettingBL> _localize;
        private readonly ISyslogRepository _repository;
        private readonly SignalRHandlerService _signalRHandlerService;
        private readonly OperationalServices.SyslogService _syslogService;

        /// <summary>
        /// Null until the first read through _syslogSettings. In the code here it is only ever
        /// replaced as a whole by ReinitCache, never changed in place.
        /// </summary>
        private List<SyslogSetting> _syslogSettingCache { get; set; }

        /// <summary>
        /// If cache is not initiated or empty, init it.
        /// A syslog setting is always set. First, add default Syslog Setting if needed.
        /// And reinit cache if needed.
        /// </summary>
        private List<SyslogSetting> _syslogSettings
        {
            get
            {
                lock (lockobj)
                {
                    if (_syslogSettingCache == null)
                    {
                        // On first load nothing has changed, so it loads quietly without
                        // notifying.
                        ReinitCache(false);
                    }
                    if (!_syslogSettingCache.Any())
                    {
                        // An empty store gets the default row, and the list is then reloaded so it
                        // holds that row with its stored Id.
                        Initialize();
                        ReinitCache(false);
                    }
                    return _syslogSettingCache;
                }
            }
        }

        public int ResetOrder
        {
            get => 18;
        }

        public SyslogSettingBL(AutoMapper.IMapper mapper, ILogger<SyslogSettingBL> logger, IStringLocalizer<SyslogSettingBL> localize, ISyslogRepository repository, SignalRHandlerService signalRHandlerService, OperationalServices.SyslogService syslogService)
        {
            _mapper = mapper;
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _signalRHandlerService = signalRHandlerService;
            _syslogService = syslogService;
        }
        /// <summary>
        /// With false it only loads. With the default true it also has the syslog service re-read
        /// the settings and signals clients, which is why every write path calls it with no
        /// argument.
        /// </summary>
        public void ReinitCache(bool dueToUpdate = true) //Init or Reinit
        {
            _syslogSettingCache = _repository.GetAll<SyslogSetting>().ToList();
            if (dueToUpdate)
            {
                _syslogService.HandleSyslogSettingChanges();
                _signalRHandlerService.AddSignal(new Shared.SignalR.ServerServiceToClientsSignals.SyslogSettingUpdatedServerSignal());
            }
        }
        /// <summary>
        /// Writes only to the repository and leaves the cache stale, so each caller reloads
        /// afterwards.
        /// </summary>
        public void Initialize()
        {
            _repository.Insert(new SyslogSetting
            {
                IsSyslogServerEnabled = false,

#pragma warning disable S1075
                SyslogServerPort = 514,
#pragma warning restore S1075

                SyslogSeverity = Shared.Enums.ESyslogSeverity.LogAlert,

                SyslogLinesPerPageNumber = 10000,
                SyslogStorageDepth_D = 1,
            });
        }
        public IEnumerable<SyslogSettingDTO> GetAllSyslogSettingDTOs()
        {
            // Mapping is deferred until the caller enumerates. It runs over the list held at this
            // call, which later reloads replace rather than alter.
            return _syslogSettings.Select(syslogSetting => _mapper.Map<SyslogSettingDTO>(syslogSetting));
        }
        public SyslogSettingDTO GetSyslogSettingDTO(int id)
        {
            // Throws if two cached rows share the Id. An unknown Id hands null to the mapper.
            SyslogSetting syslogSetting = _syslogSettings.SingleOrDefault(syslogSetting => syslogSetting.Id == id);
            return _mapper.Map<SyslogSettingDTO>(syslogSetting);
        }

        public SyslogSettingDTO GetCurrentSyslogSettingDTO()
        {
            // Last cannot fail on an empty list here, because the property always inserts a
            // default row first.
            var setting = _syslogSettings.Last();

            return _mapper.Map<SyslogSettingDTO>(setting);
        }
        public CreateOperationResponseDTO CreateSyslogSetting(SyslogSettingDTO syslogSettingDTO)
        {
            CreateOperationResponseDTO response = new();
            try
            {

                // Any exception from mapping, inserting or reloading ends up as IsCreated false
                // with its message.
                SyslogSetting wmModel = _repository.Insert(_mapper.Map<SyslogSetting>(syslogSettingDTO));
                ReinitCache();
                response.ItemId = wmModel.Id.ToString();
                response.IsCreated = true;
            }
            catch (Exception ex)
            {
                response.IsCreated = false;
                response.ErrorMessage = ex.Message;
            }
            return response;
        }

        public UpdateOperationResponseDTO UpdateSyslogSetting(SyslogSettingDTO syslogSettingDTO)
        {
            UpdateOperationResponseDTO updateOperationResponse = new();
            try
            {
                // Set before the write so that a failed update still reports which Id was
                // attempted.
                updateOperationResponse.ItemId = syslogSettingDTO.Id.ToString();
                _repository.Update(_mapper.Map<SyslogSetting>(syslogSettingDTO));
                ReinitCache();
                updateOperationResponse.IsUpdated = true;
            }
            catch (Exception ex)
            {
                updateOperationResponse.IsUpdated = false;
                updateOperationResponse.ErrorMessage = ex.Message;
            }
            return updateOperationResponse;
        }
        public Shared.DTO.Confirmations.ResetOperationResponseDTO ResetSyslogSettings()
        {
            var response = new ResetOperationResponseDTO();
            // A null response array counts as success. Otherwise every single delete must have
            // succeeded.
            response.IsReset = DeleteAllSyslogSettings().DeleteOperationResponses?.All(response => response.IsDeleted) ?? true;
            return response;
        }
        public DeleteMultipleOperationResponseDTO DeleteAllSyslogSettings()
        {
            DeleteMultipleOperationResponseDTO deleteMultipleOperationResponse = new();
            // ToArray forces each delete to run now, before the reload, and each row's failure is
            // caught in its own response. With every row gone, the next read inserts the default
            // row again.
            deleteMultipleOperationResponse.DeleteOperationResponses = _syslogSettings.Select(syslogSetting => DeleteSyslogSetting(syslogSetting)).ToArray();
            ReinitCache();
            return deleteMultipleOperationResponse;
        }
        public DeleteOperationResponseDTO DeleteSyslogSetting(int id)
        {
            SyslogSetting exist = _syslogSettings.SingleOrDefault(a => a.Id == id);
            // An unknown Id returns a localized not-found response without touching the
            // repository, and the cache is reloaded only after a successful delete.
            if (exist != null)
            {
                var response = DeleteSyslogSetting(exist);
                if (response.IsDeleted)
                {
                    ReinitCache();
                }
                return response;
            }

            return new()
            {
                ItemId = id.ToString(),
                IsDeleted = false,
                ErrorMessage = _localize["Syslog setting not found!"],
            };
        }

        /// <summary>
        /// Does not reload, so DeleteAllSyslogSettings can delete the whole batch and then reload
        /// once.
        /// </summary>
        private DeleteOperationResponseDTO DeleteSyslogSetting(SyslogSetting syslogSetting)
        {
            DeleteOperationResponseDTO deleteOperationResponse = new();
            try
            {
                deleteOperationResponse.ItemId = syslogSetting.Id.ToString();
                _repository.Delete(syslogSetting);
                deleteOperationResponse.IsDeleted = true;
            }
            catch (Exception ex)
            {
                deleteOperationResponse.IsDeleted = false;
                deleteOperationResponse.ErrorMessage = ex.Message;
            }
            return deleteOperationResponse;
        }

        internal SyslogSetting GetCurrentSyslogSetting()
        {
            // Returns the entity itself rather than a DTO, chosen by the same last-row rule as
            // GetCurrentSyslogSettingDTO.
            return _syslogSettings.Last();
        }

        public void Reset()
        {
            // The defaults go in after the wipe, and the reload then notifies the syslog service
            // and clients.
            _repository.DeleteAll<SyslogSetting>(SyslogSetting.IsIdAutoGenerated);
            Initialize();
            ReinitCache();
        }

        /// <summary>
        /// Static, so it is shared by all instances. It guards only the lazy load in the property
        /// getter.
        /// </summary>
        private static object lockobj = new object();
    }
}
