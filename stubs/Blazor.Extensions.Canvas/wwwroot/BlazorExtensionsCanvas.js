// stand-in for Blazor.Extensions.Canvas: forwards the .NET drawing calls to the canvas' 2d context.
export function call(canvas, method, args) {
    canvas.getContext("2d")[method](...args);
}

export function set(canvas, property, value) {
    canvas.getContext("2d")[property] = value;
}

export function measureText(canvas, text) {
    return { width: canvas.getContext("2d").measureText(text).width };
}
