/*
 * Declares a signal mapper service: an inter-service signal listener with a parameterless
 * Initialize method.
 */
using Allanor.WaveManager.Communication.Services.InterServices;

namespace Allanor.WaveManager.Server.Services.SignalMapperServices
{
    public interface ISignalMapperService : IInterServiceSignalListener
    {
        void Initialize();
    }
}
