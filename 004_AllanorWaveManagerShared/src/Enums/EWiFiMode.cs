/*
 * Lists 802.11 modes, from single standards to mixes, numbered 1 to 9, with labels naming the
 * letters. None at 0 has an empty label and is the only member that carries CsvIgnore.
 */
using Allanor.WaveManager.Shared.Extensions;
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;
public enum EWiFiMode
{
    [Description("")]
    [CsvIgnore]
    None = 0,

    [Description("802.11 B")]
    OnlyB = 1,

    [Description("802.11 G")]
    OnlyG = 2,

    [Description("802.11 B+G")]
    MixedBG = 3,

    [Description("802.11 A")]
    OnlyA = 4,

    [Description("802.11 G+N")]
    MixedNG = 5,

    [Description("802.11 B+G+N")]
    MixedNBG = 6,

    [Description("802.11 A+N")]
    MixedNA = 7,

    [Description("802.11 AC")]
    AC = 8,

    [Description("802.11 AX")]
    AX = 9,
}
