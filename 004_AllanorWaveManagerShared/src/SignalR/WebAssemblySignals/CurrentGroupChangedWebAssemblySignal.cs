/*
 * Carries the new group DTO and a ShowUnassociated flag. GetId ignores both and returns only the
 * type name, and MustBeHandledInstantly returns true.
 */
using Allanor.WaveManager.Shared.DTO.Groups;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

public class CurrentGroupChangedWebAssemblySignal : ISignal
{
    public GroupDTO NewGroup { get; set; }
    public bool ShowUnassociated { get; set; }
    public string GetId()
    {
        return GetType().Name;
    }

    public bool MustBeHandledInstantly()
    {
        return true;
    }
}
