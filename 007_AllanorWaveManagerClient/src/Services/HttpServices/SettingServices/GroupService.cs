/*
 * Keeps the group list as a cached collection, plus a separate list of group assignments that link
 * an item id and target type to a group. HandleCacheRefreshAsync reloads that assignment list from
 * the server, and the assignment lookups await RefreshCacheAsync before reading it. Tree helpers
 * walk ParentId links over the cached groups. The API methods send assignment and deployment
 * changes with PUT and return null on a non-success status.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    public class GroupService : BaseCachedEnumerableHttpService<GroupDTO, GroupUpdatedServerSignal, GroupUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Only ever replaced as a whole by RefreshGroupAssignmentsAsync. It starts empty, so any
        /// read before the first refresh finds nothing.
        /// </summary>
        private List<GroupAssignmentDTO> _groupAssignements = new List<GroupAssignmentDTO>();

        public static string API_URL { get { return "api/group"; } }
        public GroupService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<GroupService> logger)
            : base(http, signalManager, logger)
        {

        }
        public override string GetApiUrl()
        {
            return API_URL;
        }

        /// <summary>
        /// Ignores the groups passed in and reloads the assignments, so the assignment list is
        /// refetched each time this hook runs.
        /// </summary>
        public override async Task HandleCacheRefreshAsync(GroupDTO[] cache)
        {
            await RefreshGroupAssignmentsAsync();
        }

        private async Task RefreshGroupAssignmentsAsync()
        {
            // When the fetch returns null, GetAllGroupAssignmentsAPI yields an empty array, so the
            // list is cleared rather than kept.
            var groups = await GetAllGroupAssignmentsAPI();
            _groupAssignements = groups.ToList();
        }

        /// <summary>
        /// Returns direct children only, matched by ParentId against parent.Id, in cache order; a
        /// group with no children gives an empty list.
        /// </summary>
        public async Task<List<GroupDTO>> GetChildrenOfAsync(GroupDTO parent)
        {
            var groups = await GetAllItemsAsync();
            List<GroupDTO> response = new List<GroupDTO>();
            foreach (var group in groups)
            {
                if (group.ParentId != null && group.ParentId == parent.Id)
                {
                    response.Add(group);
                }
            }
            return response;
        }

        /// <summary>
        /// Depth-first: each direct child is followed at once by its own descendants, and each
        /// level calls GetAllItemsAsync again. Example: with cached groups 2 (parent 1), 3 (parent
        /// 2) and 4 (parent 1) in that order, groupId 1 gives [2, 3, 4].
        /// </summary>
        public async Task<List<GroupDTO>> GetRecursiveChildrenOfAsync(int groupId)
        {
            var groups = await GetAllItemsAsync();
            List<GroupDTO> response = new List<GroupDTO>();
            foreach (var group in groups)
            {
                if (group.ParentId != null && group.ParentId == groupId)
                {
                    response.Add(group);
                    response.AddRange(await GetRecursiveChildrenOfAsync(group.Id));
                }
            }
            return response;
        }

        public async Task<GroupDTO?> GetGroupAsync(string id, EGroupAssignmentTargetType targetType)
        {
            await RefreshCacheAsync();
            // SingleOrDefault throws if two assignments share this id and target type; if none
            // matches, the method returns null.
            var groupAssignment = _groupAssignements.SingleOrDefault(ga => ga.Id == id && ga.TargetType == targetType);
            if (groupAssignment is null)
            {
                return null;
            }
            // The group is looked up by id in the cached list; if the assigned group is not
            // cached, the result is null.
            var groups = await GetFilteredItemsAsync(g => g.Id == groupAssignment.GroupId);
            return groups.FirstOrDefault();
        }

        public async Task<GroupAssignmentDTO[]> GetFilteredGroupAssignmentsAsync(Func<GroupAssignmentDTO, bool> predicate)
        {
            // Refreshes before filtering, as GetGroupAsync does. The result is a new array, so
            // later refreshes do not change it.
            await RefreshCacheAsync();
            return _groupAssignements.Where(predicate)?.ToArray() ?? new GroupAssignmentDTO[] { };
        }

        public async Task<GroupAssignmentDTO[]> GetAllGroupAssignmentsAPI()
        {
            // Reads the server directly rather than the cache; a null result becomes an empty
            // array.
            var groups = await _http.GetClientWithAuth().GetFromJsonSafeAsync<GroupAssignmentDTO[]>(GetApiUrl() + "/Assignment/") ?? new GroupAssignmentDTO[] { };
            return groups;
        }

        /// <summary>
        /// Sends the whole request with PUT to the assignment route and reads the outcome only on
        /// success.
        /// </summary>
        public async Task<UpdateOperationResponseDTO?> UpdateGroupAssignmentsAPI(GroupAssignmentUpdateRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PutAsJsonAsync(GetApiUrl() + "/Assignment/", dto);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }
            return null;
        }
        /// <summary>
        /// Sets the products of a group: every given product becomes a product assignment of the
        /// group. Returns null on a non-success status.
        /// </summary>
        public async Task<UpdateOperationResponseDTO?> UpdateGroupProductsAPI(GroupProductsDTO dto)
        {
            return await UpdateGroupAssignmentsAPI(new GroupAssignmentUpdateRequestDTO()
            {
                GroupId = dto.GroupId,
                GroupAssignments = dto.ProductIds.Select(productId => new GroupAssignmentUpdateDTO() { Id = productId, TargetType = EGroupAssignmentTargetType.Product }).ToArray()
            });
        }
        /// <summary>
        /// Uses the Deployment sub-route of the assignment endpoint; a non-success status gives
        /// null rather than an exception.
        /// </summary>
        public async Task<UpdateMultipleOperationResponseDTO?> ScheduleMultipleGroupDeploymentsAPI(MultipleGroupDeploymentUpdateRequestDTO request)
        {
            var response = await _http.GetClientWithAuth().PutAsJsonAsync(GetApiUrl() + "/Assignment/Deployment", request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
            }
            return null;
        }
    }
}
