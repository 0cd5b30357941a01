/*
 * Payload-less signal identified by its type name and flagged for instant handling.
 */
namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals
{
    public class UserUpdatedServerSignal : ISignal
    {
        public string GetId()
        {
            return GetType().Name;
        }

        public bool MustBeHandledInstantly()
        {
            return true;
        }
    }
}
