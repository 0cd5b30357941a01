/*
 * Gives a discovered product one of four statuses, 1 to 4; the default value 0 names none of them.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EDiscoveredProductStatus
{
    [Description("Reachable")]
    IsReachable = 1,

    [Description("Unreachable")]
    IsUnreachable = 2,

    [Description("Has IP Conflict")]
    HasIPConflict = 3,
    [Description("Ok")]
    Ok = 4,
}
