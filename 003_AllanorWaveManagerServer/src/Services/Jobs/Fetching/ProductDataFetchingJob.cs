/*
 * Polls every configured product over SNMP in batches of ten and hands each result, or a missing
 * answer, to CollectService. Initialize loads the settings, the enabled interfaces and the request
 * list from the scope. DoWork then walks that list batch by batch. For each batch it runs one task
 * per request, waits at most twice the SNMP timeout, and marks as unresponsive every product of
 * the batch that produced no handled response. A static flag shared by all instances turns a
 * DoWork call that overlaps a running one into a no-op.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.Common;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Server.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class ProductDataFetchingJob : IFetchingJob
    {
        private Microsoft.Extensions.Logging.ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting = null;
        private List<InterfaceData> _enabledInterfaceDatas;
        private List<SnmpRequest> _snmpRequests;
        /// <summary>
        /// Batch size. It also decides when the walk ends, since any batch shorter than this stops
        /// the loop.
        /// </summary>
        private static int Snmp_Request_Number_Per_Iteration = 10;
        /// <summary>
        /// Static and volatile, so every instance in the process sees it. It is set on entry to
        /// DoWork and cleared in finally, so an exception still releases it.
        /// </summary>
        private static volatile bool IsBusy = false;

        public string Name => "Product data fetching job";

        public TimeSpan Interval { get; set; }

        public TimeSpan StartDelay => TimeSpan.FromSeconds(5);

        public bool IsActive { get; set; } = true;

        public bool IsPeriodic { get; set; } = true;

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<Microsoft.Extensions.Logging.ILogger<ProductDataFetchingJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();
            _currentOperationalSetting = _collectService.GetOperationalSetting();
            _enabledInterfaceDatas = _collectService.GetEnabledInterfaceDatas();
            _snmpRequests = _collectService.GetProductDataFetchingRequests();

            // IsActive and Interval come from the operational setting, so with polling disabled
            // RunningFetchingJob.Start calls Stop instead of DoWork.
            IsActive = _currentOperationalSetting.IsPollingProductsEnabled;
            Interval = TimeSpan.FromSeconds(_currentOperationalSetting.PollingProductsInterval_S);
        }
        public void DoWork(CancellationTokenSource jobCancellationTokenSource, RunningFetchingJob context)
        {
            CancellationToken jobCancellationToken = jobCancellationTokenSource.Token;

            // If a run is still in progress, this call returns at once and the skipped poll is not
            // queued.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                int iteration = 1;
                while (true)
                {
                    // Batch n covers items (n-1)*10 to n*10-1. With 25 requests, batch 1 takes
                    // 0-9, batch 2 takes 10-19, and batch 3 takes 20-24 and ends the loop. With
                    // exactly 20, batch 3 is empty, waits on nothing and ends the loop.
                    List<SnmpRequest> currentRequests = _snmpRequests.Skip((iteration - 1) * Snmp_Request_Number_Per_Iteration).Take(Snmp_Request_Number_Per_Iteration).ToList();
                    ConcurrentBag<string> responsiveProductIds = new ConcurrentBag<string>();

                    Task[] SnmpTasks = new Task[currentRequests.Count];
                    // Per-batch token, cancelled right after the wait so that a task finishing
                    // later does not hand its response to CollectService.
                    CancellationTokenSource taskCancellationTokenSource = new CancellationTokenSource();
                    CancellationToken taskCancellationToken = taskCancellationTokenSource.Token;

                    for (int i = 0; i < currentRequests.Count; i++)
                    {
                        SnmpRequest snmpRequest = currentRequests[i];

                        // Only requests whose interface address matches an enabled interface are
                        // sent. The others get a completed task, so every slot of SnmpTasks is
                        // filled before WaitAll, and a not-received response is reported for them
                        // right away.
                        if (_enabledInterfaceDatas.Any(itf => itf.IPAddress == snmpRequest.ProductInterfaceIPAddress))
                        {
                            SnmpTasks[i] = Task.Run(() =>
                            {
                                SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, snmpRequest.ProductFirmwareExtension);
                                SnmpRequestHandler snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpRequest.ProductRange);
                                // Without a handler for the product range no response is recorded,
                                // so the product is counted as unresponsive below.
                                if (snmpRequestHandler != null)
                                {
                                    SnmpProductDataFetchingResponse snmpProductDataFetchingResponse = snmpRequestHandler.GetProductData(_logger, snmpEngine, snmpRequest);
                                    // Checked after the possibly slow SNMP exchange, so only a
                                    // response finished before either cancellation is stored and
                                    // counted as responsive.
                                    if (!jobCancellationToken.IsCancellationRequested && !taskCancellationToken.IsCancellationRequested)
                                    {
                                        _collectService.HandleProductDataFetchingResponse(snmpProductDataFetchingResponse);
                                        responsiveProductIds.Add(snmpProductDataFetchingResponse.ProductId);
                                    }
                                }
                            }, taskCancellationToken);
                        }
                        else
                        {
                            SnmpTasks[i] = Task.CompletedTask;
                            SnmpProductDataFetchingResponse snmpProductDataFetchingResponse = new SnmpProductDataFetchingResponse { ProductId = snmpRequest.ProductId, IsResponseReceived = false };
                            _collectService.HandleProductDataFetchingResponse(snmpProductDataFetchingResponse);
                        }
                    }

                    // Waits at most 2 × SnmpTimeOut_Ms, e.g. 2000 ms for a 1000 ms timeout, then
                    // moves on even if tasks still run. A cancelled job token makes WaitAll throw
                    // OperationCanceledException, and a faulted task makes it throw
                    // AggregateException. Both land in the catch below and skip the remaining
                    // batches.
                    Task.WaitAll(SnmpTasks, 2 * _currentOperationalSetting.SnmpTimeOut_Ms, jobCancellationToken);
                    taskCancellationTokenSource.Cancel();

                    //Check if all product responders have been stored in ConcurrentBag
                    if (responsiveProductIds.Count < currentRequests.Count)
                    {
                        //Find all alive products
                        List<string> responsiveProducts = responsiveProductIds.ToList();

                        //Find all unresponsive products
                        List<string> currentRequestProductIds = currentRequests.Select(snmpRequest => snmpRequest.ProductId).ToList();
                        // The ordinal Except keeps each requested product ID that no handled
                        // response added, with duplicates collapsed. A response therefore counts
                        // only when its ProductId equals the request's exactly.
                        List<string> unresponsiveProductIds = currentRequestProductIds.Except(responsiveProducts, StringComparer.Ordinal).ToList();

                        //Let know the collect service that these products are not responsive
                        unresponsiveProductIds.ForEach(productId =>
                        {
                            _collectService.HandleProductDataFetchingResponse(new SnmpProductDataFetchingResponse { ProductId = productId, IsResponseReceived = false });
                        });
                    }

                    //If there is a partial list of snmp requests, that means we've reached the end of _snmpRequests'list
                    if (currentRequests.Count < Snmp_Request_Number_Per_Iteration)
                    {
                        break;
                    }
                    iteration++;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during polling product data, error: " + ex.Message + ' ' + ex.StackTrace);
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Empty, since the job holds no listener or connection to close.
        /// </summary>
        public void Stop()
        {
        }
    }
}
