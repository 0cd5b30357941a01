// stand-in for Blazor-ApexCharts: one series of points; registers with its chart, renders nothing.
using Microsoft.AspNetCore.Components;

namespace ApexCharts;

public class ApexPointSeries<TItem> : ComponentBase, IDisposable
{
    [CascadingParameter] public ApexChart<TItem> Chart { get; set; }

    [Parameter] public string Name { get; set; }

    [Parameter] public IEnumerable<TItem> Items { get; set; }

    [Parameter] public SeriesType SeriesType { get; set; }

    [Parameter] public Func<TItem, object> XValue { get; set; }

    [Parameter] public Func<TItem, decimal?> YValue { get; set; }

    [Parameter] public Func<TItem, string> PointColor { get; set; }

    [Parameter] public SeriesStroke Stroke { get; set; }

    [Parameter] public bool ShowDataLabels { get; set; }

    protected override void OnInitialized() => Chart?.Series.Add(this);

    public void Dispose() => Chart?.Series.Remove(this);
}

public class SeriesStroke
{
    public string Color { get; set; }

    public int? Width { get; set; }

    public int? DashSpace { get; set; }
}

/// <summary>
/// This stub has only five series types; the library's SeriesType also has Bar, Area and others.
/// </summary>
public enum SeriesType
{
    Line,
    Pie,
    Donut,
    Histogram,
    RadialBar,
}
