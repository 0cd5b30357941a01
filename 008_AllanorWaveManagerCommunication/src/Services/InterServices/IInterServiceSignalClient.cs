/*
 * Sends signal messages either to every service or to one named target, registers handlers for
 * each signal type, and raises an event after the client reconnects.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using System;

namespace Allanor.WaveManager.Communication.Services.InterServices
{
    public interface IInterServiceSignalClient
    {
        event EventHandler InterServiceSignalClientReConnected;

        void RegisterSignalHandler<TMessage>(Action<string, string> handler)
            where TMessage : IInterServiceSignal;
        void SendToAll(InterServiceSignalMessage signalMessage);
        void Send(InterServiceSignalMessage signalMessage, string sendTo);
    }
}
