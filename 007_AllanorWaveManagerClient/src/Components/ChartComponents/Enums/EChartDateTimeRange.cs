/*
 * Chart time range choices. Each preset's value is its length in minutes, so Last3Hours = 180 = 3
 * × 60 and LastDay = 1440 = 24 × 60, while Custom marks a custom time range.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Client.Components.ChartComponents.Enums;

public enum EChartDateTimeRange
{
    [Description("Last 5 minutes")]
    Last5Minutes = 5,
    [Description("Last 15 minutes")]
    Last15Minutes = 15,
    [Description("Last 30 minutes")]
    Last30Minutes = 30,
    [Description("Last hour")]
    LastHour = 60,
    [Description("Last 2 hours")]
    Last2Hours = 120,
    [Description("Last 3 hours")]
    Last3Hours = 180,
    [Description("Last 6 hours")]
    Last6Hours = 360,
    [Description("Last 12 hours")]
    Last12Hours = 720,
    [Description("Last 24 hours")]
    LastDay = 1440,
    [Description("Custom time range")]
    Custom = 43200
}
