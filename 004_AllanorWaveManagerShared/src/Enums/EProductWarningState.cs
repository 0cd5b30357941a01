/*
 * Lists product warnings as None (0) plus powers of two from 1 to 64, so several warnings fit in
 * one value. For example, HasIPConflict | NotSynchronized is 10, and testing a bit with & tells
 * whether one warning is present. The labels are full sentences.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EProductWarningState
{
    [Description("There are no active warnings")]
    None = 0,

    [Description("The status settings are invalid")]
    HasInvalidStatusSetting = 1,

    [Description("An IP conflict has been detected")]
    HasIPConflict = 2,

    [Description("This product is unknown")]
    UnknownProduct = 4,

    [Description("The product is not synchronized")]
    NotSynchronized = 8,

    [Description("The deployment is incoherent")]
    DeploymentIncoherency = 16,
    [Description("Deployment Requested")]
    DeploymentRequested = 32,
    [Description("No Warning State")]
    NoWarningState = 64,
}
