/*
 * Dashboard chart kinds with explicit values from 0 to 7, each with a display name in its
 * Description attribute.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Types of Dashboard graph
/// </summary>
public enum EDashboardChartType
{
    /// <summary>
    /// Donut is 0, so an unset chart type reads as Donut.
    /// </summary>
    [Description("Donut")]
    Donut = 0,
    [Description("Pie")]
    Pie = 1,
    [Description("Bar")]
    Bar = 2,
    [Description("Radar")]
    Radar = 3,
    [Description("Histogram")]
    Histogram = 4,
    [Description("Line")]
    Line = 5,
    [Description("Radial")]
    Radial = 6,
    [Description("Boxplot")]
    Boxplot = 7,
}
