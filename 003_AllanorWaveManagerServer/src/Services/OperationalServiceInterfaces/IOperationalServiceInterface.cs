/*
 * Lifecycle contract for operational services: a name, an initialization order value, and
 * Initialize, Start and Stop calls.
 */
using Allanor.WaveManager.Communication.Services.InterServices;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces
{
    public interface IOperationalServiceInterface
    {   
        int InitializationOrder { get; }

        string Name { get;  }

        void Initialize();

        void Start();

        void Stop();
    }
}
