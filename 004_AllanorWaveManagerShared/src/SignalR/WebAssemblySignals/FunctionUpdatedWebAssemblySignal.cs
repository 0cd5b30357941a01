/*
 * Signals a function update. Its id is its class name, and MustBeHandledInstantly reports false.
 */
namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals
{
    public class FunctionUpdatedWebAssemblySignal : ISignal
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
