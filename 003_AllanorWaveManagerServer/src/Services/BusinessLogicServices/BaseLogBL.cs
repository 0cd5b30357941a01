using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.Logging;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Base business class for log filterring operation 
    /// The log should already store and/or archived, this class offer a method to filter these log from the database and the archived files
    /// </summary>
    /// <typeparam name="BL"></typeparam>
    /// <typeparam name="MODEL"></typeparam>
    /// <typeparam name="DTO"></typeparam>
    public abstract class BaseLogBL<BL, MODEL, DTO> : BaseWmServerBL
        where MODEL : class, IBigDataModel
        where DTO : class
    {
        /// <summary>
        /// Repository for the log records themselves; derived classes query it when filtering
        /// stored logs.
        /// </summary>
        protected readonly IBigDataRepository _repository;
        /// <summary>
        /// Big data archive BL
        /// </summary>
        protected readonly BigDataArchiveBL _bigDataArchiveBL;

        /// <summary>
        /// BL only supplies the category for the logger and localizer; it carries no constraint
        /// here.
        /// </summary>
        public BaseLogBL(ApplicationContext applicationContext, IMapper mapper, ILogger<BL> logger, IStringLocalizer<BL> localize, IBigDataRepository repository, BigDataArchiveBL bigDataArchiveBL)
            : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _bigDataArchiveBL = bigDataArchiveBL;
        }

        /// <summary>
        /// Runs the database query first and then the archive query, one after the other. The
        /// stored logs followed by the archived logs are mapped and returned to the caller.
        /// </summary>
        public async Task<IEnumerable<DTO>> GetFilteredLogDTOsAsync(FilteredLogRequestDTO filterRequestDTO)
        {
            IEnumerable<MODEL> filteredStoredLogs = await GetFilteredStoredLogsAsync(filterRequestDTO);
            IEnumerable<MODEL> filteredArchivedLogs = await GetFilteredArchivedLogsAsync(filterRequestDTO);
            // Mapping is deferred: each record is mapped to a DTO only when the caller enumerates
            // the result, and again on every further enumeration.
            return filteredStoredLogs.Concat(filteredArchivedLogs).Select(l => _mapper.Map<DTO>(l));
        }

        /// <summary>
        /// Get filtered stored logs DTO from database 
        /// </summary>
        /// <param name="logRequestDTO"></param>
        /// <returns></returns>
        public abstract Task<IEnumerable<MODEL>> GetFilteredStoredLogsAsync(FilteredLogRequestDTO logRequestDTO);

        /// <summary>
        /// Get filtered archived logs
        /// </summary>
        /// <param name="logRequestDTO"></param>
        /// <returns></returns>
        public abstract Task<IEnumerable<MODEL>> GetFilteredArchivedLogsAsync(FilteredLogRequestDTO logRequestDTO);

    }
}
