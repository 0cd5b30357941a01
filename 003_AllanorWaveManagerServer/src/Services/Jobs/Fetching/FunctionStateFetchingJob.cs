/*
 * Periodically polls the state of each function listed by CollectService over SNMP and hands each
 * response back to CollectService. Initialize must run before DoWork: it caches the operational
 * setting and the request list once, and derives IsActive and Interval from the data collection
 * settings. DoWork walks the list in batches of five, runs each batch's requests in parallel, and
 * waits a bounded time before moving to the next batch. A static busy flag, shared by every
 * instance of this class, makes a run return at once while another run is still in progress.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.EventServices;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Udap;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Shared;
using Allanor.WaveManager.Shared.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Timers;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class FunctionStateFetchingJob : IFetchingJob
    {
        private ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting;
        /// <summary>
        /// Batch size: at most this many SNMP requests run in parallel at a time.
        /// </summary>
        private static int Snmp_Request_Number_Per_Iteration = 5;
        private static volatile bool IsBusy = false;
        // Cette liste représente les eléments dont l'etat est à mettre à jour avec leurs informations respectives
        private List<SnmpFunctionStateFetchingRequest> _snmpFunctionStateFetchingRequests;
        public string Name => "Function state fetching job";

        public TimeSpan Interval { get; set; }

        public bool IsActive { get; set; } = true;
        public bool IsPeriodic { get; set; } = true;
        public TimeSpan StartDelay => TimeSpan.FromSeconds(10);

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<FunctionStateFetchingJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
            _snmpFunctionStateFetchingRequests = _collectService.GetFunctionStateFetchingRequests();
            IsActive = _currentOperationalSetting.IsDataCollectionEnabled;
            // DataCollectionInterval_S is in seconds; for example, 30 gives a 30 s interval
            // between runs.
            Interval = TimeSpan.FromSeconds(_currentOperationalSetting.DataCollectionInterval_S);
        }

        public void DoWork(CancellationTokenSource jobCancellationTokenSource, RunningFetchingJob context)
        {
            CancellationToken jobCancellationToken = jobCancellationTokenSource.Token;
            // Ceci permet d'éviter que le job soit démarré alors que le precedent n'est pas terminé
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                var iterationCount = 1;
                while (true)
                {
                    // Batch n covers items (n-1)*5 through n*5-1. With 12 requests the batches
                    // hold 5, 5 and 2 items.
                    var snmpFunctionStateFetchingRequests = _snmpFunctionStateFetchingRequests.Skip((iterationCount - 1) * Snmp_Request_Number_Per_Iteration).Take(Snmp_Request_Number_Per_Iteration).ToList();
                    Task[] tasks = new Task[snmpFunctionStateFetchingRequests.Count];
                    // A fresh source per batch, so cancelling one batch's stragglers does not
                    // affect the next batch.
                    CancellationTokenSource taskCancellationTokenSource = new CancellationTokenSource();
                    CancellationToken taskCancellationToken = taskCancellationTokenSource.Token;
                    for (int i = 0; i < snmpFunctionStateFetchingRequests.Count; i++)
                    {
                        // Copied into a per-iteration local so each task's closure holds its own
                        // request instead of the shared loop index.
                        var snmpFunctionStateFetchingRequest = snmpFunctionStateFetchingRequests[i];
                        tasks[i] = Task.Run(() =>
                        {
                            SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, snmpFunctionStateFetchingRequest.ProductFirmwareExtension);
                            var snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpFunctionStateFetchingRequest.ProductRange);
                            if (snmpRequestHandler != null)
                            {
                                SnmpFunctionStateFetchingResponse functionStateFetchingResponse = snmpRequestHandler.GetFunctionState(_logger, snmpEngine, snmpFunctionStateFetchingRequest);
                                // A task still running after the batch wait finishes its SNMP
                                // call, but this check stops its response from reaching
                                // CollectService.
                                if (!jobCancellationToken.IsCancellationRequested && !taskCancellationToken.IsCancellationRequested)
                                {
                                    _collectService.HandleFunctionStateFetchingResponse(functionStateFetchingResponse); //mise à jour de l'état des elements filtrés.                                
                                }
                            }
                        }, taskCancellationToken);
                    }

                    // Waits up to twice the SNMP timeout; for example, 1000 ms gives 2000 ms. On
                    // timeout it returns false. Job cancellation throws OperationCanceledException
                    // and a faulted task throws AggregateException; the catch below handles both
                    // and ends the whole run.
                    Task.WaitAll(tasks, 2 * _currentOperationalSetting.SnmpTimeOut_Ms, jobCancellationToken);
                    // Marks this batch's tasks as late, so tasks not yet started never start and
                    // finished calls are not reported.
                    taskCancellationTokenSource.Cancel();
                    // A short batch means the list is exhausted. When the count is a multiple of
                    // five, one extra empty batch ends the loop, and an empty list gives a single
                    // empty batch.
                    if (snmpFunctionStateFetchingRequests.Count < Snmp_Request_Number_Per_Iteration)
                    {
                        break;
                    }
                    iterationCount++;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Error during fetching function state product data, error: {e.Message}");
            }
            finally
            {
                // Cleared on every exit path, including exceptions, so later scheduled runs are
                // not skipped.
                IsBusy = false;
            }
        }
        public void Stop()
        {
        }
    }
}
