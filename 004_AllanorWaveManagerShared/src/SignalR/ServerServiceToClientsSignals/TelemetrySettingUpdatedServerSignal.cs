/*
 * Signals that telemetry settings were updated. Its id is its class name, and
 * MustBeHandledInstantly reports true.
 */
namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals
{
    public class TelemetrySettingUpdatedServerSignal : ISignal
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
