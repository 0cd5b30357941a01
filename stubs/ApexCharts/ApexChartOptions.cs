// stand-in for Blazor-ApexCharts: the option types, properties and enums the client sets.
namespace ApexCharts;

public class ApexChartOptions<TItem>
{
    public Chart Chart { get; set; } = new();
    public Legend Legend { get; set; }
    public List<YAxis> Yaxis { get; set; }
    public XAxis Xaxis { get; set; }
    public Tooltip Tooltip { get; set; }
    public Stroke Stroke { get; set; }
    public PlotOptions PlotOptions { get; set; }
    public Annotations Annotations { get; set; }
}

public class Chart
{
    public string Group { get; set; }
    public Toolbar Toolbar { get; set; }
}

public class Toolbar
{
    public bool? Show { get; set; }
    public Tools Tools { get; set; }
}

public class Tools
{
    public bool? Download { get; set; }
    public bool? Selection { get; set; }
    public bool? Zoom { get; set; }
    public bool? Zoomin { get; set; }
    public bool? Zoomout { get; set; }
    public bool? Pan { get; set; }
    public bool? Reset { get; set; }
}

public class Legend
{
    public bool? Show { get; set; }
    public bool? ShowForSingleSeries { get; set; }
    public LegendPosition? Position { get; set; }
    public Align? HorizontalAlign { get; set; }
}

public class YAxis
{
    public decimal? Min { get; set; }
    public decimal? Max { get; set; }
    public double? TickAmount { get; set; }
    public bool? ForceNiceScale { get; set; }
    public YAxisLabels Labels { get; set; }
    public AxisTitle Title { get; set; }
}

public class YAxisLabels
{
    public string Formatter { get; set; }
    public double? OffsetX { get; set; }
    public AxisLabelStyle Style { get; set; }
}

public class AxisLabelStyle
{
    public Color Colors { get; set; }
    public string FontSize { get; set; }
    public string FontWeight { get; set; }
}

public class Color
{
    public Color(IEnumerable<string> colors) => Colors = colors.ToList();

    public Color(string color) => Colors = [color];

    public List<string> Colors { get; }
}

public class AxisTitle
{
    public string Text { get; set; }
}

public class XAxis
{
    public decimal? Min { get; set; }
    public decimal? Max { get; set; }
}

public class Tooltip
{
    public bool? Enabled { get; set; }
    public TooltipX X { get; set; }
    public TooltipY Y { get; set; }
}

public class TooltipX
{
    public string Format { get; set; }
}

public class TooltipY
{
    public string Formatter { get; set; }
}

public class Stroke
{
    public Curve? Curve { get; set; }
}

public class PlotOptions
{
    public PlotOptionsPie Pie { get; set; }
}

public class PlotOptionsPie
{
    public PlotOptionsDonut Donut { get; set; }
}

public class PlotOptionsDonut
{
    public string Size { get; set; }
}

public class Annotations
{
    public List<AnnotationsYAxis> Yaxis { get; set; }
}

public class AnnotationsYAxis
{
    public decimal? Y { get; set; }
    public decimal? Y2 { get; set; }
    public string BorderColor { get; set; }
    public string FillColor { get; set; }
    public double? Opacity { get; set; }
    public Label Label { get; set; }
}

public class AnnotationsXAxis
{
    public decimal? X { get; set; }
    public decimal? X2 { get; set; }
    public string BorderColor { get; set; }
    public string FillColor { get; set; }
    public double? Opacity { get; set; }
    public Label Label { get; set; }
}

public class Label
{
    public string Text { get; set; }
    public Style Style { get; set; }
}

public class Style
{
    public string Color { get; set; }
    public string FontSize { get; set; }
    public double? FontWeight { get; set; }
}

/// <summary>
/// Only Datetime is declared here, while the library's XAxisType also has Category and Numeric.
/// </summary>
public enum XAxisType
{
    Datetime,
}

/// <summary>
/// The library's LegendPosition also has Left and Right, and its Align and Curve enums hold more
/// members than the two declared in each below.
/// </summary>
public enum LegendPosition
{
    Top,
    Bottom,
}

public enum Align
{
    Left,
    Center,
}

public enum Curve
{
    Smooth,
    Straight,
}

public static class DateTimeExtensions
{
    public static long ToUnixTimeMilliseconds(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
}
