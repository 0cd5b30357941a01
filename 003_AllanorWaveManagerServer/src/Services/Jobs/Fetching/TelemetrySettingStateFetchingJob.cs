/*
 * Periodic job that fetches products' telemetry settings over SNMP in batches of ten concurrent
 * requests. Each received result is converted and handed to CollectService. Initialize must run
 * before DoWork, because it loads the operational setting, the request list, the active flag and
 * the interval. A static busy flag makes a DoWork call that overlaps a running one return at once.
 */
using Allanor.WaveManager.Server.Cache;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Jobs.Configuration;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Configuration;
using System.Collections.Concurrent;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class TelemetrySettingStateFetchingJob : IFetchingJob
    {
        public string Name
        {
            get => "Telemetry setting fetching job";
        }
        public TimeSpan Interval { get; set; }
        public TimeSpan StartDelay
        {
            // The first run starts 10 seconds after scheduling.
            get => new TimeSpan(0, 0, 10);
        }
        private Microsoft.Extensions.Logging.ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting;
        private List<SnmpRequest> _snmpRequests;

        /// <summary>
        /// Batch size, which also bounds how many SNMP tasks run at once.
        /// </summary>
        private static int Snmp_Request_Number_Per_Iteration = 10;

        /// <summary>
        /// Static, so it is shared by every instance of this job.
        /// </summary>
        private static volatile bool IsBusy = false;

        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<FunctionStateFetchingJob>>();
            _collectService = scopeSrvce.ServiceProvider.GetService<CollectService>();

            // A snapshot: later changes to the setting are not seen until Initialize runs again.
            _currentOperationalSetting = _collectService.GetOperationalSetting();

            _snmpRequests = _collectService.GetProductTelemetrySettingStateFetchingRequests();

            IsActive = _currentOperationalSetting.IsTelemetryTransferEnabled;

            // The setting is in seconds.
            Interval = TimeSpan.FromSeconds(_currentOperationalSetting.DataCollectionInterval_S);
        }

        public void DoWork(CancellationTokenSource jobCancellationTokenSource, RunningFetchingJob context)
        {
            CancellationToken jobCancellationToken = jobCancellationTokenSource.Token;
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                int iter = 1;

                while (true)
                {
                    // Pages through the requests: iter 1 takes indexes 0 to 9, iter 2 takes 10 to
                    // 19, and so on.
                    List<SnmpRequest> snmpRequestsTodo = (from snmpRequest in _snmpRequests
                                                          select snmpRequest).Skip((iter - 1) * Snmp_Request_Number_Per_Iteration).Take((Snmp_Request_Number_Per_Iteration)).ToList();

                    Task[] snmpRequestsTasks = new Task[snmpRequestsTodo.Count];
                    // A fresh source per batch. It is cancelled after the wait, so tasks that
                    // finish late do not deliver results.
                    CancellationTokenSource taskCancellationTokenSource = new CancellationTokenSource();
                    CancellationToken taskCancellationToken = taskCancellationTokenSource.Token;

                    for (int i = 0; i < snmpRequestsTodo.Count; i++)
                    {
                        // Copied into a loop-local variable, so each lambda captures its own
                        // request.
                        SnmpRequest snmpRequest = snmpRequestsTodo[i];
                        snmpRequestsTasks[i] = Task.Run(() =>
                        {
                            SnmpEngine snmpEngine = SnmpRequestFactory.BuildSnmpEngine(_currentOperationalSetting, snmpRequest.ProductFirmwareExtension);
                            SnmpRequestHandler snmpRequestHandler = SnmpRequestFactory.CreateSnmpRequestHandler(snmpRequest.ProductRange);
                            // A product range without a handler is skipped.
                            if (snmpRequestHandler != null)
                            {
                                var snmpResponse = snmpRequestHandler.GetTelemetrySetting(_logger, snmpEngine, snmpRequest);
                                if (snmpResponse.IsResponseReceived && !jobCancellationToken.IsCancellationRequested && !taskCancellationToken.IsCancellationRequested)
                                {
                                    var telemetrySettingState = _currentOperationalSetting.GetTelemetrySettingState(snmpResponse);
                                    _collectService.HandleTelemetrySettingFetchingResponse(telemetrySettingState);
                                }
                            }
                        }, taskCancellationToken);
                    }

                    // Waits up to twice the SNMP timeout and then moves on, even if tasks are
                    // still running. Cancelling the job token makes the wait throw, and the catch
                    // below logs it.
                    Task.WaitAll(snmpRequestsTasks, _currentOperationalSetting.SnmpTimeOut_Ms * 2, jobCancellationToken);
                    taskCancellationTokenSource.Cancel();

                    // A short batch ends the loop. For example, 25 requests run as 10, 10 and 5,
                    // while 20 requests end after a third, empty batch.
                    if (snmpRequestsTodo.Count < Snmp_Request_Number_Per_Iteration)
                    {
                        break;
                    }
                    iter++;
                }
            }
            catch (Exception ex)
            {
                // Task faults reach here, wrapped in an AggregateException from the wait, and the
                // whole run ends.
                _logger.LogError("Error during fetching product telemetry setting, error: " + ex.Message + " " + ex.StackTrace);
            }
            finally
            {
                // Cleared even after an error, so the next scheduled run can proceed.
                IsBusy = false;
            }
        }
        public bool IsActive { get; set; } = true;
        public bool IsPeriodic { get; set; } = true;

        /// <summary>
        /// Does nothing; a run in progress is ended only through the cancellation token passed to
        /// DoWork.
        /// </summary>
        public void Stop()
        {
        }
    }
}
