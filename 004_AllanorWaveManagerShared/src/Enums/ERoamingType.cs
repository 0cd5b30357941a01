/*
 * Lists roaming classifications numbered 0 to 10, with Unknown set apart at -1. Because
 * Enum.GetValues sorts by unsigned value, -1 comes after Link at 10. None at 0 is the default.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ERoamingType
{
    [Description("None")]
    None = 0,

    [Description("Data")]
    Data = 1,

    [Description("Best")]
    Best = 2,

    [Description("Passive")]
    Passive = 3,

    [Description("Used as best")]
    UseAsBest = 4,

    [Description("Eliminated")]
    Eliminated = 5,

    [Description("Minimum")]
    Minimum = 6,

    [Description("Maximum")]
    Maximum = 7,

    [Description("Blacklist")]
    Blacklist = 8,

    [Description("Ignored")]
    Ignored = 9,

    [Description("Unknown")]
    Unknown = -1,
    [Description("Link")]
    Link = 10,
};
