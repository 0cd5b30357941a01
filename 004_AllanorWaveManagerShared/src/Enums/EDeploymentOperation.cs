/*
 * Names the pending action for a deployment target, with None as 0, the value an unset field
 * holds.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EDeploymentOperation
{
    [Description("None")]
    None = 0,

    [Description("Must Apply Template")]
    MustApplyTemplate = 1,

    [Description("Must Update Firmware")]
    MustUpdateFirmware = 2,
}
