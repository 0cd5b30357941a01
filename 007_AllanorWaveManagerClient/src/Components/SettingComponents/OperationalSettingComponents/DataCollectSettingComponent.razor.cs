/*
 * Edits the data-collection part of an operational setting. Its nested flags make telemetry
 * options apply only when collection and transfer are on. The delayed-update time is stored as a
 * UTC time of day but edited as local time: parameters convert it in, and edits convert it back,
 * write it into the shared setting and notify the parent.
 */
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SettingComponents.OperationalSettingComponents;

public partial class DataCollectSettingComponent : ComponentBase
{
    /// <summary>
    /// Local-time value bound to the picker; null leaves the stored UTC time untouched.
    /// </summary>
    private TimeOnly? _delayTimeOnly;

    [Parameter] public OperationalSettingDTO CurrentOperationalSetting { get; set; } = default!;
    [Parameter] public EventCallback OnSettingChanged { get; set; } = default!;

    [Inject] private IStringLocalizer<DataCollectSettingComponent> _localize { get; set; } = default!;

    private bool _isCollectTelemetryEnabled => CurrentOperationalSetting.IsDataCollectionEnabled && CurrentOperationalSetting.IsTelemetryTransferEnabled;
    private bool _isSettingTelemetryEnabled => CurrentOperationalSetting.IsDataCollectionEnabled && CurrentOperationalSetting.IsTelemetryTransferEnabled && CurrentOperationalSetting.IsTelemetrySettingEnabled;
    private bool _isDelayedEnabled => _isSettingTelemetryEnabled && CurrentOperationalSetting.TelemetrySettingUpdateMode == ETelemetrySettingUpdateMode.Delayed;

    protected override async Task OnParametersSetAsync()
    {
        var todayDate = DateTime.UtcNow.Date;
        // Anchoring to today's UTC date applies today's offset, e.g. 22:00 UTC at UTC+2 becomes
        // 00:00 local.
        var newDateTime = todayDate.Add(CurrentOperationalSetting.DelayedTelemetrySettingUpdateTime_Utc);
        _delayTimeOnly = TimeOnly.FromTimeSpan(newDateTime.ToLocalTime().TimeOfDay);

        StateHasChanged();
    }

    private void OnTelemetrySettingUpdateTimeChanged()
    {
        if (!_delayTimeOnly.HasValue)
            return;

        // The reverse conversion on today's local date turns 00:00 local at UTC+2 back into 22:00
        // UTC.
        var todayDate = DateTime.Now.Date;
        var newDateTime = todayDate.Add(_delayTimeOnly.Value.ToTimeSpan());
        CurrentOperationalSetting.DelayedTelemetrySettingUpdateTime_Utc = newDateTime.ToUniversalTime().TimeOfDay;

        // The callback is not awaited, so this handler returns before the parent finishes.
        _ = OnSettingChanged.InvokeAsync();
    }
}
