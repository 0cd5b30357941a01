/*
 * High-volume data collection durations whose values are in hours, so Day_7 = 24 * 7 = 168.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;

public enum EHighVolumeDataCollectionDuration_H
{
    [Description("1 hour")]
    Hour_1 = 1,
    [Description("3 hours")]
    Hour_3 = 3,
    [Description("6 hours")]
    Hour_6 = 6,
    [Description("12 hours")]
    Hour_12 = 12,
    [Description("1 day")]
    Day_1 = 24,
    /// <summary>
    /// Day_2 holds 24 * 3 = 72 hours, which is three days.
    /// </summary>
    [Description("3 days")]
    Day_2 = 24 * 3,
    [Description("7 days")]
    Day_7 = 24 * 7
}
