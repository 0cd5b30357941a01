/*
 * Serves filtered GNSS records over HTTP to callers who satisfy the "IsViewer" authorization
 * policy, passing the request's filter to ProductRecordBL and returning its result unchanged.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its "Controller" suffix, so the route
    /// becomes api/ProductRecord.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ProductRecordController
    {
        private readonly ProductRecordBL _productRecordBL;
        private readonly WirelessInterfaceRecordBL _wirelessInterfaceRecordBL;

        public ProductRecordController(ProductRecordBL productRecordBL, WirelessInterfaceRecordBL wirelessInterfaceRecordBL)
        {
            _productRecordBL = productRecordBL;
            _wirelessInterfaceRecordBL = wirelessInterfaceRecordBL;
        }


        [Authorize(Policy = "IsViewer")]
        [HttpPost("gnss/filtered")]
        public async Task<IEnumerable<GnssRecordDTO>> GetFilteredGnssRecordDTOsAsync(FilteredProductRecordRequestDTO filteredGnssRecordRequestDTO)
        {
            IEnumerable<GnssRecordDTO> gnssRecordsCSVText = await _productRecordBL.GetFilteredGnssRecordDTOsAsync(filteredGnssRecordRequestDTO);
            return gnssRecordsCSVText;
        }
    }
}
