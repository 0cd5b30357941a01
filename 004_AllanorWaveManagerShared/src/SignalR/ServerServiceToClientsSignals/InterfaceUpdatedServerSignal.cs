/*
 * Signals that an interface was updated. Its id is its class name, and MustBeHandledInstantly
 * reports false.
 */
namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals
{
    public class InterfaceUpdatedServerSignal : ISignal
    {
        public string GetId()
        {
            return GetType().Name;
        }

        public bool MustBeHandledInstantly()
        {
            return false;
        }
    }
}
