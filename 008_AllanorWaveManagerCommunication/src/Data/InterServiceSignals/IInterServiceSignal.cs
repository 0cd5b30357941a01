/*
 * Contract for signal payloads, each able to report its own identifier.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceSignals
{
    public interface IInterServiceSignal
    {
        string GetId();
    }
}
