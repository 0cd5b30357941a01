/*
 * Drives a modal dialog that creates a new group. On initialisation it loads the existing groups,
 * the firmwares and the reference configurations of type ConfigurationTemplate, then binds an
 * empty GroupVM to an EditContext. When create is clicked, that view model is posted to the group
 * service and the outcome is reported with a toast. On success the modal closes, and a progress
 * flag is set and cleared around the request.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.FirmwareServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Blazored.Modal;
using Blazored.Toast.Services;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public partial class GroupCreationComponent
{
    /// <summary>
    /// Supplied by the enclosing Blazored modal and used only to close the dialog after a
    /// successful creation.
    /// </summary>
    [CascadingParameter] private BlazoredModalInstance _blazoredModalInstance { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private IStringLocalizer<GroupCreationComponent> _localize { get; set; }
    [Inject] private FirmwareService _firmwareService { get; set; }
    [Inject] private ReferenceConfigurationService _referenceConfigurationService { get; set; }
    [Inject] private GroupService _groupService { get; set; }
    [Inject] private IToastService _toastService { get; set; }

    // Texts of the creation dialog as the group settings tab opens it (for a group or a zone).
    [Parameter] public string Subtitle { get; set; }
    [Parameter] public string Name { get; set; }
    [Parameter] public string Description { get; set; }
    [Parameter] public string IconPath { get; set; }
    [Parameter] public string ValidationMessage { get; set; }
    [Parameter] public bool IsGroup { get; set; }

    private EditContext _editContext;
    private GroupVM _groupVM;
    private List<GroupVM> _currentGroupVMs;
    private List<FirmwareDTO> _firmwares;
    /// <summary>
    /// Holds only reference configurations whose Type is ConfigurationTemplate, as filtered in
    /// OnInitializedAsync.
    /// </summary>
    private List<ReferenceConfigurationDTO> _referenceConfigurationTemplates;
    /// <summary>
    /// True from the start of OnCreateClicked until its response has been handled.
    /// </summary>
    private bool _isInProgress;

    /// <summary>
    /// The three loads run one after another, and the empty view model and its EditContext are
    /// built only after all of them return.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var groups = await _groupService.GetAllItemsAsync();
        _currentGroupVMs = groups.Select(x => new GroupVM(x)).ToList();

        var firmwares = await _firmwareService.GetAllItemsAsync();
        _firmwares = firmwares.ToList();

        var templates = await _referenceConfigurationService.GetFilteredItemsAsync(rc =>
            rc.Type == Shared.Enums.EReferenceConfigurationType.ConfigurationTemplate);
        _referenceConfigurationTemplates = templates.ToList();

        var groupDTO = new GroupDTO();
        _groupVM = new GroupVM(groupDTO);
        // The EditContext wraps the same GroupVM instance that OnCreateClicked posts, so the
        // form's edits are what gets sent.
        _editContext = new EditContext(_groupVM);
    }

    private async Task OnCreateClicked()
    {
        _isInProgress = true;
        // Re-renders before the await so the in-progress state shows while the request is pending.
        StateHasChanged();

        var createOperationResponseDTO = await _groupService.CreateItemAPI(_groupVM);

        // A null response is reported as no answer from the server; otherwise IsCreated picks
        // success or error.
        if (createOperationResponseDTO != null)
        {
            if (createOperationResponseDTO.IsCreated)
            {
                _toastService.ShowSuccess(_localize["A new group has been created."]);
                // The modal closes only on success; after an error it stays open for another
                // attempt.
                await _blazoredModalInstance.CloseAsync();
            }
            else
            {
                // The interpolated text, including the server's message, is itself the localizer
                // key.
                _toastService.ShowError(_localize[$"An error has occured, error {createOperationResponseDTO.ErrorMessage}"]);
            }
        }
        else
        {
            _toastService.ShowError(_localize["No response from server"]);
        }

        // Reached after every outcome, including after the modal has been closed.
        _isInProgress = false;
        StateHasChanged();
    }
}
