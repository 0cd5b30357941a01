/*
 * Declares a minimal start and stop contract for a scheduler.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices
{
    public interface IOperationalSchedulerService
    {
        void Start ();

        void Stop ();
    }
}
