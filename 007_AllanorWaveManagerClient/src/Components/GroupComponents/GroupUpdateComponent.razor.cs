/*
 * Loads the data an edit-group dialog needs, lets the user edit a separate copy of the group, and
 * sends that copy to the server on save. Initialization first gathers the group's own id and the
 * ids of all its recursive children, then fetches every other group as a possible parent. It also
 * loads all firmwares and the reference configurations of the configuration-template type. The
 * copy is wrapped in an EditContext. On save, a successful update writes the copy back to the
 * parameter and closes the modal; any other outcome shows an error toast.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.FirmwareServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public partial class GroupUpdateComponent : ComponentBase
{
    #region Attributes
    private EditContext _editContext = null!;
    private GroupVM _groupVM = null!;
    private List<GroupVM> _possibleParentGroupVMs = null!;
    private List<FirmwareDTO> _firmwares = null!;
    private List<ReferenceConfigurationDTO> _referenceConfigurationTemplates = null!;
    private bool _isInProgress = false;
    #endregion

    #region Properties
    [CascadingParameter] private Blazored.Modal.BlazoredModalInstance _blazoredModalInstance { get; set; } = null!;
    [Parameter] public GroupVM GroupVM { get; set; } = null!;

    #region Inject
    [Inject] private IStringLocalizer<GroupUpdateComponent> _localize { get; set; } = null!;
    [Inject] private FirmwareService _firmwareService { get; set; } = null!;
    [Inject] private ReferenceConfigurationService _referenceConfigurationService { get; set; } = null!;
    [Inject] private Blazored.Toast.Services.IToastService _toastService { get; set; } = null!;
    [Inject] private GroupService _groupService { get; set; } = null!;
    [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    #endregion // Inject
    #endregion // Properties

    #region Initialization
    protected override async Task OnInitializedAsync()
    {
        // The group itself is excluded together with all its descendants, because choosing any of
        // them as the parent would make the group its own ancestor.
        List<int> recurssiveGroupChilds = [GroupVM.Id];
        recurssiveGroupChilds.AddRange((await _groupService.GetRecursiveChildrenOfAsync(GroupVM.Id)).Select(group => group.Id));
        GroupDTO[] groups = await _groupService.GetFilteredItemsAsync(g => !recurssiveGroupChilds.Contains(g.Id));
        _possibleParentGroupVMs = groups.Select(x => new GroupVM(x)).ToList();

        FirmwareDTO[] firmwares = await _firmwareService.GetAllItemsAsync();
        _firmwares = firmwares.ToList();
        
        ReferenceConfigurationDTO[] referenceConfigurations = await _referenceConfigurationService.GetFilteredItemsAsync(rc => rc.Type == Shared.Enums.EReferenceConfigurationType.ConfigurationTemplate);
        _referenceConfigurationTemplates = referenceConfigurations.ToList();

        // The copy constructor builds a new GroupDTO, so form edits don't reach the caller's
        // object. If the dialog closes without a successful save, the original stays unchanged.
        _groupVM = new GroupVM(GroupVM);
        _editContext = new EditContext(_groupVM);
    }
    #endregion // Initialization

    #region Event handlers
    public async void OnSaveClicked(MouseEventArgs args)
    {
        // StateHasChanged runs before the await so the in-progress state is rendered while the
        // request is pending.
        _isInProgress = true;
        StateHasChanged();
        UpdateOperationResponseDTO? response = await _groupService.UpdateItemAPI((GroupDTO)_groupVM);

        if (response != null)
        {
            if (response.IsUpdated)
            {
                // Only this component's parameter property is re-pointed to the edited copy. The
                // caller's own reference is not modified by this assignment.
                GroupVM = _groupVM;
                _toastService.ShowSuccess(_localize["The group information has been successfully updated."]);
                await _blazoredModalInstance.CloseAsync();
            }
            else
            {
                // The server's error message is concatenated into the localizer key, so this text
                // is looked up as a whole string.
                _toastService.ShowError(_localize["An error has occured, error " + response.ErrorMessage]);
            }
        }
        else
        {
            _toastService.ShowError(_localize["No response from server"]);
        }
        
        // Reached after every outcome, including the success path where the modal has already been
        // closed.
        _isInProgress = false;
        StateHasChanged();

    }
    #endregion // Event handlers
}
