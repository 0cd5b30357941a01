/*
 * Signals the no-interface-selected state through an IsOn flag. Its id is its class name, and
 * MustBeHandledInstantly reports true.
 */
namespace Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals
{
    public class NoInterfaceSelectedServerSignal : ISignal  
    {
        public bool IsOn { get; set; }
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
