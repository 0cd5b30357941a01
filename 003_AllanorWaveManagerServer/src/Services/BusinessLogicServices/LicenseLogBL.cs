/*
 * Reads license log entries for one product from two sources: live rows in the big-data repository
 * and records held in archive files. Both overrides apply the same optional from/to bounds on
 * creation time, and an absent bound leaves that side open. The stored path can also narrow by
 * keywords. The archived path first picks the archives whose span overlaps the window, loads their
 * records through the archive service, and then trims those records to the exact window.
 */
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices;

/// <summary>
/// Both overrides use the repository and archive service that the base class receives from this
/// constructor.
/// </summary>
public class LicenseLogBL : BaseLogBL<LicenseLogBL, LicenseLog, LicenseLogDTO>
{

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public LicenseLogBL(
        ApplicationContext applicationContext,
        IMapper mapper,
        ILogger<LicenseLogBL> logger,
        IStringLocalizer<LicenseLogBL> localize,
        IBigDataRepository repository,
        BigDataArchiveBL bigDataArchiveBL)
        : base(applicationContext, mapper, logger, localize, repository, bigDataArchiveBL)
    {
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Get BigData From Stored Tables
    /// </summary>
    public override async Task<IEnumerable<LicenseLog>> GetFilteredStoredLogsAsync(FilteredLogRequestDTO filterRequestDTO)
    {

        // Get all the Log from the stored tables corresponding to the product
        IEnumerable<LicenseLog> filteredLicenseLogs = await _repository.WhereAsync<LicenseLog>(wl => wl.ProductId == filterRequestDTO.ProductId &&
                                                                   (!filterRequestDTO.FromDateTime_Utc.HasValue || wl.CreationDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value) &&
                                                                   (!filterRequestDTO.ToDateTime_Utc.HasValue || wl.CreationDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value));
        // Filter the keywork
        if (!string.IsNullOrEmpty(filterRequestDTO.Keywords))
        {
            // Split the keywords by white space
            string[]? keywords = filterRequestDTO.Keywords.Split();
            // Split() with no arguments splits on any whitespace, so a double space yields an
            // empty entry, which matches every description because Contains with an empty string
            // is true.
            if (keywords != null && keywords.Any())
            {
                // Each pass wraps another Where around the last, so keywords combine with AND:
                // "disk full" keeps only descriptions containing both "disk" and "full", compared
                // case-sensitively.
                foreach (string keyword in keywords)
                {
                    // Each foreach iteration gets its own keyword variable, so every deferred
                    // filter keeps its own word rather than the last one.
                    filteredLicenseLogs = filteredLicenseLogs.Where(ll => ll.Description.Contains(keyword));
                }
            }
        }
        // The keyword filters are deferred and run when the caller enumerates the result.
        return filteredLicenseLogs;

    }

    /// <summary>
    /// Archives are chosen by strict overlap (ends after From, starts before To), while records use
    /// inclusive bounds; for a 10:00–12:00 window, an archive spanning 11:00–13:00 is read, and one
    /// spanning 08:00–10:00 is not.
    /// </summary>
    public override async Task<IEnumerable<LicenseLog>> GetFilteredArchivedLogsAsync(FilteredLogRequestDTO filterRequestDTO)
    {
        // Get all the archived log information in the given time window
        IEnumerable<BigDataArchive> BigDataArchives = _bigDataArchiveBL.GetFilteredBigDataArchives(bda => bda.DataType == EBigDataType.LicenseLogs &&
                                                                                                      bda.ProductId == filterRequestDTO.ProductId &&
                                                                                                      (!filterRequestDTO.FromDateTime_Utc.HasValue || bda.ToDateTime_Utc > filterRequestDTO.FromDateTime_Utc.Value) &&
                                                                                                      (!filterRequestDTO.ToDateTime_Utc.HasValue || bda.FromDateTime_Utc < filterRequestDTO.ToDateTime_Utc.Value));
        // Get all the archived log from the archive files
        IEnumerable<LicenseLog> licenseLogs = await _bigDataArchiveBL.GetMultipleArchivedBigDataRecordsAsync<LicenseLog>(EBigDataType.LicenseLogs, BigDataArchives.Select(la => la.Id));

        // Filter them by he asked time window
        return licenseLogs.Where(ll => (!filterRequestDTO.FromDateTime_Utc.HasValue || ll.CreationDateTime_Utc >= filterRequestDTO.FromDateTime_Utc.Value) &&
                                       (!filterRequestDTO.ToDateTime_Utc.HasValue || ll.CreationDateTime_Utc <= filterRequestDTO.ToDateTime_Utc.Value));
    }
    #endregion
}
