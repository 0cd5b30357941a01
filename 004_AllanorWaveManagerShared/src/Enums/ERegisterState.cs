/*
 * Gives a registration state: NotRegistered at 0 (the default), then Registered, Searching and
 * Roaming, up to Unknown at 4.
 */
using System.ComponentModel;
namespace Allanor.WaveManager.Shared.Enums;

public enum ERegisterState
{
    [Description("NotRegistered")]
    NotRegistered = 0,

    [Description("Registered")]
    Registered = 1,

    [Description("Searching")]
    Searching = 2,

    [Description("Roaming")]
    Roaming = 3,

    [Description("Unknown")]
    Unknown = 4
}
