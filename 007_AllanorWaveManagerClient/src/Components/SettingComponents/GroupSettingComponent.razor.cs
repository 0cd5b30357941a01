/*
 * Builds the group and zone hierarchy for a settings view and exposes actions on it.
 * RefreshDataAsync loads every group, links each to its parent and children, and counts the
 * products in its whole subtree. It then keeps only the root groups plus two product totals. It
 * runs once at initialization and again whenever a group–product association signal arrives.
 * Dropping a dragged group makes it a root group on the server, and two handlers open the same
 * creation modal configured either for a group or for a zone.
 */
using Allanor.WaveManager.Client.Components.GroupComponents;
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using BlazorDownloadFile;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Text.Json;


namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    public partial class GroupSettingComponent : WMComponentBase, IListener<GroupProductAssociationUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Holds only groups with no ParentId, sorted by name; deeper levels are reached through
        /// each group's Childs.
        /// </summary>
        private List<GroupVM> _currentParentLessGroupVMs;
        private int _unassociatedProductsNumber;
        private int _totalProductsNumber;

        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private IStringLocalizer<GroupSettingComponent> _localize { get; set; }
        [Inject] private GroupService _groupService { get; set; }
        [Inject] private ProductService _productService { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private IToastService _toastService { get; set; }

        /// <summary>
        /// Read and then cleared by HandleDroping; null means no drag is in progress, so a drop
        /// does nothing.
        /// </summary>
        public GroupVM? DragedGroupVM { get; set; }
        protected override async Task OnInitializedAsync()
        {
            // Blazor waits for this load before the first render that follows it, so the fields
            // are filled by then.
            await RefreshDataAsync();
        }
        /// <summary>
        /// This method allows you to obtain updated GroupVM data. It is able to reconstitute the entire hierarchy from the base data.
        /// </summary>
        private async Task RefreshDataAsync()
        {
            var groupDTOs = await _groupService.GetAllItemsAsync();
            // Sorting here also orders every Childs list and the root list, because Where keeps
            // the array's order.
            var currentGroupVMs = groupDTOs.Select(groupDTO => new GroupVM(groupDTO)).OrderBy(o => o.Name).ToArray();
            // Let's redefine the parent-child relationship consistency
            foreach (var groupVM in currentGroupVMs)
            {
                // Establishment of the parent-child relationships
                if (groupVM.ParentId != null)
                    groupVM.Parent = currentGroupVMs.SingleOrDefault(grp => grp.Id == groupVM.ParentId);
                groupVM.Childs = currentGroupVMs.Where(grp => grp.ParentId == groupVM.Id)?.ToList() ?? new List<GroupVM>();
                // Establishment of the number of products present in hierarchy
                List<int> groupIds = [groupVM.Id];
                // For example, group 1 with descendants 2 and 3 gives groupIds [1, 2, 3]. Every
                // product whose GroupId is one of these counts toward group 1, and products with a
                // null GroupId never count.
                var groupHierarchy = await _groupService.GetRecursiveChildrenOfAsync(groupVM.Id);
                groupIds.AddRange(groupHierarchy.Select(group => group.Id));
                // This makes one recursive-children request and one product request per group, so
                // the number of server calls grows with the number of groups.
                var productDTOs = await _productService.GetFilteredItemsAsync(p => (p.GroupId != null) && groupIds.Contains(p.GroupId!.Value));
                groupVM.ProductCount = productDTOs.Count();
            }
            // At last, the parent less user group list (the view entry point)
            _currentParentLessGroupVMs = currentGroupVMs.Where(g => g.ParentId == null).ToList();
            _unassociatedProductsNumber = await _productService.GetUnassociatedProductsNumberAsync();
            _totalProductsNumber = await _productService.GetAllProductsNumberAsync();
        }

        private async void HandleDroping(DragEventArgs args)
        {
            if (DragedGroupVM != null)
            {
                // Transition from a parent to a root group
                if (DragedGroupVM.Parent != null)
                {
                    // The group is detached only from its local parent's Childs; the lists are not
                    // rebuilt here.
                    DragedGroupVM.Parent.Childs.Remove(DragedGroupVM);
                }
                DragedGroupVM.ParentId = null;
                // The cast to GroupDTO carries the cleared ParentId, which makes the group a root
                // on the server.
                var response = await _groupService.UpdateItemAPI((GroupDTO)DragedGroupVM);
                if (response.IsUpdated)
                    _toastService.ShowSuccess(_localize["Group updated successfully."]);
                else
                    _toastService.ShowError(_localize["An error has occured, error " + response.ErrorMessage]);
                // Cleared whether or not the update succeeded, so a later drop cannot resend the
                // same group.
                DragedGroupVM = null;
            }
        }

        private async void OnCreateGroupClicked()
        {
            // We prepare the template for the opening of a component for the creation of a new group
            var parameters = new ModalParameters();
            string title = _localize["Create a new group"].Value;
            // Each key is the nameof a GroupCreationComponent property, so the modal receives
            // these values as its parameters.
            parameters.Add(nameof(GroupCreationComponent.Subtitle), _localize["Groups help you organize products within your infrastructure.\r\nOnce a group is created, simply use \"Manage Products\" to add products to it."].Value);
            parameters.Add(nameof(GroupCreationComponent.Name), _localize["Group name"].Value);
            parameters.Add(nameof(GroupCreationComponent.Description), _localize["Group description (optionnal)"].Value);
            parameters.Add(nameof(GroupCreationComponent.IconPath), "/icons/Net_group_add.png");
            parameters.Add(nameof(GroupCreationComponent.ValidationMessage), _localize["A new group has been created."].Value);
            // True selects group creation; OnCreateZoneClicked passes false for a zone.
            parameters.Add(nameof(GroupCreationComponent.IsGroup), true);
            // Awaiting Result waits until the modal closes; its result is discarded and no refresh
            // follows.
            await _modalService.Show<GroupCreationComponent>(title, parameters).Result;
        }

        private async void OnCreateZoneClicked()
        {
            // We prepare the template for the opening of a component for the creation of a new zone
            var parameters = new ModalParameters();
            string title = (string)_localize["Create a new zone"];
            parameters.Add(nameof(GroupCreationComponent.Subtitle), _localize["A zone helps organize groups and sub-zones within an infrastructure."].Value);
            parameters.Add(nameof(GroupCreationComponent.Name), _localize["Zone name"].Value);
            parameters.Add(nameof(GroupCreationComponent.Description), _localize["Zone description (optionnal)"].Value);
            parameters.Add(nameof(GroupCreationComponent.IconPath), _localize["Once the zone is created, you can add groups/zones to it by dragging and dropping other groups/zones."].Value);
            parameters.Add(nameof(GroupCreationComponent.IconPath), "/icons/Net_groupG_add.png");
            parameters.Add(nameof(GroupCreationComponent.ValidationMessage), _localize["A new zone has been created."].Value);
            parameters.Add(nameof(GroupCreationComponent.IsGroup), false);
            await _modalService.Show<GroupCreationComponent>(title, parameters).Result;
        }

        /// <summary>
        /// An external event handler that notifies the component to update the list of groups
        /// </summary>
        public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
        {
            await RefreshDataAsync();
            // The signal is not a UI event, so a re-render is requested explicitly once the data
            // has been reloaded.
            StateHasChanged();
        }
    }
}
