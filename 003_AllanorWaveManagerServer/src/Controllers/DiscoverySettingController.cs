/*
 * Serves discovery settings over HTTP by handing every action to DiscoverySettingBL; reads require
 * the IsViewer policy and changes require IsEditor. Lookups and deletes by id are expressed as
 * predicates on the setting's Id, so the business layer decides how to query. Update and delete
 * responses are stamped with the affected id before they are returned, so a caller can tell which
 * item a response refers to.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class DiscoverySettingController(DiscoverySettingBL discoverySettingBL, ISignalRHandlerService signalR) : ControllerBase
{
    private readonly DiscoverySettingBL _discoverySettingBL = discoverySettingBL;
    private readonly ISignalRHandlerService _signalR = signalR;

    [HttpGet]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<DiscoverySettingDTO> GetAllDiscoverySettingDTOs()
    {
        return _discoverySettingBL.GetAllSettingDTOs();
    }

    [HttpGet("{id}")]
    [Authorize(Policy = "IsViewer")]
    public IActionResult GetDiscoverySettingDTO(int id)
    {
        // The predicate yields null when no setting has this id, and that null becomes a 404 below
        // rather than an empty 200.
        DiscoverySettingDTO? discoverySettingDTO = _discoverySettingBL.GetFilteredSettingDTO(ds => ds.Id == id);

        if (discoverySettingDTO == null)
        {
            return NotFound();
        }

        return Ok(discoverySettingDTO);
    }

    [HttpGet("current")]
    [Authorize(Policy = "IsViewer")]
    public DiscoverySettingDTO GetCurrentDiscoverySettingDTO()
    {
        return _discoverySettingBL.GetCurrentSettingDTO();
    }

    [HttpPost]
    [Authorize(Policy = "IsEditor")]
    public CreateOperationResponseDTO CreateDiscoverySetting(DiscoverySettingDTO discoverySettingDTO)
    {
        return _discoverySettingBL.CreateSetting(discoverySettingDTO);
    }

    [HttpPut]
    [Authorize(Policy = "IsEditor")]
    public UpdateOperationResponseDTO UpdateDiscoverySetting(DiscoverySettingDTO discoverySettingDTO)
    {
        UpdateOperationResponseDTO updateResponse = _discoverySettingBL.UpdateSetting(discoverySettingDTO);
        // The item id is copied from the request DTO after the business call, replacing whatever
        // ItemId the business layer set; updating setting 7, for example, always answers with
        // ItemId "7".
        updateResponse.ItemId = discoverySettingDTO.Id.ToString();
        return updateResponse;
    }

    /// <summary>
    /// The literal "reset" segment outranks the {id} template in route matching, so DELETE
    /// api/DiscoverySetting/reset reaches this action and not DeleteDiscoverySetting.
    /// </summary>
    [HttpDelete("reset")]
    [Authorize(Policy = "IsEditor")]
    public ResetOperationResponseDTO ResetDiscoverySettings()
    {
        return _discoverySettingBL.ResetSettings();
    }

    [HttpDelete]
    [Authorize(Policy = "IsEditor")]
    public DeleteMultipleOperationResponseDTO DeleteAllDiscoverySettings()
    {
        return _discoverySettingBL.DeleteAllSettings();
    }

    [HttpDelete("{id}")]
    [Authorize(Policy = "IsEditor")]
    public DeleteOperationResponseDTO DeleteDiscoverySetting(int id)
    {
        DeleteOperationResponseDTO responseDTO = _discoverySettingBL.DeleteFilteredSetting(discoverySetting => discoverySetting.Id == id);
        // Echoes the route id into the response unconditionally, so the caller can match the
        // answer to its request whether or not anything was deleted.
        responseDTO.ItemId = id.ToString();
        return responseDTO;
    }
}
