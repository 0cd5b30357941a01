// stand-in for Blazored.Modal: IModalService, the reference of a shown modal and the service behind them.
using Microsoft.AspNetCore.Components;

namespace Blazored.Modal.Services;

/// <summary>
/// Only these five overloads exist in this stub; the library's IModalService also has others, such
/// as Show&lt;T&gt;() without a title.
/// </summary>
public interface IModalService
{
    IModalReference Show<T>(string title) where T : IComponent;

    IModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent;

    IModalReference Show<T>(string title, ModalParameters parameters, ModalOptions options) where T : IComponent;

    IModalReference Show(Type component, string title);

    IModalReference Show(Type component, string title, ModalParameters parameters);
}

/// <summary>
/// The stub's reference exposes only Result; the library's IModalReference also lets the caller
/// close the modal through Close.
/// </summary>
public interface IModalReference
{
    Task<ModalResult> Result { get; }
}

public sealed class ModalReference : IModalReference
{
    private readonly TaskCompletionSource<ModalResult> _result = new();
    private readonly ModalService _service;

    internal ModalReference(ModalService service, Type componentType, string title, ModalParameters parameters, ModalOptions options)
    {
        _service = service;
        ComponentType = componentType;
        Title = title;
        Parameters = parameters ?? new ModalParameters();
        Options = options ?? new ModalOptions();
    }

    internal Type ComponentType { get; }
    internal string Title { get; }
    internal ModalParameters Parameters { get; }
    internal ModalOptions Options { get; }

    public Task<ModalResult> Result => _result.Task;

    // Takes the modal off the screen, then completes the awaited Result.
    internal void Close(ModalResult result)
    {
        _service.Remove(this);
        _result.TrySetResult(result);
    }
}

internal sealed class ModalService : IModalService
{
    // The active BlazoredModal host listens to these to add/remove the modal it renders.
    internal event Action<ModalReference> Shown;
    internal event Action<ModalReference> Closed;

    public IModalReference Show<T>(string title) where T : IComponent => Open(typeof(T), title, null, null);

    public IModalReference Show<T>(string title, ModalParameters parameters) where T : IComponent => Open(typeof(T), title, parameters, null);

    public IModalReference Show<T>(string title, ModalParameters parameters, ModalOptions options) where T : IComponent => Open(typeof(T), title, parameters, options);

    public IModalReference Show(Type component, string title) => Open(component, title, null, null);

    public IModalReference Show(Type component, string title, ModalParameters parameters) => Open(component, title, parameters, null);

    private ModalReference Open(Type component, string title, ModalParameters parameters, ModalOptions options)
    {
        var reference = new ModalReference(this, component, title, parameters, options);
        Shown?.Invoke(reference);
        return reference;
    }

    internal void Remove(ModalReference reference) => Closed?.Invoke(reference);
}
