/*
 * Serves function record DTOs under api/FunctionRecord to callers holding the IsViewer policy, and
 * hands each request straight to FunctionRecordBL. Single and list reads use GET. The two filtered
 * queries take their criteria as a POST body and return series DTOs instead of plain lists.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class FunctionRecordController : ControllerBase
    {
        private readonly FunctionRecordBL _functionRecordBL;

        public FunctionRecordController(FunctionRecordBL functionRecordBL)
        {
            _functionRecordBL = functionRecordBL;
        }

        [HttpGet]
        [Authorize(policy: "IsViewer")]
        public IEnumerable<FunctionRecordDTO> GetAllFunctionRecordDTOs()
        {
            return _functionRecordBL.GetAllFunctionRecordDTOs();
        }

        [HttpGet("{id}")]
        [Authorize(policy: "IsViewer")]
        public FunctionRecordDTO? GetFunctionRecordDTO(int id)
        {
            return _functionRecordBL.GetFunctionRecordDTO(id);
        }

        [HttpPost("filtered")]
        [Authorize(policy: "IsViewer")]
        public FunctionRecordSerieDTO GetFilteredFunctionRecordDTOs(FilteredFunctionRecordRequestDTO functionRecordRequestDTO)
        {
            return _functionRecordBL.GetFilteredFunctionRecordDTOs(functionRecordRequestDTO);
        }

        /// <summary>
        /// Takes one request that carries several filters and returns all their series in one
        /// response. [FromBody] states what ApiController would infer for this complex type anyway.
        /// </summary>
        [HttpPost("filtered/multiple")]
        [Authorize(policy: "IsViewer")]
        public MultipleFunctionRecordSerieDTO GetRssiHistory([FromBody] MultipleFilteredFunctionRecordRequestDTO dto)
        {
            return _functionRecordBL.GetMultipleFunctionRecordSerieDTOs(dto);
        }
    }
}
