/*
 * Declares a SignalR connection tracker exposing a connection count, an any-connections flag, and
 * connection and disconnection handlers.
 */
namespace Allanor.WaveManager.Server.Services.SignalRServices
{
    public interface ISignalRConnectionTracker
    {
        int ConnectionCount { get; }
        bool HasConnections { get; }

        void HandleConnection();
        void HandleDisconnection();
    }
}
