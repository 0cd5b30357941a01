/*
 * Filters and reads Wmlog records for one product, either from live storage through the big-data
 * repository or from big-data archives, and maps archived records to DTOs. Stored logs are matched
 * by product, an optional UTC time window and whitespace-separated keywords. Archived lookups
 * first pick the archives whose time span overlaps the window, load their records, then trim those
 * records to the exact window. The repository, archive service and mapper are inherited fields
 * from the base class.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class WmlogBL : BaseLogBL<WmlogBL, Wmlog, WmlogDTO>
    {
        public WmlogBL(ApplicationContext applicationContext, IMapper mapper, ILogger<WmlogBL> logger,
         IStringLocalizer<WmlogBL> localize, IBigDataRepository repository, BigDataArchiveBL bigDataArchiveBL) : base(applicationContext, mapper, logger, localize,
                repository, bigDataArchiveBL) { }

        public override async Task<IEnumerable<Wmlog>> GetFilteredStoredLogsAsync(FilteredLogRequestDTO filterRequestDTO)
        {
            // A missing bound leaves that side of the window open. Both bounds are inclusive, so a
            // log created exactly at FromDateTime_Utc is kept.
            IEnumerable<Wmlog> whereResult = await _repository.WhereAsync<Wmlog>(wl => wl.ProductId == filterRequestDTO.ProductId &&
                                                    (!filterRequestDTO.FromDateTime_Utc.HasValue ||
                                                        wl.CreationDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value) &&
                                                    (!filterRequestDTO.ToDateTime_Utc.HasValue ||
                                                        wl.CreationDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value));

            IEnumerable<Wmlog> result = whereResult;

            // Keyword matching runs in memory on the repository result, not inside the repository
            // query.
            if (!string.IsNullOrEmpty(filterRequestDTO.Keywords))
            {
                // Split filter strings by whitespace
                string[] keywords = filterRequestDTO.Keywords.Split();

                // Split() with no arguments splits on any whitespace and can yield empty entries
                // for repeated spaces. Contains("") is true, so empty entries never drop a log.
                if (keywords != null && keywords.Any())
                {
                    foreach (string keyword in keywords)
                    {
                        // Each pass narrows the previous sequence, so all keywords must match. For
                        // example, "disk error" keeps only descriptions containing both words,
                        // compared case-sensitively. Each lambda captures its own keyword, which
                        // matters because evaluation is deferred.
                        result = result.Where(wl => wl.Description.Contains(keyword));
                    }
                }
            }

            // The filters are lazy and run only when the caller enumerates the result.
            return result;
        }

        public override async Task<IEnumerable<Wmlog>> GetFilteredArchivedLogsAsync(FilteredLogRequestDTO filterRequestDTO)
        {
            // The overlap test is strict. A request starting at 10:00 skips an archive spanning
            // 08:00–10:00, even though a log stamped at exactly 10:00 would pass the later
            // inclusive check.
            IEnumerable<BigDataArchive> candidatesResult = _bigDataArchiveBL.GetFilteredBigDataArchives(bda => (EBigDataType)bda.DataType == EBigDataType.Wmlogs &&
                                                      bda.ProductId == filterRequestDTO.ProductId &&
                                                      (!filterRequestDTO.FromDateTime_Utc.HasValue ||
                                                          bda.ToDateTime_Utc > filterRequestDTO.FromDateTime_Utc.Value) &&
                                                      (!filterRequestDTO.ToDateTime_Utc.HasValue ||
                                                          bda.FromDateTime_Utc < filterRequestDTO.ToDateTime_Utc.Value)
                                                          );

            IEnumerable<Wmlog> bdaResult = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<Wmlog>(EBigDataType.Wmlogs,
                candidatesResult.Select(la => la.Id));

            IEnumerable<Wmlog> logs = bdaResult;

            // Candidate archives can extend past the window, so their records are trimmed again
            // with the same inclusive bounds used for stored logs.
            return logs.Where(wl =>
                    (!filterRequestDTO.FromDateTime_Utc.HasValue ||
                        wl.CreationDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value) &&
                    (!filterRequestDTO.ToDateTime_Utc.HasValue ||
                        wl.CreationDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value)
                );
        }

        public async Task<IEnumerable<WmlogDTO>> GetArchivedWmlogDTOsAsync(int archiveId)
        {
            IEnumerable<Wmlog> result = await _bigDataArchiveBL.GetArchivedBigDataRecordsAsync<Wmlog>(EBigDataType.Wmlogs, archiveId);

            // Records are sorted oldest first before mapping, and the mapping is deferred until
            // enumeration.
            return result.OrderBy(s => s.CreationDateTime_Utc).Select(wl => _mapper.Map<WmlogDTO>(wl));
        }

        public async Task<IEnumerable<WmlogDTO>> GetMultipleArchivedWmlogDTOsAsync(Shared.DTO.Multiple.MultipleItemRequestDTO request)
        {
            IEnumerable<Wmlog> result = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<Wmlog>(EBigDataType.Wmlogs, request.GetValidIntIds());

            return result.OrderBy(s => s.CreationDateTime_Utc).Select(wl => _mapper.Map<WmlogDTO>(wl));
        }
    }
}
