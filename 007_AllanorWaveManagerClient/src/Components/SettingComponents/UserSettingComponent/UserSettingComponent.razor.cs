/*
 * Lists groups for selection. The first render loads them through GroupService into Groups and
 * subscribes to ListGroupsUpdated for re-renders. HandleSelectAll sets IsSelected on every loaded
 * group to the same value and re-renders.
 */
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.HttpServices.GroupServices;
using Allanor.WaveManager.Client.Services.LocalizerServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.GroupDTOs;
using Microsoft.AspNetCore.Components;
using System.Reflection.Metadata;
using System.Web;

namespace Allanor.WaveManager.Client.Components.SettingComponents.UserSettingComponent;

/// <summary>
/// The component responsible for selecting an object in the account management component.
/// </summary>
public partial class UserSettingComponent
{
    /// <summary>
    /// Empty until RetrieveAllGroups runs on the first render; HandleSelectAll does nothing to an
    /// empty list but still re-renders.
    /// </summary>
    private List<GroupDTO> Groups { get; set; } = new();

    private readonly string ClassDiv = "grid-container-user result-div";

    /// <summary>
    /// Both ids are parsed once, when the component instance is created; malformed text would throw
    /// FormatException at construction.
    /// </summary>
    readonly Guid DevGroupId =
        Guid.Parse("CFD533B9-3B44-41C3-A37F-E8A88A52A074");

    readonly Guid ServiceGroupId =
        Guid.Parse("29146692-AFA1-488D-B259-80BCC7D66513");

    #region SignalR variables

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

            // Groups are loaded before the subscription, so the update handler is attached only
            // once the initial data is present.
            await RetrieveAllGroups();

            GroupService.ListGroupsUpdated += OnListGroupsUpdated;

            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Retrieve all groups from database.
    /// </summary>
    private async Task RetrieveAllGroups()
    {
        await GroupService.RetrieveGroupsAsync();
        // Groups takes whatever ListGroups holds once the retrieval has been awaited.
        Groups = GroupService.ListGroups;
    }

    /// <summary>
    /// A true state selects every group and false clears every selection; groups loaded later keep
    /// their own IsSelected values.
    /// </summary>
    private async Task HandleSelectAll(bool state)
    {
        if (state)
        {
            foreach (var group in Groups)
                group.IsSelected = true;
        }
        else
        {
            foreach (var group in Groups)
                group.IsSelected = false;
        }

        await InvokeAsync(StateHasChanged);
    }
}
