/*
 * Lets a modal rename a group and save the change through the group service. At initialisation it
 * copies the GroupVM parameter, and the user's edits go to that copy. The save sends the copy to
 * the server. Only when the server reports the update does the component replace GroupVM, show the
 * success toast and close the modal with the copy as its result. Otherwise it shows an error toast
 * and keeps the modal open.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.Enums;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public partial class GroupRenamingComponent : ComponentBase
{
    #region Fields

    GroupVM? _tmpGroupVM;

    #endregion

    #region Parameters

    [CascadingParameter] private BlazoredModalInstance _blazoredModalInstance { get; set; } = default!;

    [Parameter]
    public string? Subtitle { get; set; }

    [Parameter]
    public string? Name { get; set; }

    [Parameter]
    public string? Description { get; set; }

    [Parameter]
    public string? IconPath { get; set; }

    [Parameter]
    public string? ValidationMessage { get; set; }

    [Parameter]
    public GroupVM? GroupVM { get; set; }

    [Inject]
    private IStringLocalizer<GroupRenamingComponent> _localize { get; set; } = default!;

    [Inject]
    private IToastService _toastService { get; set; } = default!;

    [Inject]
    private GroupService _groupService { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    #endregion

    #region Methods Override

    protected override void OnInitialized()
    {
        // Edits go to this copy rather than to the parameter; GroupVM is reassigned only after a
        // successful save. The caller must pass GroupVM before initialisation.
        _tmpGroupVM = new GroupVM(GroupVM!);
        base.OnInitialized();
    }

    #endregion
    #region Tasks

    private async Task SaveGroupName()
    {
        // The edited copy is converted to a GroupDTO for the update request.
        UpdateOperationResponseDTO response = await _groupService.UpdateItemAPI((GroupDTO)_tmpGroupVM!);
        if (response != null)
        {
            if (response.IsUpdated)
            {
                GroupVM = _tmpGroupVM; //Update object if and only if no server error is triggered
                _toastService.ShowSuccess(ValidationMessage);
                await _blazoredModalInstance.CloseAsync(ModalResult.Ok(_tmpGroupVM));
            }
            else
            {
                // A rejected update leaves the modal open so the user can retry. The server's
                // error text becomes part of the localizer key.
                _toastService.ShowError(_localize[$"An error has occured, error {response.ErrorMessage}"]);
            }
        }
        else
        {
            // A null response is treated as the server not answering, and the modal stays open.
            _toastService.ShowError(_localize[$"No response from server"]);
        }
    }




    #endregion
}
