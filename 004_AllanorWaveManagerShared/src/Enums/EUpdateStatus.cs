using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Labels differ from names: Done shows "Success" and MustRetry shows "ReScheduled". Match on
/// members.
/// </summary>
public enum EUpdateStatus
{
    [Description("Scheduled")]
    Scheduled = 0,

    [Description("In Progress")]
    InProgress = 1,

    [Description("Success")]
    Done = 2,

    [Description("ReScheduled")]
    MustRetry = 3,

    [Description("Error")]
    InError = 4,

    [Description("Timeout")]
    Timeout = 5,

    [Description("Cancelled")]
    Cancelled = 6,

    [Description("Blocked")]
    Blocked = 7,

    [Description("Waiting")]
    Waiting = 8,
    [Description("Aborted")]
    Aborted = 9,
    [Description("All")]
    All = 10,
    [Description("Ended")]
    Ended = 11,
    [Description("Error")]
    Error = 12,
    [Description("Failed")]
    Failed = 13,
    [Description("Pending")]
    Pending = 14,
    [Description("Retry")]
    Retry = 15,
    [Description("Succeeded")]
    Succeeded = 16,
    [Description("Success")]
    Success = 17,
}
