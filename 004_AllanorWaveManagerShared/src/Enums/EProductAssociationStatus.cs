/*
 * Gives the outcome of a product association; Failed is 0, so an unset value reads as Failed.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EProductAssociationStatus
{
    [Description("Failed")]
    Failed = 0,

    [Description("Associated")]
    Associated = 1,

    [Description("PreAssociated")]
    PreAssociated = 2,
}
