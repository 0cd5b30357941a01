/*
 * Reads groups and their assignments from the operational repository, and walks the parent links
 * to collect every group below a given group. GetRecursiveGroupedProductIds combines the two: it
 * gathers a group and all its descendants, then returns the product ids assigned to any of them.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;

public class GroupBL : IWmWorkerBL
{
    private readonly ILogger<GroupBL> _logger;
    private readonly IStringLocalizer<GroupBL> _localize;
    private readonly IOperationalRepository _repository;
    private readonly IInterServiceSignalClient _interServiceSignalClient;

    public GroupBL(ILogger<GroupBL> logger,
        IStringLocalizer<GroupBL> localize,
        IOperationalRepository repository,
        IInterServiceSignalClient interServiceSignalClient)
    {
        _logger = logger;
        _localize = localize;
        _repository = repository;
        _interServiceSignalClient = interServiceSignalClient;
    }

    internal Group? GetGroup(int groupId)
    {
        return _repository.IncludeGetById<Group>(groupId);
    }

    /// <summary>
    /// Walks down the ParentId links depth-first, with one repository query for each group visited.
    /// The parent links must form a tree for the recursion to end. Example: group 1 has children 2
    /// and 3, and group 2 has child 4; the result is [2, 3, 4], with the direct children first and
    /// then each child's descendants. The starting id itself is never included.
    /// </summary>
    internal List<int> GetRecursiveGroupChildIds(int groupId)
    {
        List<int> groupIds = [];

        var directChildGroupIds = _repository.Where<Group>(group => group.ParentId != null && group.ParentId == groupId)
            .Select(g => g.Id);
        
        groupIds.AddRange(directChildGroupIds);

        foreach (var directChildGroupId in directChildGroupIds)
        {
            var subGroupChildIds = GetRecursiveGroupChildIds(directChildGroupId);
            groupIds.AddRange(subGroupChildIds);
        }

        return groupIds;
    }

    internal List<string> GetRecursiveGroupedProductIds(int groupId)
    {
        // The starting group is put in front of its descendants, so products assigned directly to
        // it are included too.
        List<int> groupIds = [groupId, ..GetRecursiveGroupChildIds(groupId)];

        // Only null or empty ProductId values are skipped, so a whitespace-only id would still be
        // returned. A product assigned to several groups in the subtree shows up once for each
        // assignment.
        var assignments = _repository.Where<GroupAssignment>(ga => !string.IsNullOrEmpty(ga.ProductId) && groupIds.Contains(ga.GroupId));
        return assignments.Select(g => g.ProductId!).ToList();
    }

    internal List<GroupAssignment> GetFilteredGroupAssignments(
        Expression<Func<GroupAssignment, bool>> filterExpression)        
    {
        return _repository.Where(filterExpression);
    }
}
