/*
 * Tracks an update's progress from Scheduled at 0 (the default) up to 9. Several labels differ
 * from the member names: Done reads Success, MustRetry reads ReScheduled and InError reads Error,
 * so UI text and code names do not match in a search.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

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
    [Description("All")]
    All = 9,
}
