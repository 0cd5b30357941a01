/*
 * Names the two high-volume data kinds, roaming data (1) and syslogs (2).
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EHighVolumeDataType
{
    [Description("Roaming data")]
    RoamingData = 1,

    [Description("Syslogs")]
    Syslogs = 2,
}
