/*
 * Runs one fetching job on a thread-pool task inside a given service scope and announces its end
 * through the Stopped event. Start creates the cancellation source, then runs Initialize followed
 * by DoWork or Stop depending on IsActive. Cancel signals that source, so Start must have run
 * first.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class RunningFetchingJob
    {

        private IServiceScope _serviceScope;
        private InternalFetchingJob _internalFetchingJob;

        public event EventHandler Stopped;

        public RunningFetchingJob(InternalFetchingJob internalFetchingJob, IServiceScope serviceScope)
        {
            _serviceScope = serviceScope;
            _internalFetchingJob = internalFetchingJob;
            JobID = Guid.NewGuid();
        }

        public Guid JobID { get; private set; }
        public Task Task { get; set; }
        public CancellationTokenSource JobCancellationTokenSource { get; set; }


        public override string ToString()
        {
            return _internalFetchingJob.FetchingJob.Name;
        }
      

        public void Start()
        {
            JobCancellationTokenSource = new CancellationTokenSource();

            Task = Task.Run(() =>
            {
                _internalFetchingJob.FetchingJob.Initialize(_serviceScope);
               
                //Check if the job is still active (some jobs can end their life when the job is started)
               if ( _internalFetchingJob.FetchingJob.IsActive)
                {
                    //Do the job
                    _internalFetchingJob.NextExecution = DateTime.UtcNow.Add(_internalFetchingJob.FetchingJob.Interval);
                    // NextExecution is set before DoWork, so the next slot is measured from the
                    // start of this run rather than its end.
                    _internalFetchingJob.FetchingJob.DoWork(JobCancellationTokenSource, this);
                } else
                {
                    //stop the job
                    _internalFetchingJob.FetchingJob.Stop();
                }     

         

            }, JobCancellationTokenSource.Token);

            // This continuation runs whether the task completed, faulted or was cancelled, even if
            // cancellation came before the body started, so Stopped is raised once per Start.
            Task.ContinueWith(tsk =>
            {
                Stopped?.Invoke(this, new EventArgs());
            });
        }
       

        public void ReportProgress(double progress)
        {
        }

        internal void Cancel()
        {
            Console.WriteLine("RunningFetchingJob Cancel: "+ _internalFetchingJob.FetchingJob.Name);                   
            JobCancellationTokenSource.Cancel();
        }
    }
}
