/*
 * Draws a chart of 2.4 GHz channels on a canvas, using the scan list that a parent cascades in.
 * BuildRenderTree emits the canvas only when data exists. OnAfterRenderAsync then creates a 2D
 * context once, skips entries above channel 14, and turns each remaining network into a five-point
 * zone measured in channels and dBm. RefreshDrawing paints the background, then both axes with
 * their grids, then every zone. Every pixel position comes from ConvertXToScreen and
 * ConvertYToScreen, which read the captured canvas size and Margin, so the canvas reference must
 * be set before any drawing runs.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Blazor.Extensions;
using Blazor.Extensions.Canvas;
using Blazor.Extensions.Canvas.Canvas2D;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Drawing;

namespace Allanor.WaveManager.Client.Components.WifiScanComponents;

public partial class WifiScan24G : ComponentBase
{
    #region Rendering
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // The wrapper lets the fixed 1500x400 canvas scroll when its container is narrower than
        // the canvas.
        builder.AddAttribute(1, "style", " overflow:scroll ");
        if (Resultat != null)
        {
            builder.OpenComponent<BECanvas>(2);
            builder.AddComponentParameter(3, "Width", 1500L);
            builder.AddComponentParameter(4, "Height", 400L);
            // Captures the canvas instance after render; the drawing code reads its Width and
            // Height for every coordinate conversion.
            builder.AddComponentReferenceCapture(5, reference => _canvasReference = (BECanvas)reference);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
    #endregion

    /// <summary>
    /// Created once in OnAfterRenderAsync; once it is non-null, later renders skip all drawing.
    /// </summary>
    private Canvas2DContext _context;
    protected BECanvasComponent _canvasReference;

    #region Parameters
    [CascadingParameter]
    public List<WifiScanDTO> Resultat { get; set; }

    [Parameter]
    public int Margin { get; set; } = 42;

    #endregion

    #region Lifecycle
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The canvas exists only after a render that has data, and the chart is never redrawn after
        // that; data changes later are not reflected.
        if (_context == null && _canvasReference != null && Resultat != null)
        {
            _context = await _canvasReference.CreateCanvas2DAsync();

            List<WifiZone> lstZones = new();
            foreach (var oneData in Resultat)
            {
                // Only channels 1 to 14 reach the chart; all others are skipped here.
                if (oneData.Channel > 14)
                    continue;

                int step = 1;
                switch (oneData.HtWidth)
                {
                    case 40:
                    case 80:
                    case 160:
                        // For wide channels, interval is the width counted in 5 MHz channel steps,
                        // and offset moves the channel back to the start of its block. Example:
                        // channel 6 at 40 MHz gives interval 8 and offset (6-1)%8 = 5. The points
                        // then sit at X -1, 1, 3, 5 and 7, with the outer two on the -110 floor.
                        int interval = oneData.HtWidth / 5;
                        int offset;
                        if (oneData.Channel > 144)
                            offset = (oneData.Channel - 1 - step) % interval;
                        else
                            offset = (oneData.Channel - step) % interval;  
                        
                        lstZones.Add(new WifiZone
                        {
                            Name = oneData.Ssid,
                            Pt1 = new PointF(oneData.Channel - offset - 2, -110),
                            Pt2 = new PointF(oneData.Channel - offset, oneData.Signal),
                            Pt3 = new PointF(oneData.Channel - offset + (interval / 2) - 2, oneData.Signal),
                            Pt4 = new PointF(oneData.Channel - offset + interval - 4, oneData.Signal),
                            Pt5 = new PointF(oneData.Channel - offset + interval -2, -110),
                            Color = GetRandomColor()
                        });
                        break;
                    // For 20 MHz or any other width, the shape is symmetric: it spans channel-2 to
                    // channel+2 and has a flat top from channel-1 to channel+1 at the signal
                    // level. Channel 6 spans 4 to 8.
                    default:
                        lstZones.Add(new WifiZone
                        {
                            Name = oneData.Ssid,
                            Pt1 = new PointF(oneData.Channel - 2, -110),
                            Pt2 = new PointF(oneData.Channel - 1, oneData.Signal),
                            Pt3 = new PointF(oneData.Channel , oneData.Signal),
                            Pt4 = new PointF(oneData.Channel + 1, oneData.Signal),
                            Pt5 = new PointF(oneData.Channel + 2, -110),
                            Color = GetRandomColor()
                        });
                        break;
                }
            }

            await RefreshDrawing(_context, lstZones);
        }
    }

    /// <summary>
    /// Picks uniformly from a fixed palette, so two networks can get the same color.
    /// </summary>
    private string GetRandomColor()
    {
        Random rnd = new Random();
        string[] colors = { "#fa8072", "#ff69b4", "#FFA500", "#FFD700", "#FFFF00", "#E6E6FA", "#663399", "#483D8B", "#00FF00", "#2E8B57", "#008B8B", "#00FFFF", "#40E0D0", "#4682B4", "#B0E0E6", "#1E90FF", "#0000FF", "#7B68EE", "#000080", "#FFE4C4", "#D2B48C", "#DAA520", "#A52A2A", "#F0FFF0", "#FFE4E1" };

        return colors[rnd.Next(colors.Length)];
    }


    /// <summary>
    /// The X range runs from the leftmost zone start (0 when there are no zones) to a fixed 15. The
    /// Y range is fixed at -110 to -10 dBm. The background, axes and grid are drawn first so that
    /// the zones appear on top of them.
    /// </summary>
    private async Task RefreshDrawing(Canvas2DContext ctx, List<WifiZone> zones)
    {
        long width = _canvasReference.Width;
        long height = _canvasReference.Height;

        await ctx.ClearRectAsync(0, 0, width, height);

        int minY = -110;
        int maxY = -10;

        float minX = 0;
        if(zones.Count > 0)
            minX = zones.Min(dt => dt.Pt1.X);

        int maxX = 15;

        await DrawBackground(ctx);
        await DrawYAxis(ctx, minX, maxX, minY, maxY);
        await DrawXAxis(ctx, minX, maxX, minY, maxY);

        await DrawData(ctx, zones, minX, maxX, minY, maxY);
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Draws horizontal grid lines across the plot, with dBm labels right-aligned just left of the
    /// Y axis. With -110 to -10 and a step of 20, the lines fall at -110, -90, -70, -50 and -30;
    /// the loop stops before -10. All lines go into one path, which is stroked once at half
    /// opacity. Alpha is then restored to 1 so later drawing is opaque.
    /// </summary>
    private async Task DrawYAxisTick(Canvas2DContext ctx, double minX, double maxX, double minY, double maxY)
    {
        await ctx.SetGlobalAlphaAsync(0.5F);
        await ctx.SetLineDashAsync(new float[] { 3, 3 });
       
        await ctx.SetFillStyleAsync("Black");
        await ctx.SetStrokeStyleAsync("Black");
        await ctx.SetLineDashAsync(Array.Empty<float>());
        await _context.SetFontAsync("12px Arial");

        int step = 20;
        double current = minY;
        await ctx.BeginPathAsync();
        double x = ConvertXToScreen(minX, minX, maxX);
        double mxx = ConvertXToScreen(maxX, minX, maxX);

        while (current < maxY)
        {
            double y = ConvertYToScreen(current, minY, maxY);

            await ctx.MoveToAsync(mxx, y);
            await ctx.LineToAsync(x, y);

            string txt = FormatYAxisTxt(current);
            Blazor.Extensions.Canvas.Model.TextMetrics measure = await ctx.MeasureTextAsync(txt);

            // Each label ends 3 px left of the axis and is moved 6 px down so it sits roughly
            // level with its grid line.
            await ctx.FillTextAsync(txt, x - measure.Width - 3, y + 6);
            current += step;
        }

        await ctx.StrokeAsync();

        await ctx.SetGlobalAlphaAsync(1);
    }

    /// <summary>
    /// Draws one vertical line per channel, from the top of the plot to 5 px below the X axis,
    /// starting at minX and stopping before maxX. With minX -1, that gives channels -1 through 14.
    /// Each label is centered under its line, 13 px below the axis.
    /// </summary>
    private async Task DrawXAxisTick(Canvas2DContext ctx, double minX, double maxX, double minY, double maxY)
    {
        int fontheight = 13;

        await ctx.SetGlobalAlphaAsync(0.5F);
        await ctx.SetLineDashAsync(new float[] { 3, 3 });
      
        await ctx.SetFillStyleAsync("Black");
        await ctx.SetStrokeStyleAsync("Black");
        await ctx.SetLineDashAsync(Array.Empty<float>());
        await _context.SetFontAsync("12px Arial");

        int step = 1;
        double current = minX;
        await ctx.BeginPathAsync();
        double y = ConvertYToScreen(minY, minY, maxY);
        double mxy = ConvertYToScreen(maxY, minY, maxY);

        while (current < maxX)
        {
            double x = ConvertXToScreen(current, minX, maxX);

            await ctx.MoveToAsync(x, mxy);
            await ctx.LineToAsync(x, y + 5);

            string txt = FormatXAxisTxt(current);
            Blazor.Extensions.Canvas.Model.TextMetrics measure = await ctx.MeasureTextAsync(txt);

            await ctx.FillTextAsync(txt, x - measure.Width / 2, y + fontheight);
            current += step;
        }

        await ctx.StrokeAsync();

        await ctx.SetGlobalAlphaAsync(1);
    }

    /// <summary>
    /// Zones are painted in list order, so later networks cover earlier ones where they overlap.
    /// </summary>
    private async Task DrawData(Canvas2DContext ctx, List<WifiZone> zones, double minX, double maxX, double minY, double maxY)
    {
        foreach (var zone in zones)
            await DrawData(ctx, zone, minX, maxX, minY, maxY);
    }

    /// <summary>
    /// The closed outline is filled at half opacity and then stroked at full opacity in the zone
    /// color. The SSID is written in the same color, 3 px above Pt2, the left end of the flat top.
    /// </summary>
    private async Task DrawData(Canvas2DContext ctx, WifiZone zone, double minX, double maxX, double minY, double maxY)
    {
        await ctx.SetFillStyleAsync(zone.Color);
        await ctx.SetStrokeStyleAsync(zone.Color);

        await ctx.BeginPathAsync();

        PointF p1 = ConvertToScreen(zone.Pt1, minX, maxX, minY, maxY);
        PointF p2 = ConvertToScreen(zone.Pt2, minX, maxX, minY, maxY);
        PointF p3 = ConvertToScreen(zone.Pt3, minX, maxX, minY, maxY);
        PointF p4 = ConvertToScreen(zone.Pt4, minX, maxX, minY, maxY);
        PointF p5 = ConvertToScreen(zone.Pt5, minX, maxX, minY, maxY);

        await ctx.MoveToAsync(p1.X, p1.Y);
        await ctx.LineToAsync(p2.X, p2.Y);
        await ctx.LineToAsync(p3.X, p3.Y);
        await ctx.LineToAsync(p4.X, p4.Y);
        await ctx.LineToAsync(p5.X, p5.Y);

        await ctx.ClosePathAsync();

        await ctx.SetGlobalAlphaAsync(0.5F);
        await ctx.FillAsync();
        await ctx.SetGlobalAlphaAsync(1);
        await ctx.StrokeAsync();

        await ctx.FillTextAsync(zone.Name, p2.X, p2.Y - 3);
    }

    private async Task DrawBackground(Canvas2DContext ctx)
    {
        await ctx.SetFillStyleAsync("WhiteSmoke");
        await ctx.FillRectAsync(0, 0, _canvasReference.Width, _canvasReference.Height);
    }

    /// <summary>
    /// Maps a dBm value to a pixel row, with higher values drawn higher. Example with height 400,
    /// Margin 42 and range -110 to -10: h = 316, and -60 gives 0.5, so the row is 400 - 158 - 42 =
    /// 200.
    /// </summary>
    private double ConvertYToScreen(double value, double minY, double maxY)
    {
        long h = _canvasReference.Height - (Margin * 2);
        double totalVal = Math.Abs(maxY - minY);
        double valPct = Math.Abs((value - minY)) / totalVal;

        return _canvasReference.Height - (h * valPct) - Margin;
    }

    /// <summary>
    /// Maps a channel value to a pixel column in a straight line. Example with width 1500, Margin
    /// 42 and range -1 to 15: w = 1416, and channel 6 gives 7/16, so the column is 1416 * 0.4375 +
    /// 42 = 661.5.
    /// </summary>
    private double ConvertXToScreen(double value, double minX, double maxX)
    {
        long w = _canvasReference.Width - (2 * Margin);
        double totalVal = (maxX - minX);
        double valPct = (value - minX) / totalVal;

        return (w * valPct) + Margin;
    }

    private PointF ConvertToScreen(PointF pt, double minX, double maxX, double minY, double maxY)
    {
        double x = ConvertXToScreen(pt.X, minX, maxX);
        double y = ConvertYToScreen(pt.Y, minY, maxY);

        return new PointF((float)x, (float)y);
    }

    /// <summary>
    /// Draws a vertical line at minX from the bottom to the top of the dBm range, then the
    /// horizontal grid.
    /// </summary>
    private async Task DrawYAxis(Canvas2DContext ctx, float minX, float maxX, float minY, float maxY)
    {
        await ctx.SetFillStyleAsync("Black");
        await ctx.SetStrokeStyleAsync("Black");
        await ctx.SetLineDashAsync(Array.Empty<float>());
        await _context.SetFontAsync("12px Arial");

        PointF frompt = ConvertToScreen(new PointF(minX, minY), minX, maxX, minY, maxY);
        PointF topt = ConvertToScreen(new PointF(minX, maxY), minX, maxX, minY, maxY);

        await ctx.BeginPathAsync();
        await ctx.MoveToAsync(frompt.X, frompt.Y);
        await ctx.LineToAsync(topt.X, topt.Y);
        await ctx.StrokeAsync();

        await DrawYAxisTick(ctx, minX, maxX, minY, maxY);
    }

    /// <summary>
    /// Draws a horizontal line along minY (-110 dBm) from minX to maxX, then the channel ticks.
    /// </summary>
    private async Task DrawXAxis(Canvas2DContext ctx, float minX, float maxX, float minY, float maxY)
    {
        await ctx.SetFillStyleAsync("Black");
        await ctx.SetStrokeStyleAsync("Black");
        await ctx.SetLineDashAsync(Array.Empty<float>());
        await _context.SetFontAsync("12px Arial");

        PointF frompt = ConvertToScreen(new PointF(minX, minY), minX, maxX, minY, maxY);
        PointF topt = ConvertToScreen(new PointF(maxX, minY), minX, maxX, minY, maxY);

        await ctx.BeginPathAsync();
        await ctx.MoveToAsync(frompt.X, frompt.Y);
        await ctx.LineToAsync(topt.X, topt.Y);
        await ctx.StrokeAsync();

        await DrawXAxisTick(ctx, minX, maxX, minY, maxY);
    }

    /// <summary>
    /// F0 prints values as whole numbers with no decimals.
    /// </summary>
    private string FormatXAxisTxt(double val)
    {
        return val.ToString("F0");
    }

    private string FormatYAxisTxt(double val)
    {
        return val.ToString("F0");
    }
    #endregion
}

/// <summary>
/// Chart shape for one network in data units, with X in channels and Y in dBm. Pt1 and Pt5 lie on
/// the -110 floor, Pt2 to Pt4 form the flat top at the signal level, and the points are joined in
/// order from 1 to 5.
/// </summary>
public class WifiZone
{
    public PointF Pt1 { get; set; }
    public PointF Pt2 { get; set; }
    public PointF Pt3 { get; set; }
    public PointF Pt4 { get; set; }
    public PointF Pt5 { get; set; }

    public string Name { get; set; }
    
    /// <summary>
    /// CSS color string used for the zone's fill, outline and label; it can be set only within this
    /// assembly.
    /// </summary>
    public string Color { get; internal set; }
}
