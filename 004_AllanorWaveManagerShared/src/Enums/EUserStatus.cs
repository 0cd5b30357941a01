/*
 * Gives a user's status, from Uninitiated at 0 (the default) through Initiated and Incompatible to
 * NotConnected at 3.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EUserStatus
{
    [Description("Uninitiated")]
    Uninitiated = 0,

    [Description("Initiated")]
    Initiated = 1,

    [Description("Incompatible")]
    Incompatible = 2,
    [Description("Not Connected")]
    NotConnected = 3,
}
