/*
 * Draws a chart of Wi-Fi networks on a canvas, one filled five-point shape per scan result on
 * channels 1 to 14, with channel on the horizontal axis and signal in dBm on the vertical axis.
 * OnAfterRenderAsync builds the shapes once, after the canvas exists, and passes them to
 * RefreshDrawing. RefreshDrawing then clears the canvas and draws the background, the Y axis with
 * its grid, the X axis with its ticks, and finally the shapes. Every drawing step converts data
 * values to pixels through ConvertXToScreen and ConvertYToScreen. Both converters read the size of
 * _canvasReference and keep Margin pixels clear on each side.
 */
using Allanor.WaveManager.Shared.DTO.Actions;

using Blazor.Extensions;
using Blazor.Extensions.Canvas.Canvas2D;

using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.WiFiScanComponents
{
    public partial class WiFiScan24G
    {
        /// <summary>
        /// Created once on the first render that has a canvas. Once it is non-null, later renders
        /// skip drawing.
        /// </summary>
        private Canvas2DContext? _context;
        /// <summary>
        /// Set by the markup. Its Width and Height are read by every coordinate conversion and by
        /// the clear and background fills.
        /// </summary>
        protected BECanvasComponent? _canvasReference;

        [CascadingParameter]
        public List<WiFiScanItemDTO>? Resultat { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Pixels left empty on each side of the plot. The converters subtract twice this value
        /// from the canvas width or height.
        /// </summary>
        [Parameter]
        public int Margin { get; set; } = 42;

        /// <summary>
        /// The canvas reference only exists after a render that has results, so drawing happens
        /// here, once, on the first such render. Later changes to Resultat are not redrawn.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (_context == null && _canvasReference != null)
            {
                _context = await _canvasReference.CreateCanvas2DAsync();
                List<WiFiZone> lstZone = new();

                // The markup creates the canvas only when Resultat is non-null, so Resultat is set
                // once the canvas reference is.
                foreach (var scanresult in Resultat!)
                {
                    // Only channels below 15 are plotted; all other results are skipped.
                    if (scanresult.Channel < 15)
                    {
                        // Subtracted before the modulo so that channel 1, not channel 0, starts a
                        // block.
                        int delta = 1;
                        switch (scanresult.ChannelWidth)
                        {
                            case 40:
                            case 80:
                            case 160:
                                // Converts the width in MHz to a count of channel numbers at 5 MHz
                                // each: 40 gives 8, 80 gives 16 and 160 gives 32.
                                int width = scanresult.ChannelWidth / 5;
                                int deltaCenter = 0;
                                if (scanresult.Channel > 144)
                                    deltaCenter = (scanresult.Channel - 1 - delta) % width;
                                else
                                    deltaCenter = (scanresult.Channel - delta) % width;
                                // Example: channel 6 at 40 MHz gives width 8 and deltaCenter (6 -
                                // 1) % 8 = 5, so the block starts at 1. The points are then x =
                                // -1, 1, 3, 5 and 7, with the three middle points at the signal
                                // level.
                                lstZone.Add(new()
                                {
                                    Name = scanresult.Ssid,
                                    Pt1 = new PointF(scanresult.Channel - deltaCenter - 2, -110),
                                    Pt2 = new PointF(scanresult.Channel - deltaCenter, scanresult.Signal_dBm),
                                    Pt3 = new PointF(scanresult.Channel - deltaCenter + width / 2 - 2, scanresult.Signal_dBm),
                                    Pt4 = new PointF(scanresult.Channel - deltaCenter + width - 4, scanresult.Signal_dBm),
                                    Pt5 = new PointF(scanresult.Channel - deltaCenter + width - 2, -110),
                                    Color = GetRandomColor(),
                                });
                                break;
                            // Any other width, such as 20 MHz, gets a fixed shape. It rises from
                            // channel - 2 on the baseline, stays flat from channel - 1 to channel
                            // + 1, and falls back at channel + 2.
                            default:
                                lstZone.Add(new()
                                {
                                    Name = scanresult.Ssid,
                                    Pt1 = new PointF(scanresult.Channel - 2, -110),
                                    Pt2 = new PointF(scanresult.Channel - 1, scanresult.Signal_dBm),
                                    Pt3 = new PointF(scanresult.Channel, scanresult.Signal_dBm),
                                    Pt4 = new PointF(scanresult.Channel + 1, scanresult.Signal_dBm),
                                    Pt5 = new PointF(scanresult.Channel + 2, -110),
                                    Color = GetRandomColor(),
                                });
                                break;
                        }
                    }
                }
                // Called even when no result qualified; an empty list draws only the background
                // and axes.
                await RefreshDrawing(_context!, lstZone);
            }
        }

        /// <summary>
        /// Each call picks independently from the list, so two networks can get the same color.
        /// </summary>
        private string GetRandomColor()
        {
            Random _random = new Random();
            string[] colors = {
                "#fa8072",
                "#ff69b4",
                "#FFA500",
                "#FFD700",
                "#FFFF00",
                "#E6E6FA",
                "#663399",
                "#483D8B",
                "#00FF00",
                "#2E8B57",
                "#008B8B",
                "#00FFFF",
                "#40E0D0",
                "#4682B4",
                "#B0E0E6",
                "#1E90FF",
                "#0000FF",
                "#7B68EE",
                "#000080",
                "#FFE4C4",
                "#D2B48C",
                "#DAA520",
                "#A52A2A",
                "#F0FFF0",
                "#FFE4E1"
};
            return colors[_random.Next(colors.Length - 1)];
        }

        private async Task RefreshDrawing(Canvas2DContext ctx, List<WiFiZone> zones)
        {
            long width = _canvasReference.Width;
            long height = _canvasReference.Height;

            // Clears the whole canvas so nothing from earlier drawing remains under the new chart.
            await ctx.ClearRectAsync(0, 0, width, height);

            // Fixed at -110 dBm, the baseline every shape starts and ends on, so shapes stand on
            // the X axis.
            int minY = -110;
            int maxY = -10;

            float minX = 0;
            // The X axis starts at the leftmost shape edge, so nothing is cut off on the left;
            // channel 1 at 20 MHz gives minX = -1. With no zones it starts at 0, and the right end
            // is fixed at 15.
            if (zones.Count != 0)
                minX = zones.Min(dt => dt.Pt1.X);
            int maxX = 15;

            // Order matters: the background is painted first, then the axes, and the shapes last
            // so they sit on top.
            await DrawBackground(ctx);

            await DrawYAxis(ctx, minX, maxX, minY, maxY);
            await DrawXAxis(ctx, minX, maxX, minY, maxY);

            await DrawData(ctx, zones, minX, maxX, minY, maxY);
        }

        /// <summary>
        /// Draws horizontal grid lines across the plot every 20 dBm, starting at minY while below
        /// maxY: -110, -90, -70, -50 and -30, but not -10. Each line gets a label to the left of
        /// the axis. The empty dash pattern is set last, so the lines are solid, and alpha 0.5
        /// makes them faint.
        /// </summary>
        private async Task DrawYAxisTick(Canvas2DContext ctx, double minX, double maxX, double minY, double maxY)
        {
            await ctx.SetGlobalAlphaAsync(0.5f);
            await ctx.SetLineDashAsync(new[] { 3f, 3f });
            await ctx.SetFillStyleAsync("Black");
            await ctx.SetStrokeStyleAsync("Black");
            await ctx.SetLineDashAsync(Array.Empty<float>());
            await _context!.SetFontAsync("12px Arial");


            int step = 20;
            var current = minY;
            await ctx.BeginPathAsync();

            var x = ConvertXToScreen(minX, minX, maxX);
            var mxx = ConvertXToScreen(maxX, minX, maxX);

            while (current < maxY)
            {
                var y = ConvertYToScreen(current, minY, maxY);

                await ctx.MoveToAsync(mxx, y);
                await ctx.LineToAsync(x, y);

                var txt = FormatYAxisTxt(current);

                var metrics = await ctx.MeasureTextAsync(txt);
                // Subtracting the measured text width plus 3 px right-aligns the label just left
                // of the axis. Adding 6 px lowers it so it sits roughly level with its line.
                await ctx.FillTextAsync(txt, x - metrics.Width - 3, y + 6);

                current += step;
            }

            // One stroke draws all the grid lines gathered in the single path.
            await ctx.StrokeAsync();

            // Restores full opacity so the axis and shapes drawn afterwards are not faded.
            await ctx.SetGlobalAlphaAsync(1f);
        }

        /// <summary>
        /// Draws a vertical grid line at every whole channel from minX while below maxX. Each line
        /// runs from the top of the plot to 5 px below the axis, with its number centered
        /// underneath. With minX = -1 the labels run from -1 to 14.
        /// </summary>
        private async Task DrawXAxisTick(Canvas2DContext ctx, double minX, double maxX, double minY, double maxY)
        {
            int fontheight = 13;
            await ctx.SetGlobalAlphaAsync(0.5f);
            await ctx.SetLineDashAsync(new[] { 3f, 3f });
            await ctx.SetFillStyleAsync("Black");
            await ctx.SetStrokeStyleAsync("Black");
            await ctx.SetLineDashAsync(Array.Empty<float>());
            await _context!.SetFontAsync("12px Arial");


            int step = 1;
            var current = minX;
            await ctx.BeginPathAsync();

            var y = ConvertYToScreen(minY, minY, maxY);
            var mxy = ConvertYToScreen(maxY, minY, maxY);

            while (current < maxX)
            {
                var x = ConvertXToScreen(current, minX, maxX);

                await ctx.MoveToAsync(x, mxy);
                await ctx.LineToAsync(x, y + 5);

                var txt = FormatXAxisTxt(current);

                var metrics = await ctx.MeasureTextAsync(txt);
                // Half the text width centers the label on its tick. fontheight moves it below the
                // axis line.
                await ctx.FillTextAsync(txt, x - metrics.Width / 2, y + fontheight);

                current += step;
            }

            await ctx.StrokeAsync();

            await ctx.SetGlobalAlphaAsync(1f);
        }

        /// <summary>
        /// Draws the zones in list order, so later networks are painted over earlier ones.
        /// </summary>
        private async Task DrawData(Canvas2DContext ctx, List<WiFiZone> zones, double minX, double maxX, double minY, double maxY)
        {

            foreach (var zone in zones)
            {
                await DrawData(ctx, zone, minX, maxX, minY, maxY);
            }
        }

        /// <summary>
        /// Traces Pt1 through Pt5 and closes the path back along the baseline. The shape is filled
        /// at half opacity and outlined at full opacity. The SSID is written 3 px above Pt2 in the
        /// same color, because the fill style is still the zone color.
        /// </summary>
        private async Task DrawData(Canvas2DContext ctx, WiFiZone zone, double minX, double maxX, double minY, double maxY)
        {
            await ctx.SetFillStyleAsync(zone.Color);
            await ctx.SetStrokeStyleAsync(zone.Color);
            await ctx.BeginPathAsync();

            var pt = ConvertToScreen(zone.Pt1, minX, maxX, minY, maxY);
            var pt2 = ConvertToScreen(zone.Pt2, minX, maxX, minY, maxY);
            var pt3 = ConvertToScreen(zone.Pt3, minX, maxX, minY, maxY);
            var pt4 = ConvertToScreen(zone.Pt4, minX, maxX, minY, maxY);
            var pt5 = ConvertToScreen(zone.Pt5, minX, maxX, minY, maxY);

            await ctx.MoveToAsync(pt.X, pt.Y);
            await ctx.LineToAsync(pt2.X, pt2.Y);
            await ctx.LineToAsync(pt3.X, pt3.Y);
            await ctx.LineToAsync(pt4.X, pt4.Y);
            await ctx.LineToAsync(pt5.X, pt5.Y);
            await ctx.ClosePathAsync();

            await ctx.SetGlobalAlphaAsync(0.5f);
            await ctx.FillAsync();
            await ctx.SetGlobalAlphaAsync(1);
            await ctx.StrokeAsync();

            await ctx.FillTextAsync(zone.Name, pt2.X, pt2.Y - 3);
        }

        private async Task DrawBackground(Canvas2DContext ctx)
        {
            await ctx.SetFillStyleAsync("WhiteSmoke");
            await ctx.FillRectAsync(0, 0, _canvasReference!.Width, _canvasReference.Height);
        }

        /// <summary>
        /// Canvas y grows downward, so minY maps to Height - Margin and maxY maps to Margin.
        /// Example with Height 300 and Margin 42: the usable height is 216, and -60 dBm gives ratio
        /// 50 / 100 = 0.5, so y = 300 - 108 - 42 = 150.
        /// </summary>
        private double ConvertYToScreen(double value, double minY, double maxY)
        {
            var valueWidthPixel = _canvasReference.Height - (Margin * 2);
            var valueWidth = Math.Abs(maxY - minY);
            var adjustValue = Math.Abs(value - minY);
            var ratio = (double)adjustValue / valueWidth;
            return _canvasReference.Height - (valueWidthPixel * ratio) - Margin;
        }

        /// <summary>
        /// Maps minX linearly to Margin and maxX to Width - Margin. Example with Width 600, minX -1
        /// and maxX 15: the usable width is 516, and channel 6 gives ratio 7 / 16, so x = 225.75 +
        /// 42 = 267.75.
        /// </summary>
        private double ConvertXToScreen(double value, double minX, double maxX)
        {
            var valueWidthPixel = _canvasReference!.Width - (Margin * 2);
            var valueWidth = maxX - minX;
            var adjustValue = value - minX;
            var ratio = (double)adjustValue / valueWidth;
            return valueWidthPixel * ratio + Margin;
        }

        private PointF ConvertToScreen(PointF pt, double minX, double maxX, double minY, double maxY)
        {
            var x = ConvertXToScreen(pt.X, minX, maxX);
            var y = ConvertYToScreen(pt.Y, minY, maxY);
            return new PointF((float)x, (float)y);
        }

        /// <summary>
        /// Draws the vertical axis at minX from minY to maxY, then its grid. The font is set on
        /// _context, which is the same context as ctx because RefreshDrawing is only called with
        /// _context.
        /// </summary>
        private async Task DrawYAxis(Canvas2DContext ctx, float minX, float maxX, float minY, float maxY)
        {
            await ctx.SetFillStyleAsync("Black");
            await ctx.SetStrokeStyleAsync("Black");
            await ctx.SetLineDashAsync(Array.Empty<float>());
            await _context!.SetFontAsync("12px Arial");

            var frompt = ConvertToScreen(new(minX, minY), minX, maxX, minY, maxY);
            var topt = ConvertToScreen(new(minX, maxY), minX, maxX, minY, maxY);
            await ctx.BeginPathAsync();
            await ctx.MoveToAsync(frompt.X, frompt.Y);
            await ctx.LineToAsync(topt.X, topt.Y);
            await ctx.StrokeAsync();
            await DrawYAxisTick(ctx, minX, maxX, minY, maxY);
        }

        /// <summary>
        /// Draws the baseline at minY from minX to maxX, then the channel ticks and labels.
        /// </summary>
        private async Task DrawXAxis(Canvas2DContext ctx, float minX, float maxX, float minY, float maxY)
        {
            await ctx.SetFillStyleAsync("Black");
            await ctx.SetStrokeStyleAsync("Black");
            await ctx.SetLineDashAsync(Array.Empty<float>());
            await _context!.SetFontAsync("12px Arial");

            var frompt = ConvertToScreen(new(minX, minY), minX, maxX, minY, maxY);
            var topt = ConvertToScreen(new(maxX, minY), minX, maxX, minY, maxY);
            await ctx.BeginPathAsync();
            await ctx.MoveToAsync(frompt.X, frompt.Y);
            await ctx.LineToAsync(topt.X, topt.Y);
            await ctx.StrokeAsync();

            await DrawXAxisTick(ctx, minX, maxX, minY, maxY);
        }

        /// <summary>
        /// F0 rounds the value to a whole number with no decimals.
        /// </summary>
        private string FormatXAxisTxt(double val) => String.Format("{0:F0}", val);
        private string FormatYAxisTxt(double val) => String.Format("{0:F0}", val);
    }


    /// <summary>
    /// One network's shape in data units, with x as the channel and y in dBm. Pt1 and Pt5 lie on
    /// the baseline and Pt2 to Pt4 lie at the signal level. Name is drawn as the label, and Color
    /// is a CSS color string.
    /// </summary>
    public class WiFiZone
    {
        public PointF Pt1 { get; set; }

        public PointF Pt2 { get; set; }

        public PointF Pt3 { get; set; }

        public PointF Pt4 { get; set; }

        public PointF Pt5 { get; set; }

        public string? Name { get; set; }

        public string? Color { get; set; }
    }
}
