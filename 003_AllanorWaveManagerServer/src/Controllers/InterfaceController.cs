/*
 * Exposes interface records over HTTP under api/Interface, handing each request straight to the
 * injected InterfaceBL with no logic of its own. Reads need the IsViewer policy and every write
 * needs IsEditor. Single-item writes all go through UpdateInterfaceStatus with a third argument of
 * true. The two bulk routes share UpdateMultipleInterfaceStatus and differ only in the boolean
 * they pass.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route ("api/[controller]")]
    [ApiController]
    public class InterfaceController : ControllerBase
    {
        private readonly Server.Services.BusinessLogicServices.InterfaceBL _interfaceBL;

        public InterfaceController(Server.Services.BusinessLogicServices.InterfaceBL interfaceBL)
        {
            _interfaceBL = interfaceBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<InterfaceDTO> GetAllInterfaceDTOs()
        {
            return _interfaceBL.GetAllUpInterfaceDTOs();
        }
        [HttpGet ("{id}")]
        [Authorize(Policy = "IsViewer")]
        public InterfaceDTO GetInterfaceDTO(int id)
        {
            return _interfaceBL.GetUpInterfaceDTO(id);
        }

        [HttpPut]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateInterface(InterfaceDTO interfaceDTO)
        {
            // Only Id and IsEnabled are read from the body, so any other field of the DTO is
            // ignored and a PUT here can change nothing but the enabled flag.
            return _interfaceBL.UpdateInterfaceStatus(interfaceDTO.Id, interfaceDTO.IsEnabled, true);
        }

        [HttpPut ("enable/{id}")]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO EnableInterface(int id)
        {
            return _interfaceBL.UpdateInterfaceStatus(id, true, true);
        }

        /// <summary>
        /// Routing ranks the literal segment multiple above the {id} parameter, so enable/multiple
        /// reaches this action rather than EnableInterface; the same holds for disable/multiple
        /// below.
        /// </summary>
        [HttpPut ("enable/multiple")]
        [Authorize(Policy = "IsEditor")]
        public UpdateMultipleOperationResponseDTO EnableMultipleInterfaces(MultipleItemRequestDTO multipleInterfaceRequestDTO)
        {
            return _interfaceBL.UpdateMultipleInterfaceStatus(multipleInterfaceRequestDTO, true);
        }

        [HttpPut ("disable/{id}")]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO DisableInterface(int id)
        {
            return _interfaceBL.UpdateInterfaceStatus(id, false, true);
        }

        [HttpPut ("disable/multiple")]
        [Authorize(Policy = "IsEditor")]
        public UpdateMultipleOperationResponseDTO DisableMultipleInterfaces(MultipleItemRequestDTO multipleInterfaceRequestDTO)
        {
            return _interfaceBL.UpdateMultipleInterfaceStatus(multipleInterfaceRequestDTO, false);
        }
    }
}
