/*
 * Contract for a scheduler service controlled only through Start and Stop.
 */
namespace Allanor.WaveManager.Server.Services.InitServices
{
    public interface IInitSchedulerService
    {
        void Start();
        void Stop();
    }
}
