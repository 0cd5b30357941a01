namespace Allanor.WaveManager.Shared.SignalR;

/// <summary>
/// Interface used to indicate that a class listens to signals, whatever their kind.
/// </summary>
public interface IListener
{
}

/// <summary>
/// Interface used to indicate that a class can handle different kinds of signals.
/// </summary>
/// <typeparam name="T">The kind of signal the object can handle.</typeparam>
public interface IListener<T> : IListener
{
    /// <summary>
    /// The implemented method that decides how to handle the signal.
    /// </summary>
    /// <param name="obj">The signals to handle.</param>
    void Handle(T obj);
}
