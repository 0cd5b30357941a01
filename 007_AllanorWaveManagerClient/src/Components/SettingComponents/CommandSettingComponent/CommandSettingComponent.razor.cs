/*
 * Renders the detector configurations passed in by the parent and switches between two table
 * layouts. UseSecondTable flips IsSecondTable and queues a re-render.
 */
using Allanor.WaveManager.Shared.DTO.Requests;
using Microsoft.AspNetCore.Components;
using System.Net.NetworkInformation;
using static Allanor.WaveManager.Client.Pages.SettingPage.AccountSettingPage;

namespace Allanor.WaveManager.Client.Components.SettingComponents.CommandSettingComponent;

/// <summary>
/// Page to manage the devices of the user and send command.
/// </summary>
public partial class CommandSettingComponent
{
    [Parameter]
    public List<ListDetectorConfigurationsDTO>? ListDetectorConfig { get; set; }

    private bool IsSecondTable { get; set; } = false;
    /// <summary>
    /// Always false, so any markup branch that depends on it never takes the three-row layout.
    /// </summary>
    private bool ThreeRowsLayout => false;

    private readonly string ClassDiv = "macro-div grid-container-command-table-invalid result-div";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Forces one extra render right after the first one.
            await InvokeAsync(StateHasChanged);
        }
    }

    protected void UseSecondTable()
    {
        IsSecondTable = !IsSecondTable;

        // The re-render is queued and not awaited, so UseSecondTable returns before the view
        // updates.
        _ = InvokeAsync(StateHasChanged);
    }
}
