/*
 * Picks how signal strength is shown: dBm (Decibel, 0) or percent (1).
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESignalUnit {
    [Description("dBm")]
    Decibel,

    [Description("%")]
    Percent
}
