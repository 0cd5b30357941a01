/*
 * Shows the group management view and re-renders whenever GroupService raises ListGroupsUpdated.
 * The subscription is made once, on the first render, after the authentication state is read.
 */
using Allanor.WaveManager.Client.Components.ReferenceConfigurationComponents.ReferenceConfigurationCreationComponent;
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.HttpServices.DetectorServices;
using Allanor.WaveManager.Client.Services.HttpServices.GroupServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Services.HttpServices.UserServices;
using Allanor.WaveManager.Client.Services.LocalizerServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.DetectorTypeDTOs;
using Allanor.WaveManager.Shared.DTO.GroupDTOs;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.UsersDTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.WaveManager.Client.Components.SettingComponents.GroupSettingComponent;
/// <summary>
/// Page to manage the groups.
/// </summary>
public partial class GroupSettingComponent
{
    [CascadingParameter]
    public UserDTO? CurrentUser { get; set; }

    /// <summary>
    /// Not a cascading parameter like the other setting components use. It is never assigned in
    /// this class, so it keeps its default of false unless something sets it.
    /// </summary>
    private bool IsAdmin { get; set; }

    #region SignalR variables

    /// <summary>
    /// The handler ignores its sender and arguments and only schedules a re-render through
    /// InvokeAsync.
    /// </summary>
    private async void OnListGroupsUpdated(object? sender, EventArgs e)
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

            // Attached after the authentication read on the first render, so the group list view
            // only tracks updates from then on.
            GroupService.ListGroupsUpdated += OnListGroupsUpdated;
            await InvokeAsync(StateHasChanged);
        }
    }
}
