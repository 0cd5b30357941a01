/*
 * Returns the GNSS records of one product inside an optional UTC time window, merging records
 * still held in the repository with records read back from zip archives. Archives are picked by
 * whether their time span overlaps the window, then their contents are trimmed to it, so both
 * sources end up with the same inclusive bounds. The merged set is sorted by production time and
 * mapped to DTOs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices;

public class ProductRecordBL : BaseWmServerBL {
    private readonly BigDataArchiveBL _bigDataArchiveBL;
    private readonly IBigDataRepository _repository;

    public ProductRecordBL(ApplicationContext applicationContext, IMapper mapper,
                                  ILogger<ProductRecordBL> logger, IStringLocalizer<ProductRecordBL> localize,
                                  IBigDataRepository repository, BigDataArchiveBL bigDataArchiveBL) : base(
        applicationContext, mapper, logger, localize) {
        _repository = repository;
        _bigDataArchiveBL = bigDataArchiveBL;
    }

    public async Task<IEnumerable<GnssRecordDTO>> GetFilteredGnssRecordDTOsAsync(FilteredProductRecordRequestDTO filterRequestDTO) {
        var filteredGnssRecords = await GetFilteredGnssRecordsAsync(filterRequestDTO);

        // Sorting runs after the merge, so stored and archived records interleave by time. The
        // query is deferred, so each record is mapped only when the caller enumerates the result.
        return filteredGnssRecords.OrderBy(gr => gr.ProductionDateTime_Utc).Select(gr => GetMappedGnssRecordDTO(gr));
    }
 
    #region private methods

    private GnssRecordDTO GetMappedGnssRecordDTO(GnssRecord record) {
        return _mapper.Map<GnssRecordDTO>(record);
    }

    /// <summary>
    /// A null From or To leaves that side of the window open. With both null, every stored record
    /// and every GNSS archive of the product is included.
    /// </summary>
    private async Task<IEnumerable<GnssRecord>> GetFilteredGnssRecordsAsync(FilteredProductRecordRequestDTO filterRequestDTO)
    {
        //Get stored records matching the filter. Those records are not included in the zip archives
        var filteredStoredGnssRecords = await _repository.WhereAsync<GnssRecord>(gr =>
            filterRequestDTO.ProductId == gr.ProductId &&
            (!filterRequestDTO.FromDateTime_Utc.HasValue ||
             gr.ProductionDateTime_Utc >=
             filterRequestDTO.FromDateTime_Utc) &&
            (!filterRequestDTO.ToDateTime_Utc.HasValue ||
             gr.ProductionDateTime_Utc <=
             filterRequestDTO.ToDateTime_Utc));

        //Get archived records matching the filter
        var filteredBigDataArchives = _bigDataArchiveBL.GetFilteredBigDataArchives(bda => bda.DataType == EBigDataType.GnssRecords &&  
                                                filterRequestDTO.ProductId == bda.ProductId &&
                                                (!filterRequestDTO.FromDateTime_Utc.HasValue || bda.ToDateTime_Utc >
                                             filterRequestDTO.FromDateTime_Utc.Value) && (!filterRequestDTO.ToDateTime_Utc.HasValue || bda.FromDateTime_Utc <
                                             filterRequestDTO.ToDateTime_Utc.Value));

        // An archive is taken when its span overlaps the window. For a window of 10:00 to 12:00,
        // an archive spanning 09:00 to 10:30 passes because 10:30 > 10:00 and 09:00 < 12:00. Its
        // records before 10:00 are then dropped by the next step.
        IEnumerable<GnssRecord> archivedGnssRecords = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<GnssRecord>(
                        EBigDataType.GnssRecords, filteredBigDataArchives.Select(gra => gra.Id));
        
        //Final check to make sure the product matches the filter. We only retrieve the right zip files but the zip files may contain records outside the range
        archivedGnssRecords = archivedGnssRecords.Where(gr => (!filterRequestDTO.FromDateTime_Utc.HasValue || gr.ProductionDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value) &&
                                            (!filterRequestDTO.ToDateTime_Utc.HasValue || gr.ProductionDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value));
        
        // Stored records come first in the concatenation, and the caller's sort sets the final
        // order.
        return filteredStoredGnssRecords.Concat(archivedGnssRecords);
    }
    
    #endregion
}
