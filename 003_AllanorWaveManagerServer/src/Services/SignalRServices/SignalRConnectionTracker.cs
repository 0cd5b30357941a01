using Allanor.WaveManager.Server.Services.SignalRServices;

namespace Allanor.WaveManager.Server.Services.SignalRServices;

public class SignalRConnectionTracker : ISignalRConnectionTracker
{
  // Thread-safe tracker for connected signalR client connections number.
  private int _count = 0;
  /// <summary>
  /// Read without a lock, so a caller may see a count that changes right after the check.
  /// </summary>
  public int ConnectionCount => Volatile.Read(ref _count);
  public bool HasConnections => (ConnectionCount > 0);

  /// <summary>
  /// Event launched by signalR client connection hub context
  /// </summary>
  public void HandleConnection()
  {
      // Atomic increment keeps the count exact when several clients connect at once.
      Interlocked.Increment(ref _count);
  }

  /// <summary>
  /// Event launched by signalR client disconnection hub context
  /// </summary>
  public void HandleDisconnection()
  {
      // Nothing stops the count going below zero if disconnects outnumber connects.
      Interlocked.Decrement(ref _count);
  }
}
