/*
 * Gives a product's connection state, with None at 0 as the default. The numbers are explicit and
 * not contiguous (0–3, 7, 10, 13), so a new state must pick an unused number.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EProductState
{
    [Description("None")]
    None = 0,

    [Description("Online")]
    Online = 1,

    [Description("Unreachable")]
    Unreachable = 2,

    [Description("Waiting for connection")]
    Waiting = 3,
    [Description("Not Available")]
    NotAvailable = 7,
    [Description("PSU Unknown")]
    PSU_Unknown = 10,
    [Description("Updating")]
    Updating = 13,
}
