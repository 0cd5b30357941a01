/*
 * Implemented by services that attach all their signal handlers in a single call.
 */
namespace Allanor.WaveManager.Communication.Services.InterServices
{
    public interface IInterServiceSignalListener
    {
        void RegisterInterServiceSignalHandlers();
    }
}
