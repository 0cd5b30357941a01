// stand-in for Blazor-ApexCharts: the chart component; renders a plain placeholder, draws nothing.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ApexCharts;

public class ApexChart<TItem> : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    [Parameter] public ApexChartOptions<TItem> Options { get; set; } = new();

    [Parameter] public XAxisType? XAxisType { get; set; }

    [Parameter] public string Title { get; set; }

    [Parameter] public object Width { get; set; }

    [Parameter] public object Height { get; set; }

    [Parameter] public EventCallback<ZoomedData<TItem>> OnZoomed { get; set; }

    [Parameter] public EventCallback<SelectedData<TItem>> OnDataPointSelection { get; set; }

    // The series placed inside the chart register here.
    public List<ApexPointSeries<TItem>> Series { get; } = new();

    /// <summary>
    /// This completes at once and draws nothing, unlike the library, where it pushes the series to
    /// the JavaScript chart. The option and annotation methods below likewise do nothing.
    /// </summary>
    public Task UpdateSeriesAsync(bool animate = true) => Task.CompletedTask;

    public Task UpdateOptionsAsync(bool redrawPaths = false, bool animate = false, bool updateSyncedCharts = false, object zoomOptions = null) => Task.CompletedTask;

    public Task AddXAxisAnnotationAsync(AnnotationsXAxis annotation, bool redraw) => Task.CompletedTask;

    public Task AddYAxisAnnotationAsync(AnnotationsYAxis annotation, bool redraw) => Task.CompletedTask;

    public Task ClearAnnotationsAsync() => Task.CompletedTask;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "apexcharts-placeholder");
        builder.AddContent(2, Title);
        builder.OpenComponent<CascadingValue<ApexChart<TItem>>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddComponentParameter(6, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.CloseElement();
    }
}

public class SelectedData<TItem>
{
    public DataPoint<TItem> DataPoint { get; set; }

    public bool IsSelected { get; set; }
}

public class DataPoint<TItem>
{
    public IEnumerable<TItem> Items { get; set; }
}

public class ZoomedData<TItem>
{
    public bool IsZoomed { get; set; }
}
