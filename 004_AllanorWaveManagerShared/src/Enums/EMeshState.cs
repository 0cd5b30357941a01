/*
 * Gives the mesh state: None is 0 with an empty label, followed by Active, Resolving, Resolved,
 * Fixed and DnsValid at 1 to 5.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EMeshState
{
    [Description("")]
    None = 0,

    [Description("Active")]
    Active = 1,

    [Description("Resolving")]
    Resolving = 2,

    [Description("Resolved")]
    Resolved = 3,

    [Description("Fixed")]
    Fixed = 4,

    [Description("DnsValid ")]
    DnsValid = 5
}
