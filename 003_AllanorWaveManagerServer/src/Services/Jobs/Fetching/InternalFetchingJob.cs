/*
 * Pairs a fetching job with its next execution time; its string form is the job's name.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class InternalFetchingJob
    {
        public IFetchingJob FetchingJob { get; set; }
        public DateTime NextExecution { get; set; }

        public override string ToString()
        {
            return FetchingJob.Name;
        }
    }
}
