/*
 * Builds reference-configuration update requests, sends them, and reacts to the pushed results for
 * the request it launched. CreateNewReferenceConfiguration and LaunchReferenceConfiguration both
 * pass ReferenceConfigurationCreationForm to UpdateService. When a non-empty id comes back, they
 * ask SignalManager to watch that update and raise NotPlacedComponentUpdated when it changes. Only
 * LaunchReferenceConfiguration stores the id in LaunchRequestUpdateId. OnNotPlacedComponentUpdated
 * acts only on updates whose IdReachedByUpdate equals that id, so a launch must come before any
 * popup refresh. On three root instances, the launch first fills in a configuration type when the
 * form has none.
 */
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ReferenceConfigurationDetailsComponent;
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ReferenceConfigurationShowComponent;
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.AuthServices;
using Allanor.WaveManager.Client.Services.HttpServices.DetectorTypeServices;
using Allanor.WaveManager.Client.Services.HttpServices.GroupServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationTypeServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Services.LocalizerServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.DetectorTypeDTOs;
using Allanor.WaveManager.Shared.DTO.GroupDTOs;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurationDTOs;
using Allanor.WaveManager.Shared.DTO.UsersDTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Reflection.Metadata;
using System.Text.Json;
using System.Web;
using static Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices.ReferenceConfigurationService;

namespace Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ReferenceConfigurationCreationComponent;

/// <summary>
/// The component responsible to update the reference configuration and detector configuration's variables.
/// </summary>
public partial class ReferenceConfigurationCreationComponent
{
    [CascadingParameter]
    public UserDTO? CurrentUser { get; set; }

    [CascadingParameter]
    public bool IsAdmin { get; set; }

    /// <summary>
    /// Supplies the CFGTable name written into the form when LaunchReferenceConfiguration fills an
    /// empty type. Its CFGTable is read directly there, so it must be set before a launch on the
    /// listed roots.
    /// </summary>
    [Parameter]
    public DetectorTypeDTO _DetectorTypeDTO { get; set; }

    /// <summary>
    /// Card wrapper that is recoloured for failed entries and re-rendered at the end of every
    /// NotPlacedComponentUpdated handling, whether or not anything matched.
    /// </summary>
    public Wrapper_ReferenceConfigurationCardComponent WrapperRef { get; set; }

    /// <summary>
    /// Sent unchanged by both send methods. LaunchReferenceConfiguration may replace its
    /// ReferenceConfigurationType before sending.
    /// </summary>
    ReferenceConfigurationCreationFormDTO? ReferenceConfigurationCreationForm { get; set; } = new();

    /// <summary>
    /// Holds Guid.Empty until a launch returns a non-empty id. It is then the only value that lets
    /// OnNotPlacedComponentUpdated refresh the popup.
    /// </summary>
    Guid LaunchRequestUpdateId { get; set; }

    /// <summary>
    /// Recomputed from the service's current list on every read, so the names follow the service
    /// without any refresh call here.
    /// </summary>
    public List<string> ReferenceConfigurationTypes =>
        ReferenceConfigurationTypeService.ReferenceConfigurationTypesCreated.Select(x => x.Name)
            .ToList();

    #region SignalR variables

    /// <summary>
    /// An async void signature is what the event handler needs. InvokeAsync moves StateHasChanged
    /// onto the renderer's context, because the event may be raised from elsewhere.
    /// </summary>
    private async void OnDetectorTypeSelectableChanged(object? sender, EventArgs e)
    {
        await InvokeAsync(StateHasChanged);
    }

    private async void OnLaunchRequestNotPlacedComponentUpdated(object? sender, EventArgs e)
    {
    }

    private async void OnNotPlacedComponentUpdated(object? sender, EventArgs e)
    {
        // Stays empty except in the Failed branch, so the Executing and Validated popups receive
        // "" as their second argument.
        string newValue = "";
        
        if (UpdateService is not null)
        {
            // A string sender is parsed as the update id, and Guid.Parse throws FormatException if
            // it is not GUID text. Any other sender falls back to the id of
            // UpdateService.SingleUpdate.
            if (sender is string id)
                RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(Guid.Parse(id));
            else
                RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(UpdateService.SingleUpdate.Id);
        }

        // Ignores results for updates this component did not launch; LaunchRequestUpdateId is the
        // filter.
        if (RequestedUpdate is not null && RequestedUpdate.IdReachedByUpdate.Equals(LaunchRequestUpdateId))
        {
            switch (RequestedUpdate.Group.Id)
            {
                // Only updates belonging to the current user's group go on to the state switch;
                // all others fall to the default branch.
                case Guid id when id == CurrentUser.Group.Id:
                    switch (RequestedUpdate.Estate.Id)
                    {
                        case Guid estateId when estateId.Equals(EState.Executing.ToGuid()):
                            UpdateService.RefreshLaunchRequestPopup(EState.Executing.ToString(), "");
                            break;
                        case Guid estateId when estateId.Equals(EState.Validated.ToGuid()):
                            UpdateService.RefreshLaunchRequestPopup(EState.Validated.ToString(), "");

                            break;
                        case Guid estateId when estateId.Equals(EState.Failed.ToGuid()):
                            
                            // NewValue is JSON for an array of detector configurations, and the
                            // first element's reference configuration type name becomes the popup
                            // text. Malformed JSON throws JsonException, and an empty array makes
                            // the [0] index throw.
                            if (RequestedUpdate != null)
                                newValue = JsonSerializer.Deserialize<ListDetectorConfigurationsWithoutInputModeDTO[]>(
                                    RequestedUpdate.NewValue
                                )[0]
                                    .ReferenceConfiguration.ReferenceConfigurationType.Name;

                            UpdateService.RefreshLaunchRequestPopup(EState.Failed.ToString(), newValue);

                            // Recolours the card of each entry in ListUpdateByIps that has a Dcr,
                            // belongs to the user's group and is in the Failed state. Each colour
                            // call is queued through InvokeAsync and not awaited.
                            foreach (var group in UpdateService.ListUpdateByIps)
                            {
                                if (
                                    group.Dcr is not null
                                    && group.Group.Id is not null
                                    && group.Group.Id == CurrentUser.Group.Id
                                    && group.Estate.Id == EState.Failed.ToGuid()
                                )
                                {
                                    _ = InvokeAsync(
                                        () =>
                                            WrapperRef.WrapperUpdateColor(
                                                (Guid)group.IdReachedByUpdate
                                            )
                                    );
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        // Runs for every event, matched or not, so the wrapper always re-renders after an update
        // is fetched.
        await InvokeAsync(WrapperRef.StateHasChanged);
    }

    #endregion

    /// <summary>
    /// Send the request to the api to update the reference configuration type.
    /// </summary>
    public async Task CreateNewReferenceConfiguration()
    {
        if (UpdateService is not null)
        {
            // The returned id identifies the created update; Guid.Empty means there is nothing to
            // watch.
            Guid id = 
                await UpdateService.CreateAndSendGroupUpdateRequestAsync(
                    ReferenceConfigurationCreationForm,
                    TableNameason.ReferenceConfiguration.ConvertToString());

            // Unlike LaunchReferenceConfiguration, this does not store the id, so the handler's
            // LaunchRequestUpdateId filter will not match this request.
            if (id != Guid.Empty)
                _ = SignalManager.RequestedUpdateResult(
                    id,
                    SignalManager.NotPlacedComponentUpdated,
                    $"{RequestedUpdateResultPath}/ReferenceConfiguration/"
                );
        }
    }

    /// <summary>
    /// Send the request to the api to update the reference configuration type.
    /// </summary>
    public async Task LaunchReferenceConfiguration()
    {
        // The default type is only filled in on these three root instances; on any other root the
        // form is sent as it stands.
        if (
            SignalManager.Root == RootInstance.ExpoCPost24
            || SignalManager.Root == RootInstance.ExpoWvd
            || SignalManager.Root == RootInstance.ExpoStl1sl2
        )
        {
            // An empty type id means no type was chosen in the form.
            if (ReferenceConfigurationCreationForm.ReferenceConfigurationType.Id == Guid.Empty)
            {
                if (!IsAdmin)
                {
                    // A non-admin user gets the group member's CFGTable as the type id. Its text
                    // must parse as a GUID, or Guid.Parse throws FormatException.
                    ReferenceConfigurationCreationForm.ReferenceConfigurationType = new()
                    {
                        Name = _DetectorTypeDTO.CFGTable.ToString(),
                        Id = Guid.Parse(CurrentUser.GroupMember.CFGTable.ToString()),
                    };
                }
                else
                {
                    // An admin gets the fixed CFGTableDefault id instead of a group-specific one.
                    ReferenceConfigurationCreationForm.ReferenceConfigurationType = new()
                    {
                        Name = _DetectorTypeDTO.CFGTable.ToString(),
                        Id = CFGTable.CFGTableDefault.ToGuid(),
                    };
                }
            }
        }

        if (UpdateService is not null)
        {
            Guid id = await UpdateService.CreateAndSendGroupUpdateRequestAsync(
                ReferenceConfigurationCreationForm,
                TableNameason.ReferenceConfiguration.ConvertToString()
            );

            if (id != Guid.Empty)
            {
                // Stored before the watch starts, so a result that arrives quickly already passes
                // the id filter in OnNotPlacedComponentUpdated.
                LaunchRequestUpdateId = id;
                _ = SignalManager.RequestedUpdateResult(
                    id,
                    SignalManager.NotPlacedComponentUpdated,
                    $"{RequestedUpdateResultPath}/ReferenceConfiguration/"
                );
            }
        }
    }
}
