namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    /// <summary>
    /// Marks the business logic services of the worker; Startup registers every class
    /// implementing it as a singleton of its own type.
    /// </summary>
    public interface IWmWorkerBL
    {
    }
}
