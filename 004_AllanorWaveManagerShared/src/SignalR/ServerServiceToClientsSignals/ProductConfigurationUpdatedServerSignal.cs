/*
 * Signals that one product's configuration was updated, carrying its ProductId. Its id is its
 * class name, and it reports true for MustBeHandledInstantly.
 */
namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals
{
    public class ProductConfigurationUpdatedServerSignal : ISignal
    {
        public string ProductId { get; set; }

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
