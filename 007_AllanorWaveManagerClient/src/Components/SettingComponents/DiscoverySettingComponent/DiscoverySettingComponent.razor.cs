using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.HttpServices.ControlServices;
using Allanor.WaveManager.Client.Services.HttpServices.DetectorServices;
using Allanor.WaveManager.Client.Services.HttpServices.LayoutServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Services.LocalizerServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.ControlDTOs;
using Allanor.WaveManager.Shared.DTO.UsersDTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System.Web;

namespace Allanor.WaveManager.Client.Components.SettingComponents.DiscoverySettingComponent;
/// <summary>
/// The component responsible for selecting an object in the account management component.
/// </summary>
public partial class DiscoverySettingComponent : ComponentBase, IDisposable
{
    [CascadingParameter]
    public UserDTO? CurrentUser { get; set; }

    [CascadingParameter]
    public bool IsAdmin { get; set; }

    [Parameter]
    public List<DiscoveryControlDTO> ListDiscoveryControls { get; set; } = new();

    /// <summary>
    /// Non-admins see only the discovery controls whose group name matches their own.
    /// </summary>
    public List<DiscoveryControlDTO> ListDiscoveryControlsView =>
        !IsAdmin
            ? ListDiscoveryControls.Where(x => x.Group.Name == CurrentUser.Group.Name).ToList()
            : ListDiscoveryControls;

    List<LayoutDTO> ListLayouts { get; set; } = new();

    public DiscoveryControlUpdateConfirmationDTO DiscoveryControlUpdateConfirmationDTO = new();

    bool SubmitIsEnabled;
    bool CreateNewDiscoveryControlRowActive;

    private DiscoveryControlUpdateConfirmationDTO? _tmpdto = null;

    #region SignalR variables

    /// <summary>
    /// Clears the temporary form copy, so new controls from the server take its place.
    /// </summary>
    private async void OnDiscoveryControlsUpdated(object? sender, EventArgs e)
    {
        _tmpdto = null;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Closes the new-row editor once an AdvertisingMode update reaches the Processed state.
    /// </summary>
    private async void OnLaunchRequestNotPlacedComponentUpdated(object? sender, EventArgs e)
    {
        if (UpdateService is not null)
        {
            if (sender is string id)
                RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(Guid.Parse(id));
            else
                RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(UpdateService.SingleUpdate.Id);
        }

        if (
            RequestedUpdate != null
            && RequestedUpdate.ObjectType.Name.Equals("AdvertisingMode")
            && RequestedUpdate.Estate.Id == EState.Processed.ToGuid()
        )
        {
            CreateNewDiscoveryControlRow(false);
            _ = InvokeAsync(StateHasChanged);
        }
    }

    private async void OnNotPlacedComponentUpdated(object? sender, EventArgs e)
    {
        if (UpdateService is not null)
        {
            if (sender is string id)
                RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(Guid.Parse(id));
            else
                RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(UpdateService.SingleUpdate.Id);
        }

        _ = InvokeAsync(StateHasChanged);
    }

    #endregion 

    /// <summary>
    /// Event launched when the component is initialized and once every render.
    /// </summary>
    /// <param name="firstRender">Is the first render of the component.</param>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            if (Status is not null)
                (await Status.GetStateAsync()).User.Identity!.IsAuthenticated.PeekIsAuthenticated();

            await RetrieveAllLayoutsAsync();

            DiscoveryControlService.DiscoveryControlsCreated +=
                OnDiscoveryControlsUpdated;

            LayoutService.Updated +=
                OnLayoutsUpdated;

            SignalManager.RequestNotPlacedComponentUpdated +=
                OnLaunchRequestNotPlacedComponentUpdated;

            SignalManager.NotPlacedComponentUpdated +=
                OnNotPlacedComponentUpdated;

            // Toggles rather than setting true, so this must run only once, on the first render.
            SubmitIsEnabled = !SubmitIsEnabled;

            _ = InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Boolean that return wether or not the discovery control is managed by the user.
    /// </summary>
    /// <returns> The boolean </returns>
    public bool IsNotUsersGroup(ListDetectorConfigurationsDTO detectorrConfiguration)
    {
        return IsAdmin || detectorrConfiguration.Group.Name == CurrentUser.Group.Name;
    }

    /// <summary>
    /// Boolean that return wether or not the discovery control is managed by the user.
    /// </summary>
    /// <returns> The boolean </returns>
    public bool IsReferenceConfigurationUserAllowed()
    {
        if (!IsAdmin)
        {
            foreach (var component in ListDiscoveryControlsView)
            {
                if (component.ReferenceConfiguration.Id is not null)
                {
                    if (
                        ListReferenceConfigurations.ContainsKey((Guid)component.ReferenceConfiguration.Id)
                        && ListReferenceConfigurations[(Guid)component.ReferenceConfiguration.Id].Group.Name
                        != CurrentUser.Group.Name
                    )
                        return false;
                }
            }

            return true;
        }
        return true;
    }

    /// <summary>
    /// Boolean that return wether or not the detection alarm assigned is managed by the user.
    /// </summary>
    /// <returns> The boolean </returns>
    public bool IsNotAlarmSettingUserAllowed(Guid AlarmId)
    {
        if (ListDiscoveryControls.Count > 0)
            if (
                ListDiscoveryControls[0].ListDetectorConfigurations.Count > 0
                && ListDiscoveryControls[0].ListDetectorConfigurations[0].ListAlarmSettings.Count > 0
            )
                if (ListDiscoveryControlsView.Count > 0 && ListDiscoveryControlsView[0].ReferenceConfiguration.Group.Name != CurrentUser.Group.Name)
                    return true;

        return false;
    }

    /// <summary>
    /// Boolean that return wether or not the alert layout assigned is managed by the user.
    /// </summary>
    /// <returns> The boolean </returns>
    public bool IsUsersAlertLayout()
    {
        if (CurrentUser.Group.Id != null)
            if (ListAlertLayouts.TryGetValue((Guid)CurrentUser.Group.Id, out var layoutId))
            {
                foreach (var layout in ListLayouts)
                    if (layout.Id == layoutId && layout.IdentifierName == "No layout")
                        return false;

                return true;
            }
        return false;
    }

    /// <summary>
    /// Boolean that return wether or not the current user has checked his assigned layout as an alert type.
    /// </summary>
    /// <returns> The boolean </returns>
    public bool IsAlertLayoutChoosen()
    {
        if (CurrentUser.Group.Id != null)
            if (ListAlertLayouts.TryGetValue((Guid)CurrentUser.Group.Id, out var layoutId))
                foreach (var discoveryControl in ListDiscoveryControlsView)
                    if (discoveryControl.Layout.Id == layoutId)
                        return true;
        return false;
    }

    /// <summary>
    /// Boolean that return wether or not the advertising mode is choosen.
    /// </summary>
    /// <returns>The boolean </returns>
    public bool IsTextboxShow()
    {
        return DiscoveryControlUpdateConfirmationDTO.IsAdvertisingModeChecked;
    }
}
