/*
 * Declares a service that accepts SignalR signals, optionally tied to an associated client id.
 */
using Allanor.WaveManager.Shared.SignalR;

namespace Allanor.WaveManager.Server.Services.SignalRServices
{
    public interface ISignalRHandlerService
    {
        void AddSignal(ISignal signal);
        void AddSignal(ISignal signal, string associatedClientId);
    }
}
