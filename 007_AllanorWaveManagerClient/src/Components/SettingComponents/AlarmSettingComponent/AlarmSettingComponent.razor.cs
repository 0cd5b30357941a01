/*
 * Drives the alarm settings panel. On first render it starts the SignalR hub connection if needed,
 * builds the eleven notification type rows, subscribes to update and alarm-creation events and
 * loads groups. OnParametersSetAsync runs a single pass over alarm indices 0 to 10, starting
 * per-index checks without awaiting them. Pushed update results reach OnNotPlacedComponentUpdated,
 * which reloads the update and, only for the "/updates/Alarm/" result path, branches on its state.
 * Depending on the state it re-adds an alarm, restores an email checkbox or shows a message.
 * Dispose removes both handlers that the first render added.
 */
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.HttpServices.DetectorServices;
using Allanor.WaveManager.Client.Services.HttpServices.GroupServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Services.LocalizerServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Requests;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.UsersDTOs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.SignalR.Client;

namespace Allanor.WaveManager.Client.Components.SettingComponents.AlarmSettingComponent;

/// <summary>
/// The component that is responsible for managing the UI regarding events.
/// </summary>
public partial class AlarmSettingComponent : ComponentBase, IDisposable
{
    [CascadingParameter]
    public UserDTO? CurrentUser { get; set; }

    /// <summary>
    /// Set from the sender of AlarmSettingCreated when that sender is not null.
    /// </summary>
    public Guid UpdateServiceGuid { get; set; }

    /// <summary>
    /// Searched by Id when a Created or Failed result arrives, and indexed by AlarmIter when a
    /// command-alarm conflict comes back.
    /// </summary>
    private List<AlarmSettingUpdateCreationRequestDTO> Alarms { get; set; } = new();
    private List<AlarmSettingGroupLinkUpdateCreationRequestDTO> GroupLink { get; set; } = new();

    /// <summary>
    /// Each entry pairs a localized label with an email notification constant. Their order fixes
    /// which index 0 to 10 refers to which notification.
    /// </summary>
    private List<string[]> NOTIFICATION_TYPES { get; set; } = new();

    private readonly string DivClass = "grid-container-alarmsetting-table result-div";
    private string FormIsWaiting = string.Empty;
    private bool HasUsers = true;
    private bool IsMailWithoutUsersChecked;
    private bool IsNotMailWithoutUsersChecked;
    private bool IsMailsDisplayedViaButton;
    private bool IsDetectorRecognized;
    private bool IsDisplayed;
    private bool SubmitWasClicked;
    /// <summary>
    /// Set on the first OnParametersSetAsync pass, so every later parameter set returns at once and
    /// the per-index checks run only once per instance.
    /// </summary>
    private bool SkipFirstAfterRender = false;

    /// <summary>
    /// Event launched when the component is initialized.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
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
            // The ! operator treats Identity as non-null; a null Identity would throw
            // NullReferenceException here.
            if (Status is not null)
                (await Status.GetStateAsync()).User.Identity!.IsAuthenticated.PeekIsAuthenticated();

            // Starting the hub and subscribing share one try, so a failed start also skips the
            // subscription. The catch then sets SignalrRetry to 3 and calls SignalrAsResponded.
            try
            {
                if (HubConnection is not null && HubConnection.State is not HubConnectionState.Connected)
                    await HubConnection.StartAsync();
                SignalManager.NotPlacedComponentUpdated += OnNotPlacedComponentUpdated;
            }
            catch (Exception)
            {
                UpdateService.SignalrRetry = 3;
                UpdateService.SignalrAsResponded();
            }

            // Builds exactly eleven rows, one for each index 0 to 10 that the OnParametersSetAsync
            // loop walks.
            NOTIFICATION_TYPES = new()
            {
                new string[] { TId("Detector on"), EMAIL_DETECTION_ON },
                new string[] { TId("Detector off"), EMAIL_DETECTION_OFF },
                new string[] { TId("Detector recognized"), EMAIL_DETECTOR_RECOGNIZED },
                new string[] { TId("Box opened"), EMAIL_BOX_OPENED },
                new string[] { TId("Box closed"), EMAIL_BOX_CLOSED },
                new string[] { TId("Wire disconnected"), EMAIL_WIRE_DISCONNECTED },
                new string[] { TId("Wire connected"), EMAIL_WIRE_CONNECTED },
                new string[] { TId("CVP OK"), EMAIL_CVP_OK },
                new string[] { TId("CVP KO"), EMAIL_CVP_KO },
                new string[] { TId("Light sensor on"), EMAIL_LIGHT_SENSOR_ON },
                new string[] { TId("Light sensor off"), EMAIL_LIGHT_SENSOR_OFF },
            };

            // Subscribed once, on the first render only, and removed again in Dispose.
            AlarmService.AlarmSettingCreated += OnAlarmSettingCreated;
            await InvokeAsync(StateHasChanged);

            // Groups are loaded after the first re-render, so the panel appears before the group
            // request finishes.
            if (GroupService is not null)
            {
                await GroupService.RetrieveGroupsAsync();
            }
        }
    }

    /// <summary>
    /// Event launched every render.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Only the first parameter set goes past this guard.
        if (SkipFirstAfterRender)
        {
            return;
        }

        SkipFirstAfterRender = true;

        // Indices 0 to 10 match the eleven notification types. Both calls return tasks that are
        // discarded, so the checks run concurrently and this method finishes without waiting for
        // them.
        for (int i = 0; i < 11; i++)
        {
            _ = IsAlarmActive(i);
            _ = GetGroupsEmailAlarmIterAsync(i);
        }
    }

    #region SignalR utils

    /// <summary>
    /// The sender is unboxed to Guid; a non-null sender of another type throws
    /// InvalidCastException.
    /// </summary>
    private async void OnAlarmSettingCreated(object? sender, EventArgs e)
    {
        if (sender is not null)
        {
            UpdateServiceGuid = (Guid)sender;
        }

        await InvokeAsync(StateHasChanged);
    }

    private async void OnNotPlacedComponentUpdated(object? sender, EventArgs e)
    {
        if (UpdateService is not null)
        {
            // Same lookup as elsewhere: a string sender is parsed as the update id, and anything
            // else falls back to SingleUpdate.
            if (sender is string id)
                RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(Guid.Parse(id));
            else
                RequestedUpdate = await UpdateService.RetrieveUpdateWithRelationsById(UpdateService.SingleUpdate.Id);
        }

        // The comparison is ordinal and case-sensitive, so results watched under any other path
        // are ignored here.
        if (RequestedUpdate is not null && RequestedUpdateResultPath == "/updates/Alarm/")
        {
            switch (RequestedUpdate.Estate)
            {
                // A Created result re-adds the alarm whose Id matches IdReachedByUpdate.
                // FirstOrDefault passes null to AddAlarmSetting when no alarm matches.
                case EState estate when estate.Id == EState.Created.ToGuid():
                    if (Alarms.Count > 0)
                    {
                        var createdAlarm = Alarms
                            .Where(x => x.Id == RequestedUpdate.IdReachedByUpdate)
                            .FirstOrDefault();
                        await AddAlarmSetting(createdAlarm, true);
                    }
                    break;
                case EState estate when estate.Id == EState.Executing.ToGuid():
                    break;
                case EState estate when estate.Id == EState.Validated.ToGuid():
                    break;
                // Cases are tested in order and the first match wins. An own-group failure with a
                // null IdReachedByUpdate is handled here, before the broader Failed cases below.
                case EState estate when estate.Id == EState.Failed.ToGuid() && CurrentUser.Group.Id == RequestedUpdate.Group.Id && RequestedUpdate.IdReachedByUpdate is null:

                    AlarmSettingUpdateCreationRequestDTO alarm = Alarms
                            .Where(x => x.Id == RequestedUpdate.IdReachedByUpdate)
                            .FirstOrDefault();
                    await AddAlarmSetting(alarm, true);

                    break;
                // A failed or cancelled result carrying the AlarmSettingHasOneAlarmCommandActive
                // marker means the email alarm could not be disabled. AlarmIter must be a valid
                // index into Alarms here; the -1 set by RegenerateAlarmSettingIter would make the
                // indexer throw.
                case EState estate when (estate.Id == EState.Failed.ToGuid() || estate.Id == EState.Cancelled.ToGuid()) && RequestedUpdate.IdReachedByUpdate == EState.AlarmSettingHasOneAlarmCommandActive.ToGuid():

                    bool valueFound = GetGroupsEmailAlarmIter(AlarmIter);

                    // If GetGroupsEmailAlarmIter finds a value, the checkbox is forced back on and
                    // copied into the alarm entry. Otherwise the checkbox takes the stored value,
                    // whose cast from a nullable bool throws when that value is null.
                    if (valueFound)
                    {
                        CommandForm.IsEmailAlarmChecked = true;

                        Alarms[AlarmIter].IsEmailAlarmChecked = CommandForm.IsEmailAlarmChecked;
                    }
                    else
                    {
                        CommandForm.IsEmailAlarmChecked = (bool)Alarms[AlarmIter].IsEmailAlarmChecked;
                    }

                    // The message names the first detector in the alarm's "Detectors" filter.
                    await NotificationService.ShowMessage($"You could not disable an email alarm because detector '{Alarms[AlarmIter].Filters["Detectors"][0]}' has a command alarm active.");

                    break;

                // Any other own-group failure sets the alarm button back to the Validated state
                // before showing the database message.
                case EState estate when estate.Id == EState.Failed.ToGuid() && CurrentUser.Group.Id == RequestedUpdate.Group.Id:

                    _ = InvokeAsync(
                        () =>
                            NotificationComponentConfigurationComponent.AlarmElement.SetButtonState(
                                EState.Validated.Name
                            )
                    );


                    await NotificationService.ShowMessage($"Unexpected error. Can't contact the database");

                    break;
                // Failures from other groups reach this case and open a modal prefixed with
                // "Failed Update : ".
                case EState estate when RequestedUpdate.Estate.Id == EState.Failed.ToGuid():

                    LaunchModal("Failed Update : " + EString, Guid.Empty);

                    break;
                case EState estate when estate.Id == EState.Cancelled.ToGuid():
                    break;

            }

            // The re-render is queued and not awaited, and it happens only inside the result-path
            // branch.
            _ = InvokeAsync(StateHasChanged);
        }
    }

    #endregion

    private void ChangeVisibility(EventArgs e)
    {
        // Each call flips the flag, so two clicks restore the original visibility.
        IsDisplayed = !IsDisplayed;
    }

    private void ChangeMailsDisplay(EventArgs e)
    {
        IsMailsDisplayedViaButton = !IsMailsDisplayedViaButton;
    }

    /// <summary>
    /// Removes the same two handlers that the first render subscribed, so the services stop calling
    /// back into this instance after disposal.
    /// </summary>
    public void Dispose()
    {
        SignalManager.NotPlacedComponentUpdated -= OnNotPlacedComponentUpdated;
        AlarmService.AlarmSettingCreated -= OnAlarmSettingCreated;
    }

    /// <summary>
    /// Reset the iterator of the alarm settings.
    /// </summary>
    void RegenerateAlarmSettingIter()
    {
        // -1 marks that no alarm index is current; code that uses AlarmIter as an index must set
        // it to a valid position first.
        AlarmIter = -1;
    }
}
