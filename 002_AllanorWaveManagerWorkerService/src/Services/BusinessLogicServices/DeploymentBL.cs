/*
 * Reads deployment state and applies deployment changes through the operational repository, then
 * tells other services what changed. Pending updates and deploying group assignments are read, the
 * caller decides what changes, and UpdateDeploymentEntities writes the cancelled updates, the new
 * firmware and configuration-template updates, and the changed assignments as one batch. Change
 * signals go out only after that write succeeds: HandleUpdateChanges when any update list is
 * non-empty, and HandleGroupAssignmentChanges when assignments changed. UpdateGroupAssignments is
 * a shorter path that writes assignments directly and then sends the group signal.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using System.Linq.Expressions;
using System.Text.Json;
using Allanor.WaveManager.Data.Models;
using UpdateStatus = Allanor.WaveManager.Shared.Enums.EUpdateStatus;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;

public class DeploymentBL : IWmWorkerBL
{
    private readonly ILogger<DeploymentBL> _logger;
    private readonly IStringLocalizer<DeploymentBL> _localize;
    private readonly IOperationalRepository _repository;
    private readonly IUpdateService _updateService;
    private readonly IInterServiceSignalClient _interServiceSignalClient;

    public DeploymentBL(ILogger<DeploymentBL> logger,
        IStringLocalizer<DeploymentBL> localize,
        IOperationalRepository repository,
        IDeploymentService deploymentService,
        IUpdateService updateService,
        IInterServiceSignalClient interServiceSignalClient)
    {
        _logger = logger;
        _localize = localize;
        _repository = repository;
        _updateService = updateService;
        _interServiceSignalClient = interServiceSignalClient;
    }

    /// <summary>
    /// Only assignments whose ProductId is not null, empty or whitespace count as deploying. Each
    /// one loads its Group together with the group's Firmware and ReferenceConfigurationTemplate,
    /// so callers can read them without another query.
    /// </summary>
    public List<GroupAssignment> GetAllDeployingGroupAssignments()
    {
        return _repository.IncludeWhere<GroupAssignment>(ga => !string.IsNullOrWhiteSpace(ga.ProductId), 
            q => q.Include(ga => ga.Group)
                .ThenInclude(g => g.Firmware),
            q => q.Include(ga => ga.Group)
                .ThenInclude(g => g.ReferenceConfigurationTemplate));
    }

    /// <summary>
    /// TUpdate picks the Update subtype to query. An update counts as pending only when it belongs
    /// to a group assignment and its status is Scheduled, InProgress or Waiting.
    /// </summary>
    internal List<TUpdate> GetPendingDeploymentUpdates<TUpdate>() where TUpdate : Update
    {
        return _repository.Where<TUpdate>(u => u.GroupAssignmentId != null 
                                               && (u.Status == UpdateStatus.Scheduled
                                                   || u.Status == UpdateStatus.InProgress
                                                   || u.Status == UpdateStatus.Waiting));
    }

    internal bool UpdateDeploymentEntities(List<GroupAssignment> updatedAssignments,
        List<FirmwareUpdate> newFirmwareUpdates, List<ConfigurationTemplateUpdate> newConfigurationTemplateUpdates,
        List<Update> cancelledUpdates)
    {
        // When all four lists are empty, nothing is written and no signal is sent, and the call
        // still reports success.
        if (!updatedAssignments.Any()
            && !newFirmwareUpdates.Any()
            && !newConfigurationTemplateUpdates.Any()
            && !cancelledUpdates.Any())
        {
            return true;
        }
        
        try
        {
            // The actions run in the order they are added: cancellations first, then firmware
            // inserts, then configuration-template inserts, then assignment updates. Only
            // non-empty lists add an action.
            List<Action<WmDbContext>> dbActions = [];

            if (cancelledUpdates.Any())
            {
                dbActions.Add(dbContext => { 
                    _repository.PerformAtomicRangeUpdatePart(dbContext, cancelledUpdates); 
                });
            }

            if (newFirmwareUpdates.Any())
            {
                dbActions.Add(dbContext =>
                {
                    _repository.PerformAtomicRangeInsertionPart(dbContext, newFirmwareUpdates);
                });
            }

            if (newConfigurationTemplateUpdates.Any())
            {
                dbActions.Add(dbContext =>
                {
                    _repository.PerformAtomicRangeInsertionPart(dbContext, newConfigurationTemplateUpdates);
                });
            }

            if (updatedAssignments.Any())
            {
                dbActions.Add(dbContext => {
                    _repository.PerformAtomicRangeUpdatePart(dbContext, updatedAssignments);
                });
            }

            // All the collected actions go to PerformAtomicOperations as one batch. A false result
            // is logged and returned before any signal is sent, so other services are never told
            // about a write that failed.
            var result = _repository.PerformAtomicOperations(dbActions);
            if (!result)
            {
                _logger.LogError("Failed to update deployment entities.");
                return false;
            }
            
            // A cancellation alone is enough to trigger update handling. For example, one
            // cancelled update and no inserts still calls HandleUpdateChanges.
            if (newFirmwareUpdates.Any() || newConfigurationTemplateUpdates.Any() || cancelledUpdates.Any())
            {
                HandleUpdateChanges();
            }
            
            if (updatedAssignments.Any())
            {
                HandleGroupAssignmentChanges();
            }

            return true;
        }
        catch (Exception ex)
        {
            // An exception, whether from the write or from sending a signal, is logged and turned
            // into false, so callers see the same result as a failed write.
            _logger.LogError(ex, "Failed to update deployment entities.");
            return false;
        }
    }

    /// <summary>
    /// An empty list is a no-op. Otherwise the assignments are saved with UpdateRange, outside any
    /// atomic batch, and then the group-changed signal is sent.
    /// </summary>
    internal void UpdateGroupAssignments(List<GroupAssignment> assignments)
    {
        if (!assignments.Any())
        {
            return;
        }
        
        _repository.UpdateRange(assignments);
        HandleGroupAssignmentChanges();
    }

    public void HandleGroupAssignmentChanges()
    {
        // The signal is serialized to JSON as the payload, keyed by its own GetId(), and sent to
        // every service, tagged with this process's client id from the launch settings.
        var message = new GroupUpdatedInterServiceSignal();
        
        _interServiceSignalClient.SendToAll(new()
        {
            Id = message.GetId(),
            Payload = JsonSerializer.Serialize(message),
            AssociatedClientId = LaunchSettingService.GetClientId()
        });
    }

    public void HandleUpdateChanges()
    {
        // The update service reacts to the changed updates before the other services are notified.
        _updateService.HandleAutomaticUpdateChanges();
        
        var message = new UpdateUpdatedInterServiceSignal();

        _interServiceSignalClient.SendToAll(new ()
        {
            Id = message.GetId(),
            Payload = JsonSerializer.Serialize(message),
            AssociatedClientId = LaunchSettingService.GetClientId()
        });
    }
}
