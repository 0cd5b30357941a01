/*
 * Code-behind for a component that displays a group passed in as GroupVM by its parent; it holds
 * no logic of its own.
 */
using Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.GroupComponents;

public partial class GroupViewComponent : ComponentBase
{
    #region Parameters

    [Parameter]
    public GroupVM GroupVM { get; set; } = default!;

    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    #endregion
}
