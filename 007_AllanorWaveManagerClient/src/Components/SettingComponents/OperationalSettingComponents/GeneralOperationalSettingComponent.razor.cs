/*
 * Blazor code-behind that takes an operational setting object and a change callback from its
 * parent, and injects a localizer for its text.
 */
using System.ComponentModel.DataAnnotations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.SettingComponents.OperationalSettingComponents;

public partial class GeneralOperationalSettingComponent   : ComponentBase
{
    #region Parameters
    [Parameter]
    public OperationalSettingDTO CurrentOperationalSetting { get; set; }
    /// <summary>
    /// The callback carries no argument, so the parent learns only that a change happened, not
    /// which value changed.
    /// </summary>
    [Parameter]
    public EventCallback OnSettingChanged { get; set; }
    #endregion Parameters

    /// <summary>
    /// The localizer is typed to this component, so its strings resolve from resources keyed to
    /// this component.
    /// </summary>
    [Inject]
    IStringLocalizer<GeneralOperationalSettingComponent> _localize { get; set; }
}
