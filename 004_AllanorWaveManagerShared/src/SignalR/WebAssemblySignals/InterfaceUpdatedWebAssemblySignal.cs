/*
 * Signals an interface update. Its id is its class name, and MustBeHandledInstantly reports false.
 */
namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals
{
    public class InterfaceUpdatedWebAssemblySignal : ISignal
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
