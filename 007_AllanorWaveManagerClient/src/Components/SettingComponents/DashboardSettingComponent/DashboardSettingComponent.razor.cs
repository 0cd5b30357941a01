/*
 * Displays real-time statuses from the Events parameter. After checking the authentication state
 * on the first render, it subscribes to EventService.EventsCreated and then re-renders each time
 * new events are reported.
 */
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.AuthServices;
using Allanor.WaveManager.Client.Services.HttpServices.EventServices;
using Allanor.WaveManager.Client.Services.LocalizerServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.DashboardDTOs;
using Allanor.WaveManager.Shared.DTO.UsersDTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;

namespace Allanor.WaveManager.Client.Components.SettingComponents.DashboardSettingComponent;
/// <summary>
/// The component responsible to display the real time status.
/// </summary>
public partial class DashboardSettingComponent : ComponentBase
{
    [Parameter]
    public List<Event> Events { get; set; }

    [CascadingParameter]
    public UserDTO? CurrentUser { get; set; }

    [CascadingParameter]
    public bool IsAdmin { get; set; }

    private readonly string ClassDiv = "grid-container-statuses result-div";

    #region SignalR Utils
    /// <summary>
    /// An async void signature is needed for the event handler. InvokeAsync moves StateHasChanged
    /// onto the renderer's context, whichever thread raised the event.
    /// </summary>
    private async void OnNewDashboardEventAdded(object? sender, EventArgs e)
    {
        await InvokeAsync(StateHasChanged);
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

            // Subscribed only on the first render, so the handler is attached once per instance.
            EventService.EventsCreated += OnNewDashboardEventAdded;
            await InvokeAsync(StateHasChanged);
        }
    }
}
