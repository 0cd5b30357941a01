/*
 * Signal carrying a list of product status items, not flagged for instant handling.
 */
namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals
{
    public class ProductStatusUpdatedServerSignal : ISignal
    {
        public List<ProductStatusServerSignalItem> Statuses { get; set; }

        public string GetId()
        {
            // Type name plus a fresh GUID gives a different id on every call, unlike the other
            // signals, whose id is their type name alone.
            return GetType().Name + System.Guid.NewGuid().ToString();
        }

        public bool MustBeHandledInstantly()
        {
            return false;
        }
    }

}
