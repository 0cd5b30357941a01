/*
 * Returns license log entries that match a filter read from the JSON body of a POST. The entries
 * are fetched through LicenseLogBL and sorted in the controller before they are returned.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Logging;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LicenseLogController(LicenseLogBL licenseLogBL) : ControllerBase
    {
        // Fields
        private readonly LicenseLogBL _licenseLogBL = licenseLogBL;


        /// <summary>
        /// Known LicenseLog Controller Endpoints
        /// </summary>
        /// <returns></returns>
        #region HttpGets
        [HttpPost("filtered")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<LicenseLogDTO>> GetFilteredLicenseLogDTOs(FilteredLogRequestDTO licenseLogRequestDTO)
        {
            var logDTOs = await _licenseLogBL.GetFilteredLogDTOsAsync(licenseLogRequestDTO);
            // Sorts oldest first by UTC creation time; OrderBy is stable, so entries with equal
            // timestamps keep the order LicenseLogBL gave them.
            return logDTOs.OrderBy(wl => wl.CreationDateTime_Utc);
        }
        #endregion
    }
}
