/*
 * Serves groups and their assignments over HTTP by handing every action to GroupBL. It covers
 * group listing, lookup, creation and update, assignment reads and updates, deployment scheduling
 * across several groups, reset and deletion. Reads require the IsViewer policy and changes require
 * IsEditor, and lookups by id return 404 when the business layer finds nothing.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Notifications;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class GroupController(GroupBL groupBL) : ControllerBase
{
    private readonly GroupBL _groupBL = groupBL;

    #region Group

    [HttpGet]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<GroupDTO> GetAllGroupDTOs()
    {
        return _groupBL.GetAllGroupDTOs();
    }

    [HttpGet("{id}")]
    [Authorize(Policy = "IsViewer")]
    public IActionResult GetGroupDTO(int id)
    {
        GroupDTO? groupDTO = _groupBL.GetGroupDTO(id);

        if (groupDTO == null)
        {
            return NotFound();
        }

        return Ok(groupDTO);
    }

    [HttpPost]
    [Authorize(Policy = "IsEditor")]
    public CreateOperationResponseDTO CreateGroup(GroupDTO groupDTO)
    {
        return _groupBL.CreateGroup(groupDTO);
    }

    [HttpPut]
    [Authorize(Policy = "IsEditor")]
    public UpdateOperationResponseDTO UpdateGroup(GroupDTO groupDTO)
    {
        return _groupBL.UpdateGroup(groupDTO);
    }

    #endregion Group

    #region Group Assignment

    [HttpGet("Assignment")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<GroupAssignmentDTO> GetAllGroupAssignmentDTOs()
    {
        return _groupBL.GetAllGroupAssignmentDTOs();
    }

    /// <summary>
    /// Binds the route {id} to a string parameter with a different name, so assignment ids are not
    /// limited to integers the way group ids are.
    /// </summary>
    [HttpGet("Assignment/{id}")]
    [Authorize(Policy = "IsViewer")]
    public IActionResult GetGroupAssignmentDTO([FromRoute(Name = "id")] string groupAssignmentId)
    {
        GroupAssignmentDTO? groupAssignmentDTO = _groupBL.GetGroupAssignmentDTO(groupAssignmentId);

        if (groupAssignmentDTO == null)
        {
            return NotFound();
        }

        return Ok(groupAssignmentDTO);
    }

    [HttpPut("Assignment")]
    [Authorize(Policy = "IsEditor")]
    public UpdateOperationResponseDTO UpdateGroupAssignments(GroupAssignmentUpdateRequestDTO request)
    {
        return _groupBL.UpdateGroupAssignments(request);
    }

    [HttpPut("Assignment/Deployment")]
    [Authorize(Policy = "IsEditor")]
    public UpdateMultipleOperationResponseDTO ScheduleMultipleGroupDeployments(MultipleGroupDeploymentUpdateRequestDTO request)
    {
        // One request schedules deployments for several groups, and the result is a
        // multiple-update response rather than a single one.
        return _groupBL.ScheduleMultipleGroupDeployments(request);
    }


    #endregion Group Assignment

    #region Group Reset

    /// <summary>
    /// Calls GroupBL.ResetGroups; the literal "reset" segment outranks {id}, so DELETE
    /// api/Group/reset lands here.
    /// </summary>
    [HttpDelete("reset")]
    [Authorize(Policy = "IsEditor")]
    public ResetOperationResponseDTO ResetAlarmSettings()
    {
        return _groupBL.ResetGroups();
    }

    #endregion Group Reset

    #region Group Deletion

    [HttpDelete]
    [Authorize(Policy = "IsEditor")]
    public DeleteMultipleOperationResponseDTO DeleteAllGroups()
    {
        return _groupBL.DeleteAllGroups();
    }

    /// <summary>
    /// An id with no matching group is not turned into NotFound here; the outcome is reported only
    /// through the returned DeleteOperationResponseDTO.
    /// </summary>
    [HttpDelete("{id}")]
    [Authorize(Policy = "IsEditor")]
    public DeleteOperationResponseDTO DeleteGroup(int id)
    {
        return _groupBL.DeleteGroup(id, true);
    }

    /// <summary>
    /// Deletes the groups listed in the query-string MultipleItemRequestDTO; the literal "multiple"
    /// route is matched ahead of {id}.
    /// </summary>
    [HttpDelete("multiple")]
    [Authorize(Policy = "IsEditor")]
    public DeleteMultipleOperationResponseDTO DeleteMultipleNotifications([FromQuery] MultipleItemRequestDTO multipleGroupRequestDTO)
    {
        return _groupBL.DeleteMultipleGroups(multipleGroupRequestDTO);
    }

    #endregion Group Deletion

}
