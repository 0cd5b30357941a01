/*
 * Lists the time spans a chart can cover, each value being the span's length in minutes, with a
 * readable label.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EChartDateTimeRange {
    [Description("5 minutes")]
    Next5Minutes = 5,

    [Description("15 minutes")]
    Next15Minutes = 15,

    [Description("30 minutes")]
    Next30Minutes = 30,

    [Description("1 hour")]
    NextHour = 60,

    [Description("2 hours")]
    Next2Hours = 120,

    [Description("6 hours")]
    Next6Hours = 360,
}
