/*
 * Signals a network update. Its id is its class name, and MustBeHandledInstantly reports false.
 */
namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals
{
    public class NetworkUpdatedWebAssemblySignal : ISignal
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
