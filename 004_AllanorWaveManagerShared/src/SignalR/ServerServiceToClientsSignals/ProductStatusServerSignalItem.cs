/*
 * Plain pair of a product id and its status DTO. It does not implement ISignal and has no
 * behaviour of its own.
 */
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;

namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;

public class ProductStatusServerSignalItem
{
    public string ProductId { get; set; }
    public ProductStatusDTO Status { get; set; }
}
