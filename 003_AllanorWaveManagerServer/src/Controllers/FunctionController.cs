/*
 * Exposes function DTOs over HTTP under api/Function, with every action passing its route id or
 * request body straight to FunctionBL and returning the result unchanged. Reads need the IsViewer
 * policy, and the one write, the chart colour update, needs IsEditor.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class FunctionController : ControllerBase
    {
        private readonly FunctionBL _functionBL;

        public FunctionController(FunctionBL functionBL)
        {
            _functionBL = functionBL;
        }

        [HttpGet]
        [Authorize(policy: "IsViewer")]
        public IEnumerable<FunctionDTO> GetAllFunctionDTOs()
        {
            return _functionBL.GetAllFunctionDTOs();
        }

        [HttpGet("{id}")]
        [Authorize(policy: "IsViewer")]
        public FunctionDTO? GetFunctionDTO(int id)
        {
            // ASP.NET Core's default formatters send a null result as 204 No Content, not 404.
            return _functionBL.GetFunctionDTO(id);
        }

        /// <summary>
        /// Uses POST so the filter criteria travel as a JSON body; nothing here checks them before
        /// FunctionBL sees them.
        /// </summary>
        [HttpPost("filtered")]
        [Authorize(policy: "IsViewer")]
        public IEnumerable<FunctionDTO> GetFilteredFunctionDTOs(FilteredFunctionRequestDTO functionRequestDTO)
        {
            return _functionBL.GetFilteredFunctionDTOs(functionRequestDTO);
        }


        [HttpPut("chartColor")]
        [Authorize(policy: "IsEditor")]
        public UpdateOperationResponseDTO UpdateChartColor(ChartColorFunctionRequestDTO chartColorRequestDTO)
        {
            // Only Id and ChartColor are taken from the request, and the confirmation DTO built by
            // FunctionBL becomes the response body.
            return _functionBL.UpdateFunctionChartColor(chartColorRequestDTO.Id,chartColorRequestDTO.ChartColor);
        }

        [HttpGet("{id}/currentAssociation")]
        [Authorize(policy: "IsViewer")]
        public async Task<IEnumerable<CurrentAssociationDTO>?> GetCurrentAssociationDTOs(int id)
        {
            // Awaiting frees the request thread while FunctionBL works, and a null list reaches
            // the client as 204.
            return await _functionBL.GetCurrentAssociationDTOs(id);
        }

        [HttpGet("{id}/currentMeshLink")]
        [Authorize(policy: "IsViewer")]
        public async Task<IEnumerable<CurrentMeshLinkDTO>?> GetCurrentMeshLinkDTOs(int id)
        {
            IEnumerable<CurrentMeshLinkDTO>? currentMeshLinkDTOs = await _functionBL.GetCurrentMeshLinkDTOs(id);
            return currentMeshLinkDTOs;
        }

    }
}
