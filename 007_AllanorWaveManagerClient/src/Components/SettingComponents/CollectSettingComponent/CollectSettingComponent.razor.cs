/*
 * Shows the reference configurations. On first render it reads the authentication state, starts
 * the SignalR hub if it is not connected, and loads the configurations through
 * ReferenceConfigurationService. It then takes the service's list into ListReferenceConfiguration.
 * After that, OnListReferenceConfigurationUpdated re-renders the view whenever the service raises
 * ListReferenceConfigurationsUpdated. That subscription is made once, after the initial load.
 */
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ReferenceConfigurationCreationComponent;
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.AuthServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.LocalizerServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurationDTOs;
using Allanor.WaveManager.Shared.DTO.UsersDTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;

namespace Allanor.WaveManager.Client.Components.SettingComponents.CollectSettingComponent;

/// <summary>
/// The component responsible for collecting the events, alarms, notifications, and measurements from wave.
/// </summary>
public partial class CollectSettingComponent
{
    [CascadingParameter]
    public UserDTO? CurrentUser { get; set; }
    [CascadingParameter]
    public bool IsAdmin { get; set; }

    /// <summary>
    /// Empty until the first render finishes loading; after that it is set from
    /// ListReferenceConfigurations.
    /// </summary>
    List<ReferenceConfigurationDTO> ListReferenceConfiguration { get; set; } = new();

    /// <summary>
    /// It only re-renders and does not read ListReferenceConfigurations again, so this property
    /// keeps the value assigned on the first render.
    /// </summary>
    private async void OnListReferenceConfigurationUpdated(
        object? sender,
        EventArgs e
    )
    {
        await InvokeAsync(StateHasChanged);
    }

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

            // Starts the hub only when it is not already connected; a failed start throws out of
            // OnAfterRenderAsync, because there is no catch here.
            if (HubConnection != null && HubConnection.State is not HubConnectionState.Connected)
                await HubConnection.StartAsync();

            await ReferenceConfigurationService.RetrieveReferenceConfigurationsAsync();
            ListReferenceConfiguration = ReferenceConfigurationService.ListReferenceConfigurations;

            ReferenceConfigurationService.ListReferenceConfigurationsUpdated +=
                OnListReferenceConfigurationUpdated;

            await InvokeAsync(StateHasChanged);
        }
    }
}
