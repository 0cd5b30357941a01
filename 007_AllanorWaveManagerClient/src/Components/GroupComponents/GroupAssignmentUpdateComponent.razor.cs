/*
 * A Blazor modal component that lets the user move products and pending products between a group's
 * assigned list and an unassigned list and then save the result. On initialization,
 * RefreshGroupAssignmentsAsync loads the group's assignments and the unassociated items into two
 * in-memory lists of GroupAssignmentVM. The assign and unassign handlers move the selected entry
 * between those lists by matching SerialNumber, and they make no server call. SaveGroupProducts
 * sends the current assigned list to the group service and closes the modal when the server
 * reports the update.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.GroupComponents
{
    public partial class GroupAssignmentUpdateComponent : ComponentBase
    {
        /// <summary>
        /// Cascaded by Blazored.Modal; used only to close the dialog after a successful save.
        /// </summary>
        [CascadingParameter]
        private Blazored.Modal.BlazoredModalInstance _blazoredModalInstance { get; set; }

        [Parameter]
        public ViewModels.GroupVM GroupVM { get; set; }

        [Inject]
        private IStringLocalizer<GroupAssignmentUpdateComponent> _localize { get; set; }

        [Inject]
        private Blazored.Toast.Services.IToastService _toastService { get; set; }

        [Inject]
        private Client.Services.HttpServices.NetworkItemServices.ProductService _productService { get; set; }

        [Inject]
        private Client.Services.HttpServices.NetworkItemServices.PendingProductService _pendingProductService { get; set; }

        [Inject]
        private Client.Services.HttpServices.SettingServices.GroupService _groupService { get; set; }

        [Inject]
        private Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// The working state of the dialog: moves edit these lists in place, and only the assigned
        /// list is sent on save. Both stay null until the refresh finishes.
        /// </summary>
        private List<ViewModels.GroupAssignmentVM>? _assignedGroupAssignmentVMs;
        private List<ViewModels.GroupAssignmentVM>? _unassignedGroupAssignmentVMs;

        /// <summary>
        /// Selections hold a SerialNumber value, not an Id. For pending products the Id is copied
        /// into SerialNumber, so lookups find the first entry with a matching value.
        /// </summary>
        private string? _selectedAssignedGroupSerialNumber;
        private string? _selectedUnassignedGroupSerialNumber;

        /// <summary>
        /// True while the save request is pending; SaveGroupProducts re-renders on each change.
        /// </summary>
        private bool _isInProgress = false;

        protected override async Task OnInitializedAsync()
        {
            await RefreshGroupAssignmentsAsync();
        }

        private async Task RefreshGroupAssignmentsAsync()
        {
            // Each assignment of this group is resolved concurrently by looking up its Id in the
            // product or pending-product service. Task.WhenAll returns the results in the same
            // order as the assignments.
            ViewModels.GroupAssignmentVM[]? groupAssignmentVMs = await Task.WhenAll((await _groupService.GetFilteredGroupAssignmentsAsync(ga => ga.GroupId == GroupVM.Id)).Select(async groupAssignment =>
            {
                switch (groupAssignment.TargetType)
                {
                    case Shared.Enums.EGroupAssignmentTargetType.Product:
                        Shared.DTO.NetworkItems.ProductDTO? productDTO = (await _productService.GetFilteredItemsAsync((p) => p.Id == groupAssignment.Id)).FirstOrDefault();
                        // If no product matches the assignment's Id, the entry becomes null and is
                        // filtered out below.
                        return productDTO == null ? null : new ViewModels.GroupAssignmentVM()
                        {
                            Id = groupAssignment.Id,
                            TargetType = Shared.Enums.EGroupAssignmentTargetType.Product,
                            SerialNumber = productDTO.SerialNumber,
                            Hostname = productDTO.Hostname,
                            ProductId = productDTO.Id,
                            FirmwareVersion = productDTO.FirmwareVersion,
                            AssignmentDateTime_Utc = groupAssignment.AssignmentDateTime_Utc
                        };

                    case Shared.Enums.EGroupAssignmentTargetType.PendingProduct:
                        Shared.DTO.NetworkItems.PendingProductDTO? pendingProductDTO = (await _pendingProductService.GetFilteredItemsAsync((pp) => pp.Id == groupAssignment.Id)).FirstOrDefault();
                        // Pending products have no serial number of their own, so their Id serves
                        // as SerialNumber and fixed placeholder text fills the other columns.
                        return pendingProductDTO == null ? null : new ViewModels.GroupAssignmentVM()
                        {
                            Id = groupAssignment.Id,
                            TargetType = Shared.Enums.EGroupAssignmentTargetType.PendingProduct,
                            SerialNumber = pendingProductDTO.Id,
                            Hostname = "Pending product",
                            ProductId = "-",
                            FirmwareVersion = "-",
                            AssignmentDateTime_Utc = groupAssignment.AssignmentDateTime_Utc
                        };

                    // Assignments with any other target type are dropped in the same way as
                    // unresolved ones.
                    default:
                        return null;
                }
            }));
            // The null-forgiving operator is used because nulls were just removed. The first entry
            // is preselected, or nothing is selected if the list is empty.
            _assignedGroupAssignmentVMs = groupAssignmentVMs.Where(vm => vm != null).ToList()!;
            _selectedAssignedGroupSerialNumber = _assignedGroupAssignmentVMs.FirstOrDefault()?.SerialNumber;

            // Both queries start before either one is awaited, so they run concurrently. Reading
            // Result afterwards does not block because Task.WhenAll has already completed both
            // tasks.
            Task<Shared.DTO.NetworkItems.ProductDTO[]?> unassignedProductsTask = _productService.GetUnassociatedProductsAsync();
            Task<Shared.DTO.NetworkItems.PendingProductDTO[]?> unassignedPendingProductsTask = _pendingProductService.GetUnassociatedPendingProductsAsync();
            await Task.WhenAll(unassignedProductsTask, unassignedPendingProductsTask);

            Shared.DTO.NetworkItems.ProductDTO[]? unassignedProductDTOs = unassignedProductsTask.Result;
            Shared.DTO.NetworkItems.PendingProductDTO[]? unassignedPendingProductDTOs = unassignedPendingProductsTask.Result;

            // Products come first, followed by pending products. These entries leave
            // FirmwareVersion and AssignmentDateTime_Utc unset.
            _unassignedGroupAssignmentVMs = unassignedProductDTOs!.Select(p => new ViewModels.GroupAssignmentVM()
            {
                Id = p.Id,
                TargetType = Shared.Enums.EGroupAssignmentTargetType.Product,
                SerialNumber = p.SerialNumber,
                Hostname = p.Hostname,
                ProductId = p.Id
            }).Concat(unassignedPendingProductDTOs!.Select(pp => new ViewModels.GroupAssignmentVM()
            {
                Id = pp.Id,
                TargetType = Shared.Enums.EGroupAssignmentTargetType.PendingProduct,
                SerialNumber = pp.Id,
                Hostname = "Pending product",
                ProductId = "-"
            })).ToList();
            _selectedUnassignedGroupSerialNumber = _unassignedGroupAssignmentVMs.FirstOrDefault()?.SerialNumber;
        }

        /// <summary>
        /// Re-renders before and after the request so the markup can show the busy state. The
        /// request carries only the Id and TargetType of every entry currently in the assigned
        /// list.
        /// </summary>
        private async void SaveGroupProducts()
        {
            _isInProgress = true;
            StateHasChanged();

            Shared.DTO.Confirmations.UpdateOperationResponseDTO? response = (await _groupService.UpdateGroupAssignmentsAPI(new Shared.DTO.Groups.GroupAssignmentUpdateRequestDTO()
            {
                GroupId = GroupVM.Id,
                GroupAssignments = _assignedGroupAssignmentVMs.Select(ga => new Shared.DTO.Groups.GroupAssignmentUpdateDTO()
                {
                    Id = ga.Id,
                    TargetType = ga.TargetType
                }).ToArray()
            }));
            if (response != null)
            {
                // On success, a toast is shown and the modal closes. Otherwise the server's error
                // message is appended to the localized text.
                if (response.IsUpdated)
                {
                    _toastService.ShowSuccess(_localize["The group products association is updated."]);

                    await _blazoredModalInstance.CloseAsync();
                }
                else
                {
                    _toastService.ShowError(_localize["An error has occured, error " + response.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"]);
            }

            // This reset is reached on all three outcomes: success, error, and no response.
            _isInProgress = false;
            StateHasChanged();
        }

        /// <summary>
        /// Only records the selected value; no validation or lookup happens here.
        /// </summary>
        private async void OnAssignedGroupedProductSelected(string productId)
        {
            _selectedAssignedGroupSerialNumber = productId;
        }

        private async void OnUnassignedGroupedProductSelected(string productId)
        {
            _selectedUnassignedGroupSerialNumber = productId;
        }

        /// <summary>
        /// Moves the selected unassigned entry to the end of the assigned list. Nothing happens
        /// when nothing is selected or the value is not found.
        /// </summary>
        private async void AssignSelectedProductToGroup()
        {
            if (_selectedUnassignedGroupSerialNumber == null)
                return;

            int indexOfUnassignedGroupedProduct = _unassignedGroupAssignmentVMs.FindIndex(gp => gp.SerialNumber == _selectedUnassignedGroupSerialNumber);
            if (indexOfUnassignedGroupedProduct != -1)
            {
                ViewModels.GroupAssignmentVM groupedProduct = _unassignedGroupAssignmentVMs.ElementAt(indexOfUnassignedGroupedProduct);
                // The selection advances to the following entry so repeated clicks walk down the
                // list. For example, with [A, B, C] and B selected, the selection becomes C and B
                // is moved. Moving the last entry clears the selection instead of stepping back.
                _selectedUnassignedGroupSerialNumber = indexOfUnassignedGroupedProduct == _unassignedGroupAssignmentVMs.Count() - 1 ? null : _unassignedGroupAssignmentVMs.ElementAtOrDefault(indexOfUnassignedGroupedProduct + 1)?.SerialNumber;
                _unassignedGroupAssignmentVMs.RemoveAt(indexOfUnassignedGroupedProduct);
                _assignedGroupAssignmentVMs.Add(groupedProduct);
            }
        }

        /// <summary>
        /// Mirrors AssignSelectedProductToGroup in the opposite direction, using the same rule for
        /// advancing the selection. There is no explicit null check; a value that matches no entry
        /// leaves both lists unchanged.
        /// </summary>
        private async void UnassignSelectedProductFromGroup()
        {
            int indexOfAssignedGroupedProduct = _assignedGroupAssignmentVMs.FindIndex(gp => gp.SerialNumber == _selectedAssignedGroupSerialNumber);
            if (indexOfAssignedGroupedProduct != -1)
            {
                ViewModels.GroupAssignmentVM groupedProduct = _assignedGroupAssignmentVMs.ElementAt(indexOfAssignedGroupedProduct);
                _selectedAssignedGroupSerialNumber = indexOfAssignedGroupedProduct == _assignedGroupAssignmentVMs.Count() - 1 ? null : _assignedGroupAssignmentVMs.ElementAtOrDefault(indexOfAssignedGroupedProduct + 1)?.SerialNumber;
                _assignedGroupAssignmentVMs.RemoveAt(indexOfAssignedGroupedProduct);
                _unassignedGroupAssignmentVMs.Add(groupedProduct);
            }
        }
    }
}
