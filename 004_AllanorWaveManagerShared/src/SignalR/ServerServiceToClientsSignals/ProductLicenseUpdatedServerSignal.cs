/*
 * Carries one product's license DTO. GetId appends ProductId to the type name, so ids differ per
 * product; a null ProductId leaves just the type name. MustBeHandledInstantly returns false.
 */
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;

public class ProductLicenseUpdatedServerSignal : ISignal
{
    public string ProductId { get; set; }
    public ProductLicenseDTO License { get; set; }

    public string GetId()
    {
        return GetType().Name + ProductId;
    }

    public bool MustBeHandledInstantly()
    {
        return false;
    }
}
