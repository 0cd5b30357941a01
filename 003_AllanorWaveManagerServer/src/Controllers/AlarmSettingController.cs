/*
 * Serves alarm settings over HTTP under api/AlarmSetting through the injected AlarmSettingBL.
 * Reads need the IsViewer policy, and create, update, reset and delete need IsEditor. Single-item
 * reads return 404 when nothing matches, and update and delete responses carry the affected id.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class AlarmSettingController : ControllerBase
{
    private readonly AlarmSettingBL _alarmSettingBL;

    public AlarmSettingController (AlarmSettingBL alarmSettingBL)
    {
        _alarmSettingBL = alarmSettingBL;
    }

    [HttpGet]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<AlarmSettingDTO> GetAllAlarmSettingDTOs() => _alarmSettingBL.GetAllSettingDTOs();

    [HttpGet("{id}")]
    [Authorize(Policy = "IsViewer")]
    public IActionResult GetAlarmSettingDTO (int id)
    {
        // A null result from the Id filter becomes a 404 instead of a 200 with an empty body.
        AlarmSettingDTO? accountSettingDTO = _alarmSettingBL.GetFilteredSettingDTO (a => a.Id == id);
        return accountSettingDTO == null ? NotFound() : Ok(accountSettingDTO);
    }

    [HttpPost]
    [Authorize(Policy = "IsEditor")]
    public CreateOperationResponseDTO CreateAlarmSetting (AlarmSettingDTO alarmSettingDTO) => _alarmSettingBL.CreateSetting (alarmSettingDTO);

    [HttpPut]
    [Authorize(Policy = "IsEditor")]
    public UpdateOperationResponseDTO UpdateAlarmSetting (AlarmSettingDTO alarmSettingDTO)
    {
        UpdateOperationResponseDTO updateOperationResponseDTO = _alarmSettingBL.UpdateSetting (alarmSettingDTO);
        // ItemId is overwritten with the submitted DTO's id so the caller can match the response
        // to its request.
        updateOperationResponseDTO.ItemId = alarmSettingDTO.Id.ToString();
        return updateOperationResponseDTO;
    }

    /// <summary>
    /// This action answers DELETE api/AlarmSetting/reset, because the literal segment takes routing
    /// precedence over the {id} route below.
    /// </summary>
    [HttpDelete ("reset")]
    [Authorize(Policy = "IsEditor")]
    public ResetOperationResponseDTO ResetAlarmSettings() => _alarmSettingBL.ResetSettings();

    [HttpDelete]
    [Authorize(Policy = "IsEditor")]
    public DeleteMultipleOperationResponseDTO DeleteAllAlarmSettings() => _alarmSettingBL.DeleteAllSettings();

    [HttpDelete ("{id}")]
    [Authorize(Policy = "IsEditor")]
    public DeleteOperationResponseDTO DeleteAlarmSetting (int id)
    {
        DeleteOperationResponseDTO deleteOperationResponseDTO = _alarmSettingBL.DeleteFilteredSetting (alarmSetting => alarmSetting.Id == id);
        // The ItemId is set from the route value unconditionally, for example "12" for DELETE
        // api/AlarmSetting/12, even when no setting matched.
        deleteOperationResponseDTO.ItemId = id.ToString();
        return deleteOperationResponseDTO;
    }
}
