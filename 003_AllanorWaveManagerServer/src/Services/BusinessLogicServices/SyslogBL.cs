/*
 * Reads syslog records for one product from either the live big-data repository or stored
 * archives, filters them by an optional UTC time window, and turns archived records into DTOs
 * ordered by production time. The two overrides plug into the generic log base class. The
 * constructor hands every dependency to that base, which exposes the repository, archive service
 * and mapper fields used here. Keyword filtering applies only to live records.
 */
using AutoMapper;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.EntityFrameworkCore;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class SyslogBL : BaseLogBL<SyslogBL, Syslog, SyslogDTO>
    {
        public SyslogBL(ApplicationContext applicationContext,
            IMapper mapper,
            ILogger<SyslogBL> logger,
            IStringLocalizer<SyslogBL> localize,
            IBigDataRepository repository,
            BigDataArchiveBL bigDataArchiveBL)
            : base(applicationContext, mapper, logger, localize, repository, bigDataArchiveBL)
        {
        }

        public override async Task<IEnumerable<Syslog>> GetFilteredStoredLogsAsync(FilteredLogRequestDTO filterRequestDTO)
        {
            // Product must match. Each missing bound leaves that side of the window open, and both
            // bounds are inclusive.
            var bigDatas = await _repository.WhereAsync<Syslog>(wl =>
                wl.ProductId == filterRequestDTO.ProductId
                && (!filterRequestDTO.FromDateTime_Utc.HasValue || wl.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value)
                && (!filterRequestDTO.ToDateTime_Utc.HasValue || wl.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value)
            );
            var filteredSyslogs = bigDatas.AsEnumerable();
            if (!string.IsNullOrEmpty(filterRequestDTO.Keywords))
            {
                // An empty separator array makes Split break on whitespace. For example, "disk
                // error" gives "disk" and "error". Runs of spaces give empty strings, and since
                // every string contains "", those add no restriction.
                var splittedKeywords = filterRequestDTO.Keywords.Split(Array.Empty<char>());
                if (splittedKeywords != null && splittedKeywords.Any())
                {
                    foreach (string keyword in splittedKeywords)
                    {
                        // Each pass narrows the previous sequence, so a record must contain every
                        // keyword, compared case-sensitively. Evaluation is deferred until the
                        // caller enumerates.
                        filteredSyslogs = filteredSyslogs.Where(sl => sl.TextLog.Contains(keyword));
                    }
                }
            }
            return filteredSyslogs;
        }

        public override async Task<IEnumerable<Syslog>> GetFilteredArchivedLogsAsync(FilteredLogRequestDTO filterRequestDTO)
        {
            // Archives are selected by strict overlap with the requested window. An archive ending
            // at exactly the From time is skipped.
            var archives = _bigDataArchiveBL.GetFilteredBigDataArchives(bda =>
                bda.DataType == EBigDataType.Syslogs
                && bda.ProductId == filterRequestDTO.ProductId
                && (!filterRequestDTO.FromDateTime_Utc.HasValue || bda.ToDateTime_Utc > filterRequestDTO.FromDateTime_Utc.Value)
                && (!filterRequestDTO.ToDateTime_Utc.HasValue || bda.FromDateTime_Utc < filterRequestDTO.ToDateTime_Utc.Value)
            );
            var archivedBigDatas = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<Syslog>(
                EBigDataType.Syslogs,
                archives.Select(la => la.Id)
            );
            // Selected archives can cover more than the window, so their records are filtered
            // again with the same inclusive bounds as the live query.
            return archivedBigDatas
                .Where(sl => (!filterRequestDTO.FromDateTime_Utc.HasValue || sl.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value)
                    && (!filterRequestDTO.ToDateTime_Utc.HasValue || sl.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value));
        }

        public async Task<IEnumerable<SyslogDTO>> GetArchivedSyslogDTOsAsync(int archiveId)
        {
            var syslogs = await _bigDataArchiveBL.GetArchivedBigDataRecordsAsync<Syslog>(EBigDataType.Syslogs, archiveId);
            // Records are sorted ascending by production time before mapping. The mapping runs
            // lazily on enumeration.
            return syslogs.OrderBy(s => s.ProductionDateTime_Utc).Select(s => _mapper.Map<SyslogDTO>(s));
        }

        public async Task<IEnumerable<SyslogDTO>> GetMultipleArchivedSyslogDTOsAsync(MultipleItemRequestDTO request)
        {
            var syslogs = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<Syslog>(EBigDataType.Syslogs, request.GetValidIntIds());
            return syslogs.OrderBy(s => s.ProductionDateTime_Utc).Select(s => _mapper.Map<SyslogDTO>(s));
        }
    }
}
