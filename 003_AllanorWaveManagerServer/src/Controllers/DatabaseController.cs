/*
 * Exposes one endpoint, POST api/Database/reset, restricted to the IsAdministrator policy. It
 * passes the request DTO from the body to DatabaseBL and returns the reset confirmation once the
 * asynchronous reset task completes.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Database;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DatabaseController : ControllerBase
    {
        private readonly DatabaseBL _databaseBL;

        public DatabaseController(DatabaseBL databaseBL)
        {
            _databaseBL = databaseBL;
        }

        [HttpPost("reset")]
        [Authorize(Policy = "IsAdministrator")]
        public async Task<ResetOperationResponseDTO> ResetDatabaseAsync(ResetDatabaseRequestDTO resetDatabaseRequestDTO)
        {
            return await _databaseBL.ResetDatabaseAsync(resetDatabaseRequestDTO);
        }
    }
}
