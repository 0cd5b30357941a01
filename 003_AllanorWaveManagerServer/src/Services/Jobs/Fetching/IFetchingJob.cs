/*
 * Contract for a fetching job. Name and StartDelay are read-only, while the active flag, the
 * periodic flag and Interval can be set. Initialize takes a DI service scope, DoWork takes a
 * cancellation source and a RunningFetchingJob context, and Stop has no arguments.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public interface IFetchingJob
    {
        string Name { get; }
        bool IsActive { get; set; }
        bool IsPeriodic { get; set; }
        TimeSpan Interval { get; set; }
        TimeSpan StartDelay { get; }
        void Initialize (IServiceScope scopeSrvce);
        void DoWork (CancellationTokenSource canceltokensource, RunningFetchingJob context);
        void Stop ();
    }
}
