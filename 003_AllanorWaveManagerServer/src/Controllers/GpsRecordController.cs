/*
 * Serves GPS record DTOs under api/GpsRecord to callers with the IsViewer policy, and each action
 * hands its id or filter straight to GpsRecordBL. Unlike the function record filter, the filtered
 * query here returns a flat list rather than a series DTO.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class GpsRecordController: ControllerBase
    {
        private readonly GpsRecordBL _gpsRecordBL;

        public GpsRecordController(GpsRecordBL gpsRecordBL)
        {
            _gpsRecordBL = gpsRecordBL;
        }

        [HttpGet]
        [Authorize(policy: "IsViewer")]
        public IEnumerable<GpsRecordDTO> GetAllGpsRecordDTOs()
        {
            return _gpsRecordBL.GetAllGpsRecordDTOs();
        }

        [HttpGet("{id}")]
        [Authorize(policy: "IsViewer")]
        public GpsRecordDTO? GetGpsRecordDTO(int id)
        {
            return _gpsRecordBL.GetGpsRecordDTO(id);
        }

        /// <summary>
        /// The filter arrives as a JSON body, which [ApiController] binds without an explicit
        /// [FromBody].
        /// </summary>
        [HttpPost("filtered")]
        [Authorize(policy: "IsViewer")]
        public IEnumerable<GpsRecordDTO> GetFilteredGpsRecordDTOs(FilteredGpsRecordRequestDTO gpsRecordRequestDTO)
        {
            return _gpsRecordBL.GetFilteredGpsRecordDTOs(gpsRecordRequestDTO);
        }

    }
}
