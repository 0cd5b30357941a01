/*
 * Exposes license endpoints that pass each request straight to LicenseBL and return its result.
 * The controller itself adds only route matching, policy checks and, for writes, the caller's
 * name. Reads need the IsViewer policy, activation needs IsEditor, and replacing a license needs
 * IsAdministrator. The only logic of its own is turning a missing license into a 404.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LicenseController(LicenseBL licenseBL) : ControllerBase
    {
        // Fields
        private readonly LicenseBL _licenseBL = licenseBL;
        private const long MAX_UPLOAD_File_MB = 100 * 1024 * 1024; // 100MB


        /// <summary>
        /// Known License Controller Endpoints
        /// </summary>
        /// <returns></returns>
        #region HttpGets
        [HttpGet("UniqueMachineId")]
        [Authorize(Policy = "IsViewer")]
        public async Task<CreateOperationResponseDTO> GetUniqueMachineId()
        {
            return await _licenseBL.GetUniqueMachineIdAsync();
        }


        [HttpGet()]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ActivatedLicenseDTO> GetAllLicenseDTOs()
        {
            return _licenseBL.GetAllActivatedLicenseDTOs();
        }


        /// <summary>
        /// ASP.NET Core routing prefers literal segments such as multiple, CurrentStatus and
        /// UniqueMachineId over this template, so GET api/License/multiple never reaches this
        /// action with id "multiple".
        /// </summary>
        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetLicenseDTO(String id)
        {
            ActivatedLicenseDTO? licenseDTO = _licenseBL.GetActivatedLicenseDTO(id);

            // A null from LicenseBL means no activated license has that id, and the caller gets
            // 404 with no body; otherwise the caller gets 200 with the DTO.
            if (licenseDTO == null)
            {
                return NotFound();
            }

            return Ok(licenseDTO);
        }


        /// <summary>
        /// [FromQuery] fills the request DTO's properties from query string keys rather than from a
        /// request body.
        /// </summary>
        [HttpGet("multiple")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ActivatedLicenseDTO> GetMultipleLicenseDTOs([FromQuery] Shared.DTO.Multiple.MultipleItemRequestDTO multipleLicenseRequestDTO)
        {
            return _licenseBL.GetMultipleActivatedLicenseDTOs(multipleLicenseRequestDTO);
        }


        [HttpGet("CurrentStatus")]
        [Authorize(Policy = "IsViewer")]
        public async Task<LicenseStatusDTO> GetCurrentLicenseStatusDTOAsync()
        {
            // Get License Status DTO
            LicenseStatusDTO licenseStatusDTO = await _licenseBL.GetCurrentLicenseStatusDTOAsync();

            //  Result
            return licenseStatusDTO;
        }
        #endregion


        /// <summary>
        /// Other License Controller Endpoints
        /// </summary>
        /// <returns></returns>
        #region HttpPosts and HttpPuts
        [HttpPost("Activate")]
        [Authorize(Policy = "IsEditor")]
        public async Task<CreateOperationResponseDTO> ActivateLicenseAsync([FromBody] String licenseData)
        {
            // Get Service User from Request
            String? serviceUser = Convert.ToString(User.FindFirstValue(System.Security.Claims.ClaimTypes.Name));

            // FindFirstValue returns null when the user has no Name claim, and that null is passed
            // on unchanged as the service user.
            return await _licenseBL.ActivateLicenseAsync(licenseData, serviceUser);
        }


        [HttpPut()]
        [Authorize(Policy = "IsAdministrator")]
        public async Task<UpdateOperationResponseDTO> UpdateLicense([FromBody] String licenseData)
        {
            // Get Service User from Request
            String? serviceUser = Convert.ToString(User.FindFirstValue(System.Security.Claims.ClaimTypes.Name));

            // Follows the same flow as activation, but the posted license text replaces the
            // current license, so this action needs the stricter IsAdministrator policy.
            return await _licenseBL.UpdateLicenseAsync(licenseData, serviceUser);
        }
        #endregion
    }
}
