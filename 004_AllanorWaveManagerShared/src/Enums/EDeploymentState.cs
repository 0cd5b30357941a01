/*
 * Lists deployment states numbered 1 to 9 with readable labels. No member is 0, so an unset field
 * holds a number that matches none of them. The values are explicit, so new states must take
 * numbers above 9.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EDeploymentState
{
    [Description("Pending Confirmation")]
    PendingConfirmation = 1,

    [Description("Scheduled")]
    Scheduled = 2,

    [Description("In Progress")]
    InProgress = 3,

    [Description("Up To Date")]
    UpToDate = 4,

    [Description("Drifted")]
    Drifted = 5,

    [Description("Error")]
    Error = 6,

    [Description("Pending")]
    Pending = 7,

    [Description("Waiting")]
    Waiting = 8,
    [Description("Deployed")]
    Deployed = 9,
}
