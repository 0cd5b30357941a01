using AutoMapper;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using System.Linq.Expressions;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.AlarmServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.NotificationServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DeploymentServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Business logic for groups and their assignments. Every method that changes data ends by
    /// calling HandleGroupChanges so that dependent services and other processes see the new state;
    /// batch methods call it once for the whole batch, not once per item.
    /// </summary>
    public class GroupBL : BaseWmServerBL
    {
        //*************************Service********************************//
        private readonly IOperationalRepository _repository;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        private readonly IAlarmServiceInterface _alarmServiceInterface;
        private readonly INotificationServiceInterface _notificationServiceInterface;
        private readonly IDeploymentServiceInterface _deploymentServiceInterface;

        //*************************Constructors********************************//
        public GroupBL(ApplicationContext applicationContext, IMapper mapper, ILogger<GroupBL> logger, IStringLocalizer<GroupBL> localize, IOperationalRepository repository, 
            IInterServiceSignalClient interServiceSignalClient, IAlarmServiceInterface alarmServiceInterface, INotificationServiceInterface notificationServiceInterface,
            IDeploymentServiceInterface deploymentServiceInterface)
            : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
            _alarmServiceInterface = alarmServiceInterface;
            _notificationServiceInterface = notificationServiceInterface;
            _deploymentServiceInterface = deploymentServiceInterface;
        }

        /// <summary>
        /// Handles group changes, notifying services that rely on group changes to operate and then
        /// sending the correct signals throughout the services.
        /// </summary>
        public void HandleGroupChanges()
        {
            // Local alarm, notification and deployment handling runs first with the current
            // context. The three signals below are sent only after it.
            _alarmServiceInterface.HandleAlarmSettingChanges(_applicationContext);
            _notificationServiceInterface.HandleNotificationChanges(_applicationContext);
            _deploymentServiceInterface.HandleDeploymentChanges(_applicationContext);

            // The signals carry no data beyond their id and the client id. Receivers must reload
            // what they need.
            var groupUpdatedInterServiceSignal = new GroupUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage
            {
                Id = groupUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(groupUpdatedInterServiceSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId
            });

            var alarmSettingUpdatedInterServiceSignal = new AlarmSettingUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage
            {
                Id = alarmSettingUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(alarmSettingUpdatedInterServiceSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId
            });

            var notificationUpdatedInterServiceSignal = new NotificationUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage
            {
                Id = notificationUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(notificationUpdatedInterServiceSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId
            });
        }

        #region Group

        /// <summary>
        /// Gets all group DTOs, including related data for firmware and reference configuration
        /// templates if these are defined for the group.
        /// </summary>
        /// <returns>The collection of <see cref="GroupDTO"/>s.</returns>
        public IEnumerable<GroupDTO> GetAllGroupDTOs()
        {
            // We include the group firmware and the reference configuration template to have
            // the informations directly inside the group DTO.
            IEnumerable<Group> groups = _repository.IncludeGetAll<Group>(
                q => q.Include(g => g.Firmware!),
                q => q.Include(g => g.ReferenceConfigurationTemplate!));

            // Select is lazy: each group is mapped only when the result is enumerated.
            return groups.Select(GetMappedGroupDTO);
        }

        /// <summary>
        /// Gets a group DTO by its ID, including related data for firmware and reference
        /// configuration template if these are defined for the group.
        /// </summary>
        /// <returns>The <see cref="GroupDTO"/>.</returns>
        public GroupDTO GetGroupDTO(int id)
        {
            // We include the group firmware and the reference configuration template to have
            // the informations directly inside the group DTO.
            Group? group = _repository.IncludeGetById<Group>(
                    id, 
                    q => q.Include(g => g.Firmware!),
                    q => q.Include(g => g.ReferenceConfigurationTemplate!));

            if (group == null)
                return null!;

            return GetMappedGroupDTO(group);
        }

        /// <summary>
        /// Creates a group DTO (including related information with firmware and reference
        /// configuration templates) from a group model.
        /// </summary>
        /// <param name="group">The group model.</param>
        /// <returns>The group DTO.</returns>
        public GroupDTO GetMappedGroupDTO(Group group)
        {
            // The names are filled only when Firmware or ReferenceConfigurationTemplate was
            // loaded. Otherwise they stay null, even if the group has those IDs.
            GroupDTO groupDTO = _mapper.Map<GroupDTO>(group);
            // If loaded, we set the group firmware name and reference configuration template name inside the group DTO to send it to the client
            groupDTO.FirmwareName = group.Firmware?.Name;
            groupDTO.ReferenceConfigurationTemplateName = group.ReferenceConfigurationTemplate?.Name;
            return groupDTO;
        }

        /// <summary>
        /// Creates a group.
        /// </summary>
        /// <param name="groupDTO">The group DTO containing the group information.</param>
        /// <returns>The <see cref="CreateOperationResponseDTO"/> specifying if creation was successful and the informations related to this creation.</returns>
        public CreateOperationResponseDTO CreateGroup(GroupDTO groupDTO)
        {
            try
            {
                // Creation of the new model from the DTO
                Group newGroup = _mapper.Map<Group>(groupDTO);
                Group createdGroup = _repository.Insert(newGroup);

                HandleGroupChanges();

                // The new ID is passed as the second argument; the item ID is left empty because
                // it did not exist before the insert.
                return CreateOperationResponseDTO.GetSuccessResponse(string.Empty, createdGroup.Id.ToString());
            }
            catch (Exception ex)
            {
                // The exception message is returned to the client as is, and no notification is
                // sent.
                return CreateOperationResponseDTO.GetErrorResponse(string.Empty, ex.Message);
            }
        }

        /// <summary>
        /// Updates an existing group.
        /// </summary>
        /// <param name="newGroupData">The new group data to update.</param>
        /// <returns>The <see cref="UpdateOperationResponseDTO"/> specifying if update was successful and the informations related to this update.</returns>
        public UpdateOperationResponseDTO UpdateGroup(GroupDTO newGroupData)
        {
            try
            {
                // This existing row is read only to detect firmware or template changes. The
                // update itself maps a new Group from the DTO.
                Group? actualGroupData = _repository.GetById<Group>(newGroupData.Id);
                if (actualGroupData == null)
                {
                    return UpdateOperationResponseDTO.GetErrorResponse(
                        newGroupData.Id.ToString(),
                        _localize["Group not found"]);
                }

                // The group update is queued first, and the assignment updates may be added after
                // it. PerformAtomicOperations runs the whole list as one unit, so the group row
                // and its assignments' deployment states change together or not at all.
                List<Action<WmDbContext>> atomicOperations = new List<Action<WmDbContext>>()
                {
                    dbContext => _repository.PerformAtomicUpdatePart(dbContext, _mapper.Map<Group>(newGroupData))
                };

                // Both IDs are nullable. Going from null to a value, or from a value to null,
                // counts as a change.
                bool firmwareHasChanged = actualGroupData.FirmwareId != newGroupData.FirmwareId;
                bool referenceConfigurationTemplateHasChanged = actualGroupData.ReferenceConfigurationTemplateId != newGroupData.ReferenceConfigurationTemplateId;

                // Need to recalculate group assignments deployment state now that the group has
                // new firmware or reference configuration template (template only used without
                // customizations)
                if (firmwareHasChanged || referenceConfigurationTemplateHasChanged)
                {
                    List<GroupAssignment> groupAssignments = _repository.Where<GroupAssignment>(x => x.GroupId == newGroupData.Id);

                    // With no assignments, only the group update is run.
                    if (groupAssignments.Count > 0)
                    {
                        // Firmware and template are loaded once, outside the loop, because every
                        // assignment of the group shares them.
                        Firmware? firmware = newGroupData.FirmwareId is null ? null : _repository.GetById<Firmware>(newGroupData.FirmwareId.Value);
                        ReferenceConfigurationTemplate? referenceConfigurationTemplate = newGroupData.ReferenceConfigurationTemplateId is null ? null : _repository.GetById<ReferenceConfigurationTemplate>(newGroupData.ReferenceConfigurationTemplateId.Value);

                        foreach (var groupAssignment in groupAssignments)
                        {
                            // We remove customization if the template has changed
                            if (referenceConfigurationTemplateHasChanged)
                            {
                                // Remove customizations for the deployment data as they are not applicable anymore
                                groupAssignment.CustomizationData = null;
                                groupAssignment.CustomizationVersion = null;
                            }

                            string? firmwareVersion = firmware?.Version;
                            // The expected configuration hash combines the template hash, its
                            // customizable data and the assignment's customization data, each
                            // serialized to JSON. For an assignment cleared just above, the
                            // customization part is the serialized null, so the result differs
                            // from a hash built with customizations. With no template, the
                            // expected hash is null, and it matches only an assignment whose last
                            // deployed hash is also null.
                            string? customizedConfigurationHash = referenceConfigurationTemplate == null ? null : HashTools.ComputeCustomizedTemplateHash(referenceConfigurationTemplate.Hash, JsonSerializer.Serialize(referenceConfigurationTemplate.CustomizableData), JsonSerializer.Serialize(groupAssignment.CustomizationData));

                            // The state is recalculated both ways. An assignment can go back to
                            // UpToDate when the new firmware and configuration equal what was last
                            // deployed, for example after a change is reverted. A null firmware
                            // compared with a deployed version counts as a difference.
                            bool needsDeployment = firmwareVersion != groupAssignment.LastDeployedFirmwareVersion || customizedConfigurationHash != groupAssignment.LastDeployedCustomizedConfigurationHash;
                            groupAssignment.DeploymentState = needsDeployment ? EDeploymentState.Drifted : EDeploymentState.UpToDate;
                        }

                        atomicOperations.Add(
                            dbContext => _repository.PerformAtomicRangeUpdatePart(dbContext, groupAssignments));
                    }
                }

                // On failure, no service is notified and the change is reported as not done.
                bool isUpdated = _repository.PerformAtomicOperations(atomicOperations);
                if (!isUpdated)
                {
                    return UpdateOperationResponseDTO.GetErrorResponse(
                        newGroupData.Id.ToString(),
                        _localize["Failed to update group"]);
                }

                HandleGroupChanges();

                return UpdateOperationResponseDTO.GetSuccessResponse(newGroupData.Id.ToString());
            }
            catch (Exception ex)
            {
                return UpdateOperationResponseDTO.GetErrorResponse(newGroupData.Id.ToString(), ex.Message);
            }
        }
        #endregion
        #region GroupAssignment
        /// <summary>
        /// Gets all group assignments DTO.
        /// </summary>
        /// <returns>The collection of <see cref="GroupAssignmentDTO"/>s.</returns>
        public IEnumerable<GroupAssignmentDTO> GetAllGroupAssignmentDTOs()
        {
            // Mapping is deferred until the result is enumerated.
            return _repository.GetAll<GroupAssignment>().Select(ga =>
            {
                return _mapper.Map<GroupAssignmentDTO>(ga);
            });
        }

        /// <summary>
        /// Gets a group assignment DTO by its ID.
        /// </summary>
        /// <returns>The <see cref="GroupAssignmentDTO"/>.</returns>
        public GroupAssignmentDTO GetGroupAssignmentDTO(string id)
        {
            GroupAssignment groupAssignment = _repository.GetById<GroupAssignment>(id);
            return _mapper.Map<GroupAssignmentDTO>(groupAssignment);
        }

        /// <summary>
        /// Updates group assignments for a group, including checking for duplication across other group assignments.
        /// </summary>
        /// <returns>The <see cref="UpdateOperationResponseDTO"/> specifying if the update was successful or not and the error message if it failed.</returns>
        public UpdateOperationResponseDTO UpdateGroupAssignments(GroupAssignmentUpdateRequestDTO request)
        {
            UpdateOperationResponseDTO response = new UpdateOperationResponseDTO();

            try
            {
                // ItemId is set first so that every error response, including ones from the catch
                // block, names the group.
                response.ItemId = request.GroupId.ToString();

                if (request.GroupAssignments == null)
                {
                    response.IsUpdated = false;
                    response.ErrorMessage = _localize["Group assignments collection is null."];
                    return response;
                }

                // Normalize provided list (remove duplicates including clients assigned twice for example)
                var incomingAssignments = request.GroupAssignments
                    .Where(ga => !string.IsNullOrWhiteSpace(ga.Id))
                    .GroupBy(ga => ga.Id)
                    .Select(ga => ga.Last())
                    .ToList();

                // Load group and must check it really exists!
                var group = _repository.IncludeGetById<Group>(
                    request.GroupId,
                    q => q.Include(g => g.Firmware!),
                    q => q.Include(g => g.ReferenceConfigurationTemplate!));

                // The group's firmware and template are loaded but not used below; the load also
                // confirms that the group exists.
                if (group == null)
                {
                    response.IsUpdated = false;
                    response.ErrorMessage = _localize["Group not found!"];
                    return response;
                }

                // Load existing assignements
                var existingAssigments = _repository.Where<GroupAssignment>(ga => ga.GroupId == request.GroupId).ToList();
                
                // The incoming list was already made unique by Id, so ToDictionary cannot meet a
                // duplicate key there. A duplicate Id among existing rows would throw, and the
                // catch block would turn that into an error response.
                var incomingByTarget = incomingAssignments.ToDictionary(ga => ga.Id);
                var existingByTarget = existingAssigments.ToDictionary(ga => ga.Id);

                // Computes what must be removed : existing, but not existing anymore in request
                var assignmentsToRemove = existingAssigments.Where(ga => !incomingByTarget.ContainsKey(ga.Id)).ToList();

                // Computes what we must add : not existing: add
                DateTime now = DateTime.UtcNow;
                // Targets already assigned to this group are kept as they are; their deployment
                // state and customizations are not reset. Only new targets start in
                // NeedDeployment.
                var assignmentsToAdd = incomingAssignments.Where(incoming => !existingByTarget.ContainsKey(incoming.Id))
                             .Select(incoming =>
                             {
                                 var newAssignment = new GroupAssignment
                                 {
                                     Id = incoming.Id,
                                     GroupId = request.GroupId,
                                     CustomizationVersion = string.Empty,
                                     CustomizationData = null,
                                     DeploymentState = EDeploymentState.Drifted,
                                     ScheduledDeploymentDateTime_Utc = null,
                                     AssignmentDateTime_Utc = now
                                 };
                                 // Only Product and PendingProduct set a foreign key. Any other
                                 // target type leaves both null, so it is also left out of the
                                 // duplicate check below.
                                 switch (incoming.TargetType)
                                 {
                                     case EGroupAssignmentTargetType.Product:
                                         newAssignment.ProductId = incoming.Id;
                                         break;
                                     case EGroupAssignmentTargetType.PendingProduct:
                                         newAssignment.PendingProductId = incoming.Id;
                                         break;
                                 }
                                 return newAssignment;
                             })
                             .ToList();

                // Verification for duplication (avoid fk duplicated constraints on insertion)
                var productIdsToAdd = assignmentsToAdd.Where(x => !string.IsNullOrWhiteSpace(x.ProductId)).Select(x => x.ProductId).ToHashSet();
                var pendingProductIdsToAdd = assignmentsToAdd.Where(x => !string.IsNullOrWhiteSpace(x.PendingProductId)).Select(x => x.PendingProductId).ToHashSet();

                // The database is queried only when there is something to add. A request that only
                // removes targets skips the check.
                if (productIdsToAdd.Any() || pendingProductIdsToAdd.Any())
                {
                    // Only other groups are checked. Rows of this group with the same target are
                    // existing ones and were filtered out of the additions.
                    var duplicated = _repository.Any<GroupAssignment>(ga => 
                        ga.GroupId != request.GroupId && 
                        ((ga.ProductId != null && productIdsToAdd.Contains(ga.ProductId)) ||
                        (ga.PendingProductId != null && pendingProductIdsToAdd.Contains(ga.PendingProductId))));

                    if (duplicated)
                    {
                        response.IsUpdated = false;
                        response.ErrorMessage = _localize["Some targets are already assigned to another group."];
                        return response;
                    }
                }

                // Atomic operations
                var atomicOperations = new List<Action<WmDbContext>>();

                // Removals are queued before insertions. An empty list adds no step.
                if (assignmentsToRemove.Any())
                    atomicOperations.Add(dbContext => _repository.PerformAtomicRangeDeletionPart(dbContext, assignmentsToRemove));

                if (assignmentsToAdd.Any())
                    atomicOperations.Add(dbContext => _repository.PerformAtomicRangeInsertionPart(dbContext, assignmentsToAdd));

                // Apply updates
                if (atomicOperations.Any())
                {
                    // When nothing is added or removed, no atomic operation runs, but
                    // HandleGroupChanges still runs and the call reports success.
                    bool success = _repository.PerformAtomicOperations(atomicOperations);

                    if (!success)
                    {
                        response.IsUpdated = false;
                        response.ErrorMessage = _localize["Failed to update group assignments using atomic operation"];
                        return response;
                    }
                }

                HandleGroupChanges();
                response.IsUpdated = true;
            }
            catch (Exception ex)
            {
                response.IsUpdated = false;
                response.ErrorMessage = ex.Message;
            }

            return response;
        }

        #region ScheduleDeployment
        /// <summary>
        /// Schedules deployments for multiple group assignments (customization or firmware deployment)
        /// </summary>
        /// <returns>The UpdateMultipleOperationResponseDTO object to confirm which schedulings were successful and the error messages of those that failed.</returns>
        public UpdateMultipleOperationResponseDTO ScheduleMultipleGroupDeployments(MultipleGroupDeploymentUpdateRequestDTO request)
        {
            // alert is false for each item, so the batch broadcasts once, in
            // ExecuteMultipleUpdateOperations. Five assignments give five responses and one round
            // of notifications.
            return ExecuteMultipleUpdateOperations(request.DeploymentDatas, id => ScheduleDeployment(id, request.ScheduledDeploymentDateTime_Utc, false));
        }

        /// <summary>
        /// Runs the operation for each item and broadcasts once. Each item is saved separately, so
        /// a batch can partly succeed.
        /// </summary>
        private UpdateMultipleOperationResponseDTO ExecuteMultipleUpdateOperations(
            IEnumerable<GroupDeploymentUpdateDTO> deploymentDatas,
            Func<GroupDeploymentUpdateDTO, UpdateOperationResponseDTO> operation)
        {
            // Execute deployment operations with built-in error handling
            var operationResponses = deploymentDatas.Select(operation).ToArray();

            // This runs even if every item failed.
            HandleGroupChanges();

            return new UpdateMultipleOperationResponseDTO
            {
                UpdateOperationResponses = operationResponses
            };
        }

        /// <summary>
        /// Schedules a deployment for one group assignment (customization or firmware deployment)
        /// </summary>
        /// <returns>The UpdateOperationResponseDTO object to confirm if the scheduling was successful or not and the error message if it failed.</returns>
        public UpdateOperationResponseDTO ScheduleDeployment(GroupDeploymentUpdateDTO deploymentData, DateTime? scheduledDeploymentDateTime_Utc, bool alert = true)
        {
            GroupAssignment? groupAssignment = GetGroupAssignment(deploymentData.GroupAssignmentId);
            if (groupAssignment == null)
            {
                return new UpdateOperationResponseDTO()
                {
                    ItemId = deploymentData.GroupAssignmentId,
                    IsUpdated = false,
                    ErrorMessage = _localize["Group assignment not found!"]
                };
            }

            UpdateOperationResponseDTO response = ScheduleDeployment(groupAssignment, deploymentData, scheduledDeploymentDateTime_Utc);

            // Notifications are sent only after a successful save, and only when not called as
            // part of a batch.
            if (response.IsUpdated && alert)
                HandleGroupChanges();

            return response;
        }

        /// <summary>
        /// Schedules a deployment for the given group assignment (customization or firmware deployment)
        /// </summary>
        /// <returns>The UpdateOperationResponseDTO object to confirm if the scheduling was successful or not and the error message if it failed.</returns>
        private UpdateOperationResponseDTO ScheduleDeployment(GroupAssignment groupAssignment, GroupDeploymentUpdateDTO deploymentData, DateTime? scheduledDeploymentDateTime_Utc)
        {
            UpdateOperationResponseDTO response = new UpdateOperationResponseDTO();

            try
            {
                response.ItemId = groupAssignment.Id;

                // We need to store customizationData in group assignment for reverting deployments!
                CustomizationUpdateData customizationData = _mapper.Map<CustomizationUpdateData>(deploymentData.CustomizationData);
                groupAssignment.CustomizationVersion = deploymentData.CustomizationVersion;
                groupAssignment.CustomizationData = customizationData;
                // The assignment waits for confirmation; the deployment is not treated as done.
                groupAssignment.DeploymentState = EDeploymentState.PendingConfirmation;
                groupAssignment.ScheduledDeploymentDateTime_Utc = scheduledDeploymentDateTime_Utc;

                // Saved immediately and on its own, not inside an atomic operation with the other
                // items.
                _repository.Update(groupAssignment);

                response.IsUpdated = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and returned in the response; the caller never sees an
                // exception.
                _logger.LogError("Cannot confirm the deployment, error: " + ex.Message);
                response.IsUpdated = false;
                response.ErrorMessage = ex.Message;
            }

            return response;
        }

        /// <summary>
        /// Gets the group assignment
        /// </summary>
        /// <param name="id">The groupAssignment's Id.</param>
        /// <returns>The GroupAssignment object that contains the GroupAssignment in database regarding the Id specified.</returns>
        private GroupAssignment? GetGroupAssignment(string id)
        {
            GroupAssignment? groupAssignment = _repository.GetById<GroupAssignment>(id);

            return groupAssignment;
        }
        #endregion
        #endregion
        #region Reset
        /// <summary>
        /// Resets all groups.
        /// </summary>
        /// <returns>The <see cref="ResetOperationResponseDTO"/> specifying if all deleted groups were successful or not.</returns>
        public ResetOperationResponseDTO ResetGroups()
        {
            DeleteMultipleOperationResponseDTO deleteResponse = DeleteAllGroups();

            return new ResetOperationResponseDTO()
            {
                IsReset = deleteResponse.DeleteOperationResponses?.All(r => r.IsDeleted) ?? true
            };
        }
        #endregion
        #region Delete
        /// <summary>
        /// Deletes all groups.
        /// </summary>
        /// <returns>The <see cref="DeleteMultipleOperationResponseDTO"/> specifying if all deleted groups were successful or not and the errors that happened if some deletions failed.</returns>
        public DeleteMultipleOperationResponseDTO DeleteAllGroups()
        {
            DeleteMultipleOperationResponseDTO responseDTO = new DeleteMultipleOperationResponseDTO();
            IEnumerable<Group> groups = _repository.GetAll<Group>();

            // ToArray runs every deletion before the single HandleGroupChanges below. The private
            // overload used here does not broadcast per group.
            responseDTO.DeleteOperationResponses = groups.Select(group => DeleteGroup(group)).ToArray();

            HandleGroupChanges();

            return responseDTO;
        }

        /// <summary>
        /// Deletes a group.
        /// </summary>
        /// <param name="id">The ID of the group to delete.</param>
        /// <returns>The <see cref="DeleteOperationResponseDTO"/> specifying if the group was found and deleted if it was successful or not and why it failed.</returns>
        public DeleteOperationResponseDTO DeleteGroup(int id, bool alert = true)
        {
            // Loads existing data for given group
            Group? groupToDelete = _repository.Where<Group>(a => a.Id == id).SingleOrDefault();

            // SingleOrDefault throws if more than one group has this Id; a missing group gives the
            // not-found response.
            if (groupToDelete != null)
            {
                var response = DeleteGroup(groupToDelete);

                // alert is false when called from DeleteMultipleGroups, which broadcasts once
                // after the loop.
                if (response.IsDeleted && alert)
                    HandleGroupChanges();

                // Sends response
                return response;
            }

            // Group not found
            return new DeleteOperationResponseDTO()
            {
                ItemId = id.ToString(),
                IsDeleted = false,
                ErrorMessage = _localize["Group not found!"]
            };
        }

        /// <summary>
        /// Deletes multiple groups.
        /// </summary>
        /// <returns>The <see cref="DeleteMultipleOperationResponseDTO"/> specifying if all deleted groups were successful or not and the errors that happened if some deletions failed.</returns>
        public DeleteMultipleOperationResponseDTO DeleteMultipleGroups(MultipleItemRequestDTO multipleGroupRequestDTO)
        {
            DeleteMultipleOperationResponseDTO responseDTO = new DeleteMultipleOperationResponseDTO();

            // Only IDs returned by GetValidIntIds are processed. Each unknown ID gets its own
            // not-found response without stopping the others.
            responseDTO.DeleteOperationResponses = multipleGroupRequestDTO.GetValidIntIds().Select(
                groupId => DeleteGroup(groupId, false)).ToArray();

            // This is called even when no group was deleted.
            HandleGroupChanges();

            return responseDTO;
        }

        /// <summary>
        /// Deletes a group.
        /// </summary>
        /// <param name="group">The group to delete.</param>
        /// <returns>The <see cref="DeleteOperationResponseDTO"/> specifying if the group was found and deleted if it was successful or not and why it failed.</returns>
        private DeleteOperationResponseDTO DeleteGroup(Group group)
        {
            DeleteOperationResponseDTO response = new DeleteOperationResponseDTO();
            try
            {
                // Delete by ID using Repository
                response.ItemId = group.Id.ToString();
                // An exception is captured per group, so one failed deletion does not stop the
                // others in a batch.
                _repository.Delete(group);
                response.IsDeleted = true;
            }
            catch (Exception e)
            {
                response.IsDeleted = false;
                response.ErrorMessage = e.Message;
            }
            return response;
        }
        #endregion
    }
}
