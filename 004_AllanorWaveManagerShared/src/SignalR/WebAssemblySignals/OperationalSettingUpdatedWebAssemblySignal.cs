/*
 * Signals an operational setting update. Its id is its class name, and MustBeHandledInstantly
 * reports true.
 */
namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals
{
    public class OperationalSettingUpdatedWebAssemblySignal : ISignal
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
