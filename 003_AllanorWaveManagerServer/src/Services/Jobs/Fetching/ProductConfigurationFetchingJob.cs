/*
 * Periodically polls the full configuration of each listed product over SNMP and hands each
 * complete result to CollectService. The configuration covers elements, cellular and GPS elements
 * where the product has them, functions, and networks. Initialize must run before DoWork: it
 * caches the operational setting and the request list, and takes IsActive and Interval from the
 * product polling settings. DoWork processes the list in batches of five parallel tasks, waits up
 * to twice the SNMP timeout for each batch, and reports a product only when every query it made
 * got an answer. A static busy flag shared by all instances makes an overlapping run return
 * immediately.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.EventServices;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Common;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Shared.Models;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class ProductConfigurationFetchingJob : IFetchingJob
    {
        private ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting;
        /// <summary>
        /// Batch size for parallel SNMP polling.
        /// </summary>
        private static int Snmp_Request_Number_Per_Iteration = 5;
        /// <summary>
        /// Shared by all instances of this class; it is set for the length of one DoWork run.
        /// </summary>
        private static volatile bool IsBusy = false;
        // Cette liste représente les eléments dont l'etat est à mettre à jour avec leurs informations respectives
        private List<SnmpProductConfigurationFetchingRequest> _snmpProductConfigurationRequests;
        public string Name => "Product configuration fetching job";

        public TimeSpan Interval { get; set; }

        public bool IsActive { get; set; } = true;
        public bool IsPeriodic { get; set; } = true;
        public TimeSpan StartDelay => TimeSpan.FromSeconds(10);

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<ProductConfigurationFetchingJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
            _snmpProductConfigurationRequests = _collectService.GetProductConfigurationFetchingRequests();
            IsActive = _currentOperationalSetting.IsPollingProductsEnabled;
            // PollingProductsInterval_S is in seconds; for example, 60 gives one poll per minute.
            Interval = TimeSpan.FromSeconds(_currentOperationalSetting.PollingProductsInterval_S);
        }

        public void DoWork(CancellationTokenSource jobCancellationTokenSource, RunningFetchingJob context)
        {
            CancellationToken jobCancellationToken = jobCancellationTokenSource.Token;
            // Ceci permet d'éviter que le job soit démarré alors que le precedent n'est pas terminé
            if (IsBusy)
            {
                return ;
            }
            IsBusy = true;


            try
            {
                var iterationCount = 1;
                while (true)
                {
                    // Takes the next slice of five requests. With 11 requests the slices hold 5, 5
                    // and 1 items.
                    var snmpProductConfigurationFetchingRequests = _snmpProductConfigurationRequests.Skip((iterationCount - 1) * Snmp_Request_Number_Per_Iteration).Take(Snmp_Request_Number_Per_Iteration).ToList();
                    Task[] tasks = new Task[snmpProductConfigurationFetchingRequests.Count];
                    // Each batch has its own cancellation source, cancelled right after the batch
                    // wait.
                    CancellationTokenSource taskCancellationTokenSource = new CancellationTokenSource();
                    CancellationToken taskCancellationToken = taskCancellationTokenSource.Token;
                    for (int i = 0; i < snmpProductConfigurationFetchingRequests.Count; i++)
                    {
                        // Local copy, so each task's lambda captures its own request and not the
                        // changing loop index.
                        var snmpProductConfigurationRequest = snmpProductConfigurationFetchingRequests[i];
                        tasks[i] = Task.Run(() =>
                        {
                            SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, snmpProductConfigurationRequest.ProductFirmwareExtension);
                            var snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpProductConfigurationRequest.ProductRange);
                            // A product range with no handler produces no task work and no report.
                            if (snmpRequestHandler != null)
                            {
                                // Mise à jour les elements (Element, Gps, Cellular)

                                SnmpProductConfigurationFetchingResponse productConfigurationFetchingResponse = new SnmpProductConfigurationFetchingResponse();
                                productConfigurationFetchingResponse.ProductId = snmpProductConfigurationRequest.ProductId;
                                // The SNMP queries for one product run one after another inside
                                // its task, so a product with cellular and GPS elements makes five
                                // queries before it can report.
                                productConfigurationFetchingResponse.SnmpElementFetchingResponse = snmpRequestHandler.GetElements(_logger, snmpEngine, snmpProductConfigurationRequest);
                                // Cellular and GPS queries are made only when the request says the
                                // product has such elements. Otherwise those responses stay unset.
                                if (snmpProductConfigurationRequest.ProductHasCellularElements)
                                {
                                    productConfigurationFetchingResponse.SnmpCellularElementFetchingResponse = snmpRequestHandler.GetCellularElements(_logger, snmpEngine, snmpProductConfigurationRequest);
                                }
                                if (snmpProductConfigurationRequest.ProductHasGpsElements)
                                {
                                    productConfigurationFetchingResponse.SnmpGpsElementFetchingResponse = snmpRequestHandler.GetGpsElements(_logger, snmpEngine, snmpProductConfigurationRequest);
                                }
                                // Mise à jour les Fonctions
                                productConfigurationFetchingResponse.SnmpFunctionFetchingResponse = snmpRequestHandler.GetFunctions(_logger, snmpEngine, snmpProductConfigurationRequest);
                                // Mise à jour des Réseaux
                                productConfigurationFetchingResponse.SnmpNetworkFetchingResponse = snmpRequestHandler.GetNetworks(_logger, snmpEngine, snmpProductConfigurationRequest);


                                // All-or-nothing: the product is reported only if elements,
                                // functions and networks all answered, plus cellular and GPS where
                                // queried. Any missing answer discards the whole result for this
                                // cycle.
                                if (productConfigurationFetchingResponse.SnmpElementFetchingResponse.IsResponseReceived)
                                {
                                    // For products without cellular elements, the unset cellular
                                    // response is never read, because the first operand
                                    // short-circuits.
                                    if (!snmpProductConfigurationRequest.ProductHasCellularElements || productConfigurationFetchingResponse.SnmpCellularElementFetchingResponse.IsResponseReceived)
                                    {
                                        // Same short-circuit for GPS: the response is checked only
                                        // when the product has GPS elements.
                                        if (!snmpProductConfigurationRequest.ProductHasGpsElements || productConfigurationFetchingResponse.SnmpGpsElementFetchingResponse.IsResponseReceived)
                                        {
                                            if (productConfigurationFetchingResponse.SnmpFunctionFetchingResponse.IsResponseReceived && productConfigurationFetchingResponse.SnmpNetworkFetchingResponse.IsResponseReceived)
                                            {
                                                // A task that finished after the batch wait, or
                                                // after job cancellation, drops its result here.
                                                if (!jobCancellationToken.IsCancellationRequested && !taskCancellationToken.IsCancellationRequested)
                                                {
                                                    _collectService.HandleProductConfigurationFetchingResponse(productConfigurationFetchingResponse); //mise à jour de l'état des elements filtrés.                                
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        
                        }, taskCancellationToken);
                    }

                    // Waits up to 2 × SnmpTimeOut_Ms for the whole batch, even though each task
                    // makes several sequential queries; tasks still running then continue but
                    // cannot report. Job cancellation or a faulted task throws into the catch
                    // below and ends the run.
                    Task.WaitAll(tasks,2 * _currentOperationalSetting.SnmpTimeOut_Ms, jobCancellationToken);
                    // Signals late tasks in this batch to skip reporting, and prevents tasks that
                    // have not started from running.
                    taskCancellationTokenSource.Cancel();
                    // A batch smaller than five ends the loop. An exact multiple of five needs one
                    // more empty pass, and an empty list runs one empty batch.
                    if(snmpProductConfigurationFetchingRequests.Count < Snmp_Request_Number_Per_Iteration) 
                    {
                        break;
                    }
                    iterationCount++;
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the requests in later batches are not
                // polled in this run.
                _logger.LogError($"Error during polling product configuration, error: {e.Message}");
            }
            finally
            {
                // Always cleared so the next scheduled run can proceed.
                IsBusy = false;
            }
        }
        public void Stop()
        {
        }
    }
}
