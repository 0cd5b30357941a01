/*
 * Shows the group hierarchy to editors as a table that can be expanded, with buttons to create a
 * group or to delete every group. On initialization, and on each group-product association signal,
 * RefreshDataAsync reloads all groups. It links each view model to its parent and direct children,
 * and counts wave and waveconfig assignments across the group and its descendants. Only root
 * groups are kept in _currentParentLessGroupVMs. At render time GetVisibleGroups flattens them
 * depth-first, going into a node's children only when that node is expanded, and each visible node
 * becomes one GroupLineComponent row.
 */
using Allanor.WaveManager.Client.Components.GroupComponents;
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// The route uses the PAGE_URL constant, so the path string is defined in one place and other
    /// code can link to it.
    /// </summary>
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]
    public class GroupManagementPage : WMComponentBase, IListener<GroupProductAssociationUpdatedWebAssemblySignal>
    {
        public const string PAGE_URL = "/Resources/Groups";
        [Inject] IStringLocalizer<GroupManagementPage> _localize { get; set; }
        [Inject] GroupService _groupService { get; set; }
        [Inject] IModalService _modalService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }


        /// <summary>
        /// Holds the root groups, those with no ParentId, with their subtrees reachable through
        /// Childs. It stays null until the first load completes, and BuildRenderTree checks that to
        /// show a spinner instead of the table.
        /// </summary>
        private List<GroupVM> _currentParentLessGroupVMs;

        protected override async Task OnInitializedAsync()
        {
            await RefreshDataAsync();
        }

        private async Task RefreshDataAsync()
        {
            GroupDTO[] allGroups = await _groupService.GetAllItemsAsync();
            // Sorting by name before the linking loop makes the roots alphabetical, and each
            // Childs list, built by filtering this array, is alphabetical too.
            GroupVM[] currentGroupVMs = allGroups
                .Select(groupDTO => new GroupVM(groupDTO))
                .OrderBy(o => o.Name)
                .ToArray();

            foreach (var groupVM in currentGroupVMs)
            {
                if (groupVM.ParentId.HasValue)
                    groupVM.Parent = currentGroupVMs.SingleOrDefault((GroupVM grp) => grp.Id == groupVM.ParentId);

                // For a leaf, Where yields an empty sequence, so Childs ends up as an empty list
                // rather than null.
                groupVM.Childs = currentGroupVMs.Where(grp => grp.ParentId == groupVM.Id)?.ToList() ?? new List<GroupVM>();

                // Counts cover the group itself plus every descendant. Example: group 1 has one
                // Wave assignment and a child, group 2, which has three Wave and one Waveconfig
                // assignment. That gives group 1 ProductCount 4 and PendingProductCount 1, and
                // group 2 ProductCount 3 and PendingProductCount 1.
                var recursiveChildIds = new List<int> { groupVM.Id };
                // Two awaited service calls run for every group, one after another, so load time
                // grows with the number of groups.
                List<GroupDTO> recursiveChildren = await _groupService.GetRecursiveChildrenOfAsync(groupVM.Id);
                recursiveChildIds.AddRange(recursiveChildren.Select(group => group.Id));
                GroupAssignmentDTO[] allGroupAssignments = await _groupService.GetFilteredGroupAssignmentsAsync(ga => recursiveChildIds.Contains(ga.GroupId));
                groupVM.ProductCount = allGroupAssignments.Where(ga => ga.TargetType == EGroupAssignmentTargetType.Wave).Count();
                groupVM.PendingProductCount = allGroupAssignments.Where(ga => ga.TargetType == EGroupAssignmentTargetType.Waveconfig).Count();
            }

            // Assigned only after every count is filled in, so a render that happens during the
            // loop still sees the previous list, or null on the first load.
            _currentParentLessGroupVMs = currentGroupVMs.Where((GroupVM g) => !g.ParentId.HasValue).ToList();
        }

        List<GroupVM> GetVisibleGroups(List<GroupVM> groups)
        {
            var result = new List<GroupVM>();

            // This is a pre-order walk: a node is added before its children, and its children are
            // visited only when it is expanded. For example, roots A (expanded, with children A1
            // and A2) and B give A, A1, A2, B; with A collapsed they give A, B.
            void Walk(IEnumerable<GroupVM> list)
            {
                foreach (var node in list)
                {
                    result.Add(node);

                    if (node.IsExpanded && node.Childs.Any())
                    {
                        Walk(node.Childs);
                    }
                }
            }

            Walk(groups);

            return result;
        }

        async void OnCreateGroupClicked()
        {
            var parameters = new ModalParameters();
            // The modal's closing is awaited and its result is discarded.
            await _modalService.Show<GroupCreationComponent>(_localize["Create a new group"], parameters).Result;
        }

        async Task OnRemoveAllGroupsClicked()
        {
            var parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to delete all groups ?"].Value);
            var resultModal = await _modalService.Show<ConfirmationComponent>(_localize["Delete all groups"], parameters).Result;
            // Deletion requires both that the modal was not cancelled and that it returned exactly
            // the string "OKResult". A null modal result makes the first comparison false, so
            // nothing is deleted.
            if (resultModal?.Cancelled == false)
            {
                if (resultModal.Data?.ToString() == "OKResult")
                    await _groupService.DeleteAllItemsAPI();
            }
        }
        /// <summary>
        /// Re-rendering reruns GetVisibleGroups, so rows appear or disappear according to the
        /// groups' current IsExpanded flags.
        /// </summary>
        void OnGroupToggled()
        {
            StateHasChanged();
        }

        /// <summary>
        /// Reached through the listener interface rather than a Blazor event callback, so the
        /// render after the reload has to be requested explicitly.
        /// </summary>
        public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
        {
            await RefreshDataAsync();
            StateHasChanged();
        }

        /// <summary>
        /// Sequence numbers are fixed per source position so the renderer can match frames between
        /// renders. Reusing 59 to 61 on every loop iteration is expected; the numbers must stay
        /// constants and never be computed.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "p-3 m-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-header d-flex flex-row align-items-center");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", " card-tools ms-auto");

            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "btn btn-outline-secondary");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateGroupClicked));
            builder.AddMarkupContent(13, "<i class=\"fas fa-layer-group\"></i>\r\n                        ");
            builder.AddContent(14, _localize["Create Group"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(15, "\r\n                    &nbsp;\r\n                    ");

            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", "btn btn-outline-secondary");
            builder.AddAttribute(19, "title", _localize["Remove all groups"].Value);
            // The lambda returns the handler's Task, so the callback awaits both the confirmation
            // and the deletion before the component re-renders.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRemoveAllGroupsClicked()));
            builder.AddMarkupContent(21, "<i class=\"fas fa-trash me-1\"></i>\r\n                        ");
            builder.AddContent(22, _localize["Remove all"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(23, "\r\n\r\n            ");

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "card-body p-0 overflow-auto");
            // A null list means the first load has not finished yet; an empty list instead renders
            // a table with headers and no rows.
            if (_currentParentLessGroupVMs == null)
            {
                builder.OpenComponent<SpinnerComponent>(26);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", "table-responsive");
                builder.OpenElement(29, "table");
                builder.AddAttribute(30, "class", "table table-hover mb-0");

                builder.OpenElement(31, "thead");
                builder.AddAttribute(32, "class", "table-light no-wrap text-truncate");
                builder.OpenElement(33, "tr");
                builder.OpenElement(34, "th");
                builder.AddContent(35, _localize["Name"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(36, "\r\n                                    ");
                builder.OpenElement(37, "th");
                builder.AddAttribute(38, "class", "d-none d-xl-table-cell align-self-center");
                builder.AddContent(39, _localize["Description"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(40, "\r\n                                    ");
                builder.OpenElement(41, "th");
                builder.AddContent(42, _localize["Product count"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(43, "\r\n                                    ");
                builder.OpenElement(44, "th");
                builder.AddContent(45, _localize["Pending product count"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(46, "\r\n                                    ");
                builder.OpenElement(47, "th");
                builder.AddAttribute(48, "class", "d-none d-xl-table-cell align-self-center");
                builder.AddContent(49, _localize["Firmware"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(50, "\r\n                                    ");
                builder.OpenElement(51, "th");
                builder.AddAttribute(52, "class", "d-none d-xl-table-cell align-self-center");
                builder.AddContent(53, _localize["Template"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(54, "\r\n                                    ");
                builder.OpenElement(55, "th");
                builder.AddContent(56, _localize["Actions"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(57, "\r\n\r\n                            ");

                builder.OpenElement(58, "tbody");
                // One row is rendered per visible group; the descendants of collapsed groups
                // produce no component at all.
                foreach (var groupVM in GetVisibleGroups(_currentParentLessGroupVMs))
                {
                    builder.OpenComponent<GroupLineComponent>(59);
                    builder.AddComponentParameter(60, "GroupVM", groupVM);
                    builder.AddComponentParameter(61, "OnGroupToggled", EventCallback.Factory.Create(this, OnGroupToggled));
                    builder.CloseComponent();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
