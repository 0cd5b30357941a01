/*
 * Signal with no payload whose GetId is the runtime type name alone. MustBeHandledInstantly
 * returns false.
 */
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;

public class LicenseStatusUpdatedServerSignal : ISignal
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
