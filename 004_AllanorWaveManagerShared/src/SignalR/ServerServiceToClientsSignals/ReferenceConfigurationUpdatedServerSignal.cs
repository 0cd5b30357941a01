/*
 * Payload-less signal identified by its type name alone and flagged to be handled instantly.
 */
namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals
{
    public class ReferenceConfigurationUpdatedServerSignal : ISignal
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
