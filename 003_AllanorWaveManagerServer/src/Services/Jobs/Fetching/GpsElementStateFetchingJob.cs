/*
 * Periodically reads the state of each GPS element listed by CollectService over SNMP and reports
 * it back to CollectService. Initialize must run before DoWork: it caches the operational setting
 * and the request list, and takes IsActive and Interval from the data collection settings. DoWork
 * processes the list in batches of five parallel tasks, each bounded by twice the SNMP timeout. A
 * static busy flag shared by all instances of this class skips a run while another run is still in
 * progress.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class GpsElementStateFetchingJob : IFetchingJob
    {

        private ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting;
        /// <summary>
        /// Batch size: the number of parallel SNMP requests per batch.
        /// </summary>
        private static int Snmp_Request_Number_Per_Iteration = 5;
        private static volatile bool IsBusy = false;
        // Cette liste représente les eléments dont l'etat est à mettre à jour avec leurs informations respectives
        private List<SnmpGpsElementStateFetchingRequest> _snmpGpsElementStateFetchingRequests;
        public string Name => "Gps Element state fetching job";

        public TimeSpan Interval { get; set; }

        public bool IsActive { get; set; } = true;
        public bool IsPeriodic { get; set; } = true;
        public TimeSpan StartDelay => TimeSpan.FromSeconds(10);

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<GpsElementStateFetchingJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
            _snmpGpsElementStateFetchingRequests = _collectService.GetGpsElementStateFetchingRequests();
            IsActive = _currentOperationalSetting.IsDataCollectionEnabled;
            // Uses the same data collection interval, in seconds, as the function state job.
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
                    // Paging by five: with 7 requests, batch 1 takes items 0–4 and batch 2 takes
                    // items 5–6, then the loop stops.
                    var snmpGpsElementStateFetchingRequests = _snmpGpsElementStateFetchingRequests.Skip((iterationCount-1) * Snmp_Request_Number_Per_Iteration).Take(Snmp_Request_Number_Per_Iteration).ToList();
                    Task[] tasks = new Task[snmpGpsElementStateFetchingRequests.Count];
                    CancellationTokenSource taskCancellationTokenSource = new CancellationTokenSource();
                    CancellationToken taskCancellationToken = taskCancellationTokenSource.Token;
                    for (int i = 0; i < snmpGpsElementStateFetchingRequests.Count; i++)
                    {
                        // A per-iteration local, so each task's lambda captures its own request.
                        var snmpGpsElementStateFetchingRequest = snmpGpsElementStateFetchingRequests[i];
                        tasks[i] = Task.Run(() =>
                        {
                            SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, snmpGpsElementStateFetchingRequest.ProductFirmwareExtension);
                            var snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpGpsElementStateFetchingRequest.ProductRange);
                            if (snmpRequestHandler != null)
                            {
                                // GetGpsElements can return several states, but only the first one
                                // is used and tagged with this request's product and GPS element
                                // IDs.
                                var gpsElementFetchingResponse = snmpRequestHandler.GetGpsElements(_logger, snmpEngine, snmpGpsElementStateFetchingRequest);
                                // Nothing is reported when the product did not answer or answered
                                // with no GPS state.
                                if (gpsElementFetchingResponse.IsResponseReceived && gpsElementFetchingResponse.SnmpGpsElementStates.Any())
                                {
                                    SnmpGpsElementStateFetchingResponse gpsElementStateFetchingResponse = new SnmpGpsElementStateFetchingResponse() { ProductId = snmpGpsElementStateFetchingRequest.ProductId, GpsEelementId = snmpGpsElementStateFetchingRequest.GpsElementId, SnmpGpsElementState = gpsElementFetchingResponse.SnmpGpsElementStates.First(), IsResponseReceived = true };
                                    // Responses from tasks that outlived the batch wait, or that
                                    // finished after job cancellation, are dropped here.
                                    if (!jobCancellationToken.IsCancellationRequested && !taskCancellationToken.IsCancellationRequested)
                                    {
                                        _collectService.HandleGpsElementStateFetchingResponse(gpsElementStateFetchingResponse); //mise à jour de l'état des elements filtrés.                                
                                    }
                                }
                            }
                        }, taskCancellationToken);
                    }

                    // Bounded by 2 × SnmpTimeOut_Ms. Cancellation or a faulted task throws into
                    // the catch below, which abandons the remaining batches.
                    Task.WaitAll(tasks, 2 * _currentOperationalSetting.SnmpTimeOut_Ms, jobCancellationToken);
                    // Flags this batch as over, so late tasks skip reporting and unstarted ones do
                    // not run.
                    taskCancellationTokenSource.Cancel();
                    // Fewer than five items means this was the last batch. An exact multiple of
                    // five costs one extra empty pass.
                    if (snmpGpsElementStateFetchingRequests.Count < Snmp_Request_Number_Per_Iteration)
                    {
                        break;
                    }
                    iterationCount++;
                }
            }
            catch (Exception e)
            {
                _logger.LogError($"Error during fetchinf function state product data, error: {e.Message}");
            }
            finally
            {
                // Reset in finally so an exception does not leave the job blocked for good.
                IsBusy = false;
            }
        }
        public void Stop()
        {
        }
    }
}
