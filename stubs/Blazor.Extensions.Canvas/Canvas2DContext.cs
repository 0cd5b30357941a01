// stand-in for Blazor.Extensions.Canvas: the 2d drawing context, each call forwarded to the browser canvas.
using Microsoft.JSInterop;

namespace Blazor.Extensions.Canvas.Model
{
    public class TextMetrics
    {
        public double Width { get; set; }
    }
}

namespace Blazor.Extensions.Canvas.Canvas2D
{
    using Blazor.Extensions.Canvas.Model;

    public static class CanvasContextExtensions
    {
        public static async Task<Canvas2DContext> CreateCanvas2DAsync(this BECanvasComponent canvas)
        {
            var module = await canvas.JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Blazor.Extensions.Canvas/BlazorExtensionsCanvas.js");
            return new Canvas2DContext(module, canvas);
        }
    }

    /// <summary>
    /// This stub covers only the members listed here; the library's Canvas2DContext also has
    /// others, such as ArcAsync, RectAsync, SaveAsync and RestoreAsync.
    /// </summary>
    public class Canvas2DContext
    {
        private readonly IJSObjectReference _module;
        private readonly BECanvasComponent _canvas;

        internal Canvas2DContext(IJSObjectReference module, BECanvasComponent canvas)
        {
            _module = module;
            _canvas = canvas;
        }

        private Task CallAsync(string method, params object[] args) => _module.InvokeVoidAsync("call", _canvas.CanvasReference, method, args).AsTask();

        private Task SetAsync(string property, object value) => _module.InvokeVoidAsync("set", _canvas.CanvasReference, property, value).AsTask();

        public Task SetFontAsync(string value) => SetAsync("font", value);

        public Task SetFillStyleAsync(string value) => SetAsync("fillStyle", value);

        public Task SetStrokeStyleAsync(string value) => SetAsync("strokeStyle", value);

        public Task SetGlobalAlphaAsync(float value) => SetAsync("globalAlpha", value);

        public Task SetLineDashAsync(float[] segments) => CallAsync("setLineDash", (object)segments);

        public Task BeginPathAsync() => CallAsync("beginPath");

        public Task ClosePathAsync() => CallAsync("closePath");

        public Task MoveToAsync(double x, double y) => CallAsync("moveTo", x, y);

        public Task LineToAsync(double x, double y) => CallAsync("lineTo", x, y);

        public Task StrokeAsync() => CallAsync("stroke");

        public Task FillAsync() => CallAsync("fill");

        public Task FillRectAsync(double x, double y, double width, double height) => CallAsync("fillRect", x, y, width, height);

        public Task ClearRectAsync(double x, double y, double width, double height) => CallAsync("clearRect", x, y, width, height);

        public Task FillTextAsync(string text, double x, double y) => CallAsync("fillText", text, x, y);

        public async Task<TextMetrics> MeasureTextAsync(string text) => await _module.InvokeAsync<TextMetrics>("measureText", _canvas.CanvasReference, text);
    }
}
