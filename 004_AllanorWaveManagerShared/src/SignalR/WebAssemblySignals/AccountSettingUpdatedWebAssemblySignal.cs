/*
 * Signal with no payload. Its id is the runtime type name, and MustBeHandledInstantly returns
 * true.
 */
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

public class AccountSettingUpdatedWebAssemblySignal : ISignal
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
