/*
 * Draws a chart of Wi-Fi networks by channel and signal strength on a 1500×400 canvas, using
 * cascaded scan results. BuildRenderTree renders the canvas only when results exist. On the first
 * render that has captured the canvas, OnAfterRenderAsync creates a 2D context and turns each
 * result on channel 15 or higher into a five-point zone shape. RefreshDrawing then clears the
 * canvas and draws, in order, the shaded bands, the Y axis (dBm, -110 to -10), the X axis (channel
 * numbers, 32 to 170) and the zones. All positions pass through ConvertXToScreen and
 * ConvertYToScreen, which map data values into the canvas inset by Margin on each side.
 */
using Blazor.Extensions;
using Blazor.Extensions.Canvas;
using Blazor.Extensions.Canvas.Canvas2D;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using Allanor.WaveManager.Shared.DTO.Actions;


namespace Allanor.WaveManager.Client.Components.WiFiScanComponents
{
	public class
	WiFiScan5G : ComponentBase
	{

		private Blazor.Extensions.Canvas.Canvas2D.Canvas2DContext _context;

		#region RazorTags
		[Inject] private IJSRuntime JSRuntime { get; set; }
		#endregion

		#region Parameters
		[Parameter]
		public int Margin { get; set; } = 42;
		#endregion

		[CascadingParameter]
		public List<WiFiScanItemDTO> Resultat { get; set; }

		/// <summary>
		/// Filled by the reference capture in BuildRenderTree; the screen-conversion methods read
		/// its Width and Height, so none of them can run before the capture.
		/// </summary>
		protected Blazor.Extensions.BECanvasComponent _canvasReference;

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "style", " overflow:scroll ");
			// With no results the canvas is not rendered, so drawing waits until a render that has
			// a canvas reference.
			if (Resultat != null)
			{
				builder.OpenComponent<BECanvas>(2);
				builder.AddComponentParameter(3, "Width", 1500L);
				builder.AddComponentParameter(4, "Height", 400L);
				builder.AddComponentReferenceCapture(5, value => _canvasReference = (BECanvas)value);
				builder.CloseComponent();
			}
			builder.CloseElement();
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			// Drawing runs once, on the first render that has a canvas, because the canvas reference
			// and context exist only after that render. Later changes to Resultat do not redraw.
			if (_context == null && _canvasReference != null)
			{
				_context = await this._canvasReference.CreateCanvas2DAsync();

				var zones = new List<WiFiZone>();

				foreach (var item in Resultat)
				{

					// Lower channel numbers are skipped; they would also fall left of the chart's
					// X range, which starts at 32.
					if (item.Channel >= 15)
					{
						#region 5G
						// Channel 36 is the origin against which wide channels are aligned to the
						// start of their block.
						var rangZero = 36;
						switch (item.ChannelWidth)
						{
							case 40:
							case 80:
							case 160:

								// A channel width in MHz divided by 5 gives the block size in
								// channel numbers. For example, width 80 gives 16, and channel 44
								// gives (44-36)%16 = 8, so the block starts at 36. The points then
								// sit at x = 34, 36, 42, 48, 50, with the outer two at the -110
								// floor.
								var tailleCanal = item.ChannelWidth / 5;
								var decalage5G = 0;
								// Above 144 one extra channel is subtracted so that blocks align
								// to 149. For example, channel 149 at width 80 gives (149-1-36)%16
								// = 0, so the block starts at 149; without the -1 the offset would
								// be 1.
								if (item.Channel > 144)
									decalage5G = (item.Channel - 1 - rangZero) % tailleCanal;
								else
									decalage5G = (item.Channel - rangZero) % tailleCanal;

								zones.Add(new WiFiZone()
								{
									Name = item.Ssid,
									Pt1 = new PointF((float)(item.Channel - decalage5G - 2), -110),
									Pt2 = new PointF((float)(item.Channel - decalage5G), (float)item.Signal_dBm),
									Pt3 = new PointF((float)(item.Channel - decalage5G + tailleCanal / 2 - 2), (float)item.Signal_dBm),
									Pt4 = new PointF((float)(item.Channel - decalage5G + tailleCanal - 4), (float)item.Signal_dBm),
									Pt5 = new PointF((float)(item.Channel - decalage5G + tailleCanal - 2), -110),
									Color = GetRandomColor()
								});
								break;
							// Any other width, such as 20, gets a fixed shape spanning channel-2
							// to channel+2, with its flat top from channel-1 to channel+1.
							default:
                                zones.Add(new WiFiZone()
                                {
                                    Name = item.Ssid,
                                    Pt1 = new PointF((float)(item.Channel - 2), -110),
                                    Pt2 = new PointF((float)(item.Channel - 1), (float)item.Signal_dBm),
                                    Pt3 = new PointF((float)item.Channel, (float)item.Signal_dBm),
                                    Pt4 = new PointF((float)(item.Channel + 1), (float)item.Signal_dBm),
                                    Pt5 = new PointF((float)(item.Channel + 2), -110),
                                    Color = GetRandomColor()
                                });
                                break;
						}
						#endregion
					}
				}

				// Zones are drawn in the order of the results, so a later zone covers an earlier
				// one where they overlap.
				await this.RefreshDrawing(_context, zones);
			}
		}


		/// <summary>
		/// Builds a new Random on each call and picks from a fixed palette, so two zones can
		/// receive the same colour.
		/// </summary>
		private string GetRandomColor()
		{
			Random rnd = new Random();
			var color = new string[] { "#fa8072", "#ff69b4", "#FFA500", "#FFD700", "#FFFF00", "#E6E6FA", "#663399", "#483D8B", "#00FF00", "#2E8B57", "#008B8B", "#00FFFF", "#40E0D0", "#4682B4", "#B0E0E6", "#1E90FF", "#0000FF", "#7B68EE", "#000080", "#FFE4C4", "#D2B48C", "#DAA520", "#A52A2A", "#F0FFF0", "#FFE4E1" };
			return color[rnd.Next(color.Length - 1)];
		}


		private async Task RefreshDrawing(Canvas2DContext ctx, List<WiFiZone> zones)
		{
			// These are the Width and Height parameters given to the canvas in BuildRenderTree
			// (1500 and 400).
			long width = _canvasReference.Width;
			long height = _canvasReference.Height;

			await ctx.ClearRectAsync(0, 0, width, height);

			// Fixed data ranges for the chart: signal in dBm on Y, channel numbers on X. Each
			// helper below receives them.
			int minY = -110;
			int maxY = -10;
			int minX = 32;
			int maxX = 170;

			// Order matters: each later call paints over the previous ones, so the zones end up on
			// top of the grid and the bands.
			await DrawBackground(ctx, minX, maxX, minY, maxY);

			// draw y-axis
			await DrawYAxis(ctx, minX, maxX, minY, maxY);

			// draw x-axis
			await DrawXAxis(ctx, minX, maxX, minY, maxY);

			await DrawData(ctx, zones, minX, maxX, minY, maxY);
		}

		/// <summary>
		/// Draws semi-transparent horizontal grid lines across the plot, each with its dBm label
		/// right-aligned 3 px left of the Y axis. The dash pattern is set and then cleared before
		/// stroking, so the lines come out solid.
		/// </summary>
		private async Task DrawYAxisTick(Canvas2DContext ctx, double minX, double maxX, double minY, double maxY)
		{
			await ctx.SetGlobalAlphaAsync(0.5f);
			await ctx.SetLineDashAsync(new float[] { 3, 3 });
			await ctx.SetFillStyleAsync("Black");

			await ctx.SetStrokeStyleAsync("Black");
			await ctx.SetLineDashAsync(new float[] { });
			await this._context.SetFontAsync("12px Arial");

			// Starting at -110 and stepping by 20 gives lines at -110, -90, -70, -50 and -30; the
			// loop stops before -10, so the top edge gets no line.
			int step = 20;

			double current = minY;
			await ctx.BeginPathAsync();
			double x = ConvertXToScreen(minX, minX, maxX);
			double maxxx = ConvertXToScreen(maxX, minX, maxX);

			while (current < maxY)
			{
				double y = ConvertYToScreen(current, minY, maxY);

				await ctx.MoveToAsync(maxxx, y);
				await ctx.LineToAsync(x, y);

				string txt = FormatYAxisTxt(current);
				var measure = await ctx.MeasureTextAsync(txt);
				await ctx.FillTextAsync(txt, x - measure.Width - 3, y + 6);

				current += step;
			}
			await ctx.StrokeAsync();
			await ctx.SetGlobalAlphaAsync(1f);
		}

		/// <summary>
		/// Draws semi-transparent vertical grid lines from the top of the plot to 5 px below the X
		/// axis, with each channel label centred under its line.
		/// </summary>
		private async Task DrawXAxisTick(Canvas2DContext ctx, double minX, double maxX, double minY, double maxY)
		{
			int fontheight = 13;
			await ctx.SetGlobalAlphaAsync(0.5f);
			await ctx.SetLineDashAsync(new float[] { 3, 3 });
			await ctx.SetFillStyleAsync("Black");

			await ctx.SetStrokeStyleAsync("Black");
			await ctx.SetLineDashAsync(new float[] { });
			await this._context.SetFontAsync("12px Arial");


			// From 32 in steps of 4 this yields 32, 36, … 168; 170 is never reached, so the right
			// edge gets no line.
			int step = 4;

			double current = minX;
			await ctx.BeginPathAsync();
			double y = ConvertYToScreen(minY, minY, maxY);
			double maxyx = ConvertYToScreen(maxY, minY, maxY);


			while (current < maxX)
			{
				double x = ConvertXToScreen(current, minX, maxX);

				await ctx.MoveToAsync(x, maxyx);
				await ctx.LineToAsync(x, y + 5);

				string txt = FormatXAxisTxt(current);
				var measure = await ctx.MeasureTextAsync(txt);
				await ctx.FillTextAsync(txt, x - (measure.Width / 2), y + fontheight);

				current += step;
			}
			await ctx.StrokeAsync();
			await ctx.SetGlobalAlphaAsync(1f);
		}

		private async Task DrawData(Canvas2DContext ctx, List<WiFiZone> zones, double minX, double maxX, double minY, double maxY)
		{
			foreach (var zone in zones)
			{
				await DrawData(ctx, zone, minX, maxX, minY, maxY);
			}
		}



		/// <summary>
		/// Connects the five converted points and closes the path back to the first. It fills the
		/// shape at half opacity, then strokes it fully opaque. The network name is written 3 px
		/// above the second point, in the zone's colour because the fill style is still set to it.
		/// </summary>
		private async Task DrawData(Canvas2DContext ctx, WiFiZone zone, double minX, double maxX, double minY, double maxY)
		{
			await ctx.SetFillStyleAsync(zone.Color);
			await ctx.SetStrokeStyleAsync(zone.Color);

			await ctx.BeginPathAsync();


			PointF pt1 = ConvertToScreen(zone.Pt1, minX, maxX, minY, maxY);
			PointF pt2 = ConvertToScreen(zone.Pt2, minX, maxX, minY, maxY);
			PointF pt3 = ConvertToScreen(zone.Pt3, minX, maxX, minY, maxY);
			PointF pt4 = ConvertToScreen(zone.Pt4, minX, maxX, minY, maxY);
			PointF pt5 = ConvertToScreen(zone.Pt5, minX, maxX, minY, maxY);

			await ctx.MoveToAsync(pt1.X, pt1.Y);
			await ctx.LineToAsync(pt2.X, pt2.Y);
			await ctx.LineToAsync(pt3.X, pt3.Y);
			await ctx.LineToAsync(pt4.X, pt4.Y);
			await ctx.LineToAsync(pt5.X, pt5.Y);


			await ctx.ClosePathAsync();

			await ctx.SetGlobalAlphaAsync(0.5f);
			await ctx.FillAsync();
			await ctx.SetGlobalAlphaAsync(1f);
			await ctx.StrokeAsync();

			await ctx.FillTextAsync(zone.Name, pt2.X, pt2.Y - 3);
		}


		/// <summary>
		/// Fills the whole canvas, then shades channel spans with a labelled rectangle each. For
		/// example, channel 50 maps to 1416 × (18/138) + 42 ≈ 226.7 px. The span from 66 to 98 gets
		/// no rectangle and keeps the background colour.
		/// </summary>
		private async Task DrawBackground(Canvas2DContext ctx, double minX, double maxX, double minY, double maxY)
		{

			// Rendu du fond
			await this._context.SetFontAsync("12px Arial");
			await ctx.SetFillStyleAsync("WhiteSmoke");
			await ctx.FillRectAsync(0, 0, this._canvasReference.Width, this._canvasReference.Height);

			// Rendu des zones
			var ptunii1 = this.ConvertXToScreen(minX, minX, maxX);
			var ptunii2 = this.ConvertXToScreen(50, minX, maxX);
			var endofptunii2 = this.ConvertXToScreen(66, minX, maxX);
			var ptunii2e = this.ConvertXToScreen(98, minX, maxX);
			var endofptunii2e = this.ConvertXToScreen(147, minX, maxX);
			var ptunii3 = this.ConvertXToScreen(148, minX, maxX);
			var ISM = this.ConvertXToScreen(164, minX, maxX);
			var endofISM = this.ConvertXToScreen(maxX, minX, maxX);

			await ctx.SetFillStyleAsync("#893A8F30");
			// Each band runs from Margin down to Height-Margin, i.e. 316 px tall with the default
			// Margin, and its label sits 14 px below the band's top.
			await ctx.FillRectAsync(ptunii1, Margin, ptunii2 - ptunii1, (this._canvasReference.Height - Margin * 2));
			await ctx.SetFillStyleAsync("Black");
			await ctx.FillTextAsync("UNII-1", ptunii1 + 2, Margin + 14);

			await ctx.SetFillStyleAsync("#FF00C833");
			await ctx.FillRectAsync(ptunii2, Margin, endofptunii2 - ptunii2, (this._canvasReference.Height - Margin * 2));
			await ctx.SetFillStyleAsync("Black");
			await ctx.FillTextAsync("UNII-2", ptunii2 + 2, Margin + 14);

			await ctx.SetFillStyleAsync("#CAFDD0");
			await ctx.FillRectAsync(ptunii2e, Margin, endofptunii2e - ptunii2e, (this._canvasReference.Height - Margin * 2));
			await ctx.SetFillStyleAsync("Black");
			await ctx.FillTextAsync("UNII-2e", ptunii2e + 2, Margin + 14);

			await ctx.SetFillStyleAsync("#FCFBCC");
			await ctx.FillRectAsync(ptunii3, Margin, ISM - ptunii3, (this._canvasReference.Height - Margin * 2));
			await ctx.SetFillStyleAsync("Black");
			await ctx.FillTextAsync("UNII-3", ptunii3 + 2, Margin + 14);

			await ctx.SetFillStyleAsync("#CCEAFC");
			await ctx.FillRectAsync(ISM, Margin, endofISM - ISM, (this._canvasReference.Height - Margin * 2));
			await ctx.SetFillStyleAsync("Black");
			await ctx.FillTextAsync("ISM", ISM + 2, Margin + 14);
		}

		#region Components tracers


		/// <summary>
		/// Canvas Y grows downward, so the value's share of the range is subtracted from the
		/// bottom. For example, -110 gives 400-0-42 = 358, -10 gives 42, and -70 gives 400-126.4-42
		/// = 231.6. Because of Math.Abs, a value below minY maps to the same height as one equally
		/// far above it.
		/// </summary>
		private double ConvertYToScreen(double value, double minY, double maxY)
		{
			var heightP = (this._canvasReference.Height - Margin * 2);

			var totalHeight = Math.Abs(maxY - minY);
			var currentHeight = Math.Abs(value - minY);

			double percentage = currentHeight / totalHeight;

			return this._canvasReference.Height - heightP * percentage - Margin;
		}

		/// <summary>
		/// A linear map of the data range onto the width minus both margins: 32 gives 42 and 170
		/// gives 1458. Values outside the range land outside the plot area.
		/// </summary>
		private double ConvertXToScreen(double value, double minX, double maxX)
		{
			var widthP = (this._canvasReference.Width - Margin * 2);
			var totalwidth = (maxX - minX);
			var currentwidth = (value - minX);

			double percentage = currentwidth / totalwidth;

			return widthP * percentage + Margin;
		}

		private PointF ConvertToScreen(PointF pt, double minX, double maxX, double minY, double maxY)
		{
			var newX = ConvertXToScreen(pt.X, minX, maxX);
			var newY = ConvertYToScreen(pt.Y, minY, maxY);
			return new PointF((float)newX, (float)newY);
		}


		/// <summary>
		/// Draws the vertical axis at minX from minY to maxY, then hands off to the tick routine.
		/// The float arguments widen to double for the conversions.
		/// </summary>
		private async Task DrawYAxis(Canvas2DContext ctx, float minX, float maxX, float minY, float maxY)
		{
			// set the appropriate settings for the line
			await ctx.SetFillStyleAsync("Black");
			await ctx.SetStrokeStyleAsync("Black");
			await ctx.SetLineDashAsync(new float[] { });

			await this._context.SetFontAsync("12px Arial");

			// create a new 'path'
			var frompt = ConvertToScreen(new PointF(minX, minY), minX, maxX, minY, maxY);
			var topt = ConvertToScreen(new PointF(minX, maxY), minX, maxX, minY, maxY);

			await ctx.BeginPathAsync();
			await ctx.MoveToAsync(frompt.X, frompt.Y);
			await ctx.LineToAsync(topt.X, topt.Y);
			await ctx.StrokeAsync();

			await this.DrawYAxisTick(ctx, minX, maxX, minY, maxY);
		}


		/// <summary>
		/// Draws the horizontal axis along minY from minX to maxX, then its ticks and channel
		/// labels.
		/// </summary>
		private async Task DrawXAxis(Canvas2DContext ctx, float minX, float maxX, float minY, float maxY)
		{
			// set the appropriate settings for the line

			await ctx.SetFillStyleAsync("Black");
			await ctx.SetStrokeStyleAsync("Black");
			await ctx.SetLineDashAsync(new float[] { });

			await this._context.SetFontAsync("12px Arial");

			// create a new 'path'
			var frompt = ConvertToScreen(new PointF(minX, minY), minX, maxX, minY, maxY);
			var topt = ConvertToScreen(new PointF(maxX, minY), minX, maxX, minY, maxY);

			await ctx.BeginPathAsync();
			await ctx.MoveToAsync(frompt.X, frompt.Y);
			await ctx.LineToAsync(topt.X, topt.Y);
			await ctx.StrokeAsync();

			await this.DrawXAxisTick(ctx, minX, maxX, minY, maxY);
		}

		/// <summary>
		/// Format le texte des canaux sur l'Axe X
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		private string FormatXAxisTxt(double val)
		{
			return val.ToString("F0");
		}

		/// <summary>
		/// Format le texte des dBm sur l'Axe Y
		/// </summary>
		/// <param name="val"></param>
		/// <returns></returns>
		private string FormatYAxisTxt(double val)
		{
			return val.ToString("F0");
		}

		#endregion

	}
}
