/*
 * Shows a group's product assignments and lets the user select them, edit or reset their
 * customization data, and schedule deployments for the selected rows. On initialization the
 * group's product-type assignments are loaded and joined with product details into view models.
 * Every other method reads or changes that one shared list. A customization dialog marks matching
 * rows as selected and updated. UpdateDeployments then sends the selected rows' customization and
 * the optional deployment time in one request, and each returned result writes success or error
 * text back onto its row. The group's customizable template data is fetched on first need and then
 * reused by both customization dialogs.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Enums;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Factories;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.GroupComponents
{
    public partial class GroupDeploymentManagementComponent : ComponentBase
    {
        [Parameter]
        public GroupVM GroupVM { get; set; }

        [Inject] private IStringLocalizer<GroupAssignmentUpdateComponent> _localize { get; set; } = null!;
        [Inject] private IToastService _toastService { get; set; } = null!;
        [Inject] private IModalService _modalService { get; set; } = null!;
        [Inject] private ProductService _productService { get; set; } = null!;
        [Inject] private GroupService _groupService { get; set; } = null!;
        [Inject] private ReferenceConfigurationService _referenceConfigurationService { get; set; } = null!;

        /// <summary>
        /// Stays null until RefreshProductGroupAssignmentsAsync completes. After that it is the
        /// shared row list that selection, customization and response handling all change in place.
        /// </summary>
        private List<GroupAssignmentVM>? _assignedProductGroupAssignmentVMs = null;
        /// <summary>
        /// Held as a local time and converted to UTC only when the request is built. When it is
        /// null, the request carries no scheduled time.
        /// </summary>
        private DateTime? _deploymentDateTime;
        /// <summary>
        /// Set for the duration of the scheduling request, with a re-render on each side so the UI
        /// can show the busy state.
        /// </summary>
        private bool _isInProgress = false;
        /// <summary>
        /// Caches the template's customizable data. It stays null when the group has no template or
        /// the template has none, and in that case each dialog fetches it again.
        /// </summary>
        private CustomizableProductDataDTO? _groupCustomizableData = null;
        /// <summary>
        /// Flipped on every select-all click and pushed to every row, so it does not follow
        /// selections made row by row.
        /// </summary>
        private bool _isAllSelected { get; set; }

        protected override async Task OnInitializedAsync()
        {
            await RefreshProductGroupAssignmentsAsync();
        }

        private async Task RefreshProductGroupAssignmentsAsync()
        {
            // Looks up product details for each assignment concurrently and waits for all of them.
            // Task.WhenAll keeps the results in the same order as the assignments.
            var result = await Task.WhenAll((await _groupService.GetFilteredGroupAssignmentsAsync(ga => ga.GroupId == GroupVM.Id && ga.TargetType == EGroupAssignmentTargetType.Product)).Select(async productGroupAssignment =>
            {
                var product = (await _productService.GetFilteredItemsAsync(p => p.Id == productGroupAssignment.Id)).FirstOrDefault();
                return product != null ? new GroupAssignmentVM()
                {
                    Id = productGroupAssignment.Id,
                    TargetType = EGroupAssignmentTargetType.Product,
                    SerialNumber = product.SerialNumber,
                    Hostname = product.Hostname,
                    ProductId = product.Id,
                    AssignmentDateTime_Utc = productGroupAssignment.AssignmentDateTime_Utc,
                    FirmwareVersion = product.FirmwareVersion,
                    ReferenceConfigurationTemplateId = GroupVM.ReferenceConfigurationTemplateId,
                    CustomizationData = productGroupAssignment.CustomizationData,
                    CustomizationVersion = productGroupAssignment.CustomizationVersion,
                    DeploymentState = productGroupAssignment.DeploymentState,
                    ScheduledDeploymentDateTime_Utc = productGroupAssignment.ScheduledDeploymentDateTime_Utc
                } : null;
            }));

            _assignedProductGroupAssignmentVMs = result.Where(vm => vm != null).ToList();
        }

        private async Task RefreshGroupCustomizableProductData()
        {
            // Returns early once the data is cached, so the template is fetched at most once after
            // it has been found.
            if (_groupCustomizableData != null) return;

            if (GroupVM.ReferenceConfigurationTemplateId != null)
            {
                var rct = await _referenceConfigurationService.GetReferenceConfigurationTemplateAPI(GroupVM.ReferenceConfigurationTemplateId.Value);
                if (rct?.CustomizableData != null)
                    _groupCustomizableData = rct.CustomizableData;
            }
        }

        private async void UpdateDeployments()
        {
            // This is a lazy query over the live list, so it is evaluated again by Any, by the
            // foreach and by the Select that builds the request. All three see the same selection
            // because nothing changes IsSelected in between.
            var selectedGroupAssignmentVMs = _assignedProductGroupAssignmentVMs.Where(ga => ga.IsSelected);

            if (!selectedGroupAssignmentVMs.Any())
            {
                _toastService.ShowWarning(_localize["Please select at least one group assignment."]);
                return;
            }

            // Marks each selected row as in progress before the request, so the user sees which
            // rows were sent.
            foreach (var groupAssignment in selectedGroupAssignmentVMs)
                groupAssignment.StateDetails = _localize["In Progress"].Value;

            _isInProgress = true;
            StateHasChanged();

            // Sends one request for all selected rows, each with its current customization data
            // and version. A row reset by ResetCustomizationAsync therefore sends null data and a
            // null version.
            var response = await _groupService.ScheduleMultipleGroupDeploymentsAPI(new()
            {
                DeploymentDatas = selectedGroupAssignmentVMs.Select(ga => new GroupDeploymentUpdateDTO
                {
                    GroupAssignmentId = ga.Id,
                    CustomizationData = ga.CustomizationData,
                    CustomizationVersion = ga.CustomizationVersion
                }).ToArray(),
                ScheduledDeploymentDateTime_Utc = _deploymentDateTime?.ToUniversalTime(),
            });

            // A null response is passed on as null, which makes the handler show the "no response"
            // toast instead of updating rows.
            HandleDeploymentManagementResponses(response?.UpdateOperationResponses);

            _isInProgress = false;
            StateHasChanged();
        }

        protected void HandleDeploymentManagementResponses(UpdateOperationResponseDTO[]? updateOperationResponses)
        {
            if (updateOperationResponses != null)
            {
                foreach (var updateOperationResponse in updateOperationResponses)
                {
                    // Results are matched to rows by assignment id. A result whose id has no row
                    // is ignored, and a row with no result keeps its "In Progress" text.
                    var formVM = _assignedProductGroupAssignmentVMs.FirstOrDefault(ga => ga.Id == updateOperationResponse.ItemId);
                    if (formVM != null)
                    {
                        if (updateOperationResponse.IsUpdated)
                        {
                            // A successful update clears the pending-customization flag. On
                            // failure the flag stays set, so the row still shows unsent changes.
                            formVM.IsCustomizationUpdated = false;
                            formVM.StateDetails = $"Success";
                        }
                        else
                        {
                            formVM.StateDetails = $"Error : {updateOperationResponse.ErrorMessage}";
                        }
                    }
                }

                StateHasChanged();
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"]);
            }
        }

        private async Task OnSelectAllClicked()
        {
            // Toggles the select-all state. For example, the first click selects every row and the
            // second clears them all, whatever was selected before.
            _isAllSelected = !_isAllSelected;
            foreach (var groupAssignment in _assignedProductGroupAssignmentVMs)
            {
                groupAssignment.IsSelected = _isAllSelected;
            }

            StateHasChanged();
        }

        private async void UpdateCustomizationDataAsync()
        {
            await RefreshGroupCustomizableProductData();

            // Builds the dialog model from the cached template data with the CSV customization
            // method and the group name as inputs.
            var customizableProductDataVM = CustomizableProductDataVM.MapCustomizableProductData(_groupCustomizableData, true, true, ECustomizationMethod.Csv, GroupVM.Name);

            var title = _localize["Customization"];
            var modalParameters = new ModalParameters();
            modalParameters.Add("CustomizableDataVM", customizableProductDataVM);
            var modalResult = await _modalService.Show<GroupAssignmentCustomizationComponent>(title, modalParameters).Result;
            if (!modalResult.Cancelled)
            {
                // Only a returned CustomizableProductDataVM is applied. A non-cancelled result of
                // any other type changes no row but still triggers a re-render.
                if (modalResult.Data is CustomizableProductDataVM customizationSettingsDataVM)
                {
                    foreach (var ga in _assignedProductGroupAssignmentVMs)
                    {
                        // Asks the edited data for an entry keyed by this row's serial number. A
                        // null result means the dialog had nothing for this product, and the row
                        // is left unchanged.
                        var customizationUpdateRequestDTO = customizationSettingsDataVM.GetCustomizationUpdateRequestDTO(ga.SerialNumber);
                        if (customizationUpdateRequestDTO != null)
                        {
                            // Selecting the row here means the next UpdateDeployments sends the
                            // new customization without a separate selection step.
                            ga.IsSelected = true;
                            ga.IsCustomizationUpdated = true;
                            ga.CustomizationData = customizationUpdateRequestDTO;
                            ga.CustomizationVersion = customizationSettingsDataVM.CustomizationVersion;
                        }
                    }
                }

                StateHasChanged();
            }
        }

        private async void DisplayCustomizedDataAsync(GroupAssignmentVM groupAssignmentVM)
        {
            await RefreshGroupCustomizableProductData();

            // Merges the template's customizable data with this row's stored customization data,
            // then shows it read-only in the manual-method view. Nothing is changed after the
            // dialog closes.
            var customizedProductData = CustomizationFactory.GetCustomizedProductData(_groupCustomizableData, groupAssignmentVM.CustomizationData);
            var customizableProductDataVM = CustomizableProductDataVM.MapCustomizableProductData(customizedProductData, true, false, ECustomizationMethod.Manual, GroupVM.Name);
            var title = _localize["Customized data"];
            var modalParameters = new ModalParameters();
            modalParameters.Add("CustomizableDataVM", customizableProductDataVM);
            await _modalService.Show<CustomizedGroupAssignmentDataComponent>(title, modalParameters).Result;

        }

        private async void ResetCustomizationAsync(GroupAssignmentVM groupAssignmentVM)
        {
            // Clearing the data and version while marking the row selected and updated queues a
            // reset. The cleared values are only sent when UpdateDeployments runs next.
            groupAssignmentVM.IsSelected = true;
            groupAssignmentVM.IsCustomizationUpdated = true;
            groupAssignmentVM.CustomizationData = null;
            groupAssignmentVM.CustomizationVersion = null;
            StateHasChanged();
        }
    }
}
