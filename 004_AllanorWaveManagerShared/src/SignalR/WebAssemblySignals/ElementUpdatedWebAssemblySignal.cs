/*
 * Signals an element update. Its id is its class name, and MustBeHandledInstantly reports false.
 */
namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals
{
    public class ElementUpdatedWebAssemblySignal : ISignal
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
