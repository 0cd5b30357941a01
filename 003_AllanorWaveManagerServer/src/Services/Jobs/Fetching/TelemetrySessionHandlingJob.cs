/*
 * Keeps one telemetry listening session per product in step with the list of telemetry requests,
 * and forwards each session's state changes and decoded data to CollectService. Initialize reloads
 * the settings and requests. Each DoWork then removes sessions whose product has left the list,
 * pushes the current server port to the rest, and starts a session for each compatible request
 * that has none. A static lock shared by every instance serializes Initialize, the DoWork steps,
 * Stop and the connect and disconnect callbacks. The data callback relies instead on a concurrent
 * dictionary holding a per-product clock offset.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry;
using Allanor.WaveManager.Server.Services.OperationalServices;
using Allanor.WaveManager.Server.Models;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Allanor.WaveManager.Server.Services.Jobs.Fetching
{
    public class TelemetrySessionHandlingJob : IFetchingJob
    {
        private Microsoft.Extensions.Logging.ILogger _logger;
        private CollectService _collectService;
        private OperationalSetting _currentOperationalSetting = null;
        private List<TelemetryRequest> _telemetryRequests;
        /// <summary>
        /// Sessions owned by this job, each subscribed to the three handlers below. Only
        /// AddTelemetrySession and RemoveTelemetrySession change the list, and both are reached
        /// under lockobj.
        /// </summary>
        private List<TelemetrySession> _telemetrySessions = new List<TelemetrySession>();
        /// <summary>
        /// Per product, the gap between a datagram's production time and its reception time. It is
        /// taken from the first decoded datagram and handed to later ones, and dropped when the
        /// session is removed, so a new session measures it again.
        /// </summary>
        private ConcurrentDictionary<string, TimeSpan?> _productId2ProductionAndReceptionTimeSpanDifference = new ConcurrentDictionary<string, TimeSpan?>();
        private IServiceScope _serviceScope;
        private static object lockobj = new object();

        /// <summary>
        /// Static, so a DoWork call from any instance that overlaps a running one returns at once.
        /// It is cleared in finally.
        /// </summary>
        private static volatile bool IsBusy = false;

        public string Name => "Telemetry session handling job";

        public TimeSpan Interval { get; set; }

        public TimeSpan StartDelay => TimeSpan.FromSeconds(10);

        public bool IsActive { get; set; } = true;

        public bool IsPeriodic { get; set; } = true;

        public void Initialize(IServiceScope scopeSrvce)
        {
            lock (lockobj)
            {
                _serviceScope = scopeSrvce;
                _logger = _serviceScope.ServiceProvider.GetService<Microsoft.Extensions.Logging.ILogger<FunctionStateFetchingJob>>();
                _collectService = _serviceScope.ServiceProvider.GetService<CollectService>();
                _currentOperationalSetting = _collectService.GetOperationalSetting();
                _telemetryRequests = _collectService.GetProductTelemetrySessionHandlingRequests();

                // IsActive follows IsTelemetryTransferEnabled and Interval follows
                // DataCollectionInterval_S, e.g. 30 gives a 30-second period.
                IsActive = _currentOperationalSetting.IsTelemetryTransferEnabled;
                Interval = TimeSpan.FromSeconds(_currentOperationalSetting.DataCollectionInterval_S);
            }            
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
                // Removal runs first, so the port update touches only kept sessions. Additions run
                // last, so new sessions start with the current port, and a session dropped by a
                // disconnect is recreated in this pass if its request is still compatible.
                lock (lockobj)
                {
                    HandleRemovedProductTelemetrySessions();
                    HandleCurrentTelemetrySessions();
                    AddNewTelemetrySessions();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling telemetry session, error: " + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }


        public void Stop()
        {
            lock (lockobj)
            {
                StopCurrentTelemetrySessions();
            }
        }
      
        private void HandleRemovedProductTelemetrySessions()
        {
            //Look into current sessions for inactive products
            List<string> productIds = _telemetryRequests.Select(telemetryRequest => telemetryRequest.ProductId).ToList();
            List<string> productIdWithTelemetrySessions = _telemetrySessions.Select(telemetrySession => telemetrySession.ProductId).ToList();
            // Ordinal set difference: product IDs with sessions minus product IDs still requested.
            // A product that is still requested but no longer compatible keeps its session.
            List<string> inactiveProductIds = productIdWithTelemetrySessions.Except(productIds, StringComparer.Ordinal).ToList();

            //Remove inactive product Ids
            foreach (string productId in inactiveProductIds)
            {
                TelemetrySession telemetrySession = _telemetrySessions.FirstOrDefault(tS => tS.ProductId == productId);
                if (telemetrySession != null)
                {
                    RemoveTelemetrySession(telemetrySession);
                }          
            }
        }
        private void HandleCurrentTelemetrySessions()
        {
            foreach (TelemetrySession telemetrySession in _telemetrySessions)
            {
                // Re-applies the port from the settings loaded at the last Initialize to every
                // live session.
                telemetrySession.SetListeningTelemetryServerPort(_currentOperationalSetting.TelemetryServerPort);
            }
        }
        private void AddNewTelemetrySessions()
        {
            // Only compatible requests get a session, and at most one per product ID, since an
            // existing session with that ID is left as it is.
            _telemetryRequests.Where(telemetryRequest => telemetryRequest.IsTelemetrySettingCompatible).ToList().ForEach(telemetryRequest =>
            {              
                TelemetrySession telemetrySession  = _telemetrySessions.FirstOrDefault(tS => tS.ProductId == telemetryRequest.ProductId);
                if (telemetrySession == null)
                {
                    TelemetrySession newTelemetrySession = new TelemetrySession(telemetryRequest.ProductId, telemetryRequest.ProductIPAddress, _currentOperationalSetting.TelemetryServerPort);
                    AddTelemetrySession(newTelemetrySession);
                    // Listening starts only after AddTelemetrySession has attached the handlers,
                    // so early Connected or DataReceived events reach this job.
                    newTelemetrySession.StartListening();
                }
            });
        }

        private void StopCurrentTelemetrySessions()
        {
            // Copied first because RemoveTelemetrySession removes from _telemetrySessions, and
            // changing a List while enumerating it throws InvalidOperationException.
            List<TelemetrySession> telemetrySessionsToBeRemoved = new List<TelemetrySession>(_telemetrySessions);

            foreach (TelemetrySession telemetrySession in telemetrySessionsToBeRemoved)
            {
                RemoveTelemetrySession(telemetrySession);
                // Each stopped session is reported inactive with an empty error message, whereas a
                // disconnect carries the error code and text.
                _collectService.HandleTelemetrySessionStateChanges(new TelemetrySessionState
                {
                    ProductId = telemetrySession.ProductId,
                    IsTelemetrySessionActive = false,
                    TelemetrySessionErrorMessage = ""
                });
            }

            telemetrySessionsToBeRemoved.Clear();
        }

        public void  OnTelemetrySessionConnected(TelemetrySession telemetrySession)
        {
            lock (lockobj)
            {
                _collectService.HandleTelemetrySessionStateChanges(new TelemetrySessionState
                {
                    ProductId = telemetrySession.ProductId,
                    IsTelemetrySessionActive = true
                });
            }
            
        }
        public void OnTelemetrySessionDisconnected(TelemetrySession telemetrySession, int ErrorCode, string ErrorMessage)
        {
            lock (lockobj)
            {
                // The session is dropped at once, so the next DoWork creates a fresh one if the
                // product's request is still compatible.
                RemoveTelemetrySession(telemetrySession);
                _collectService.HandleTelemetrySessionStateChanges(new TelemetrySessionState
                {
                    ProductId = telemetrySession.ProductId,
                    IsTelemetrySessionActive = false,
                    TelemetrySessionErrorMessage = $"Error code : {ErrorCode} ,Error message : {ErrorMessage}"
                });
            }          
        }
        /// <summary>
        /// Runs outside lockobj. The concurrent dictionary keeps these offset reads and writes
        /// consistent with removals made on other threads.
        /// </summary>
        public void OnTelemetrySessionDataReceived(TelemetrySession telemetrySession, byte[] receivedData)
        {
           

            //Difference of timestamps between production of data (datagram - decoded) and reception of data
            TimeSpan? productionAndReceptionTimeSpanDifference = null;
            _productId2ProductionAndReceptionTimeSpanDifference.TryGetValue(telemetrySession.ProductId, out productionAndReceptionTimeSpanDifference);

            //Declare a TelemetryDatagram, giving the product id, and the gap between production time from datagram and reception time......
            TelemetryDatagram telemetryDatagram = new TelemetryDatagram() { ProductId = telemetrySession.ProductId, ProductionAndReceptionTimeSpanDifference = productionAndReceptionTimeSpanDifference };

            //Decode the bytes sent from the product, bytes are logically encapsulated by a datagram (header+data)
            telemetryDatagram.SetBytes(receivedData);

            //And send datas (retrieved from telemetry datagram) to the collect service
            if (telemetryDatagram.TelemetryData != null)
            {
                // Only the first decoded datagram of a session stores its offset, and TryAdd never
                // replaces an entry that already exists.
                if (productionAndReceptionTimeSpanDifference == null) 
                {
                    _productId2ProductionAndReceptionTimeSpanDifference.TryAdd(telemetrySession.ProductId, telemetryDatagram.ProductionAndReceptionTimeSpanDifference);
                }
               
                // Only datagrams that decoded to data reach CollectService. The rest are dropped
                // without notice.
                _collectService.HandleReceivedTelemetrySessionDatas(telemetryDatagram.TelemetryData);
            }
        }

        /// <summary>
        /// Initializes the session with this job's scope and subscribes the handlers before the
        /// session joins the list.
        /// </summary>
        private void AddTelemetrySession(TelemetrySession telemetrySession)
        {
            telemetrySession.Initialize(_serviceScope);
            telemetrySession.Connected += OnTelemetrySessionConnected;
            telemetrySession.Disconnected += OnTelemetrySessionDisconnected;
            telemetrySession.DataReceived += OnTelemetrySessionDataReceived;
            _telemetrySessions.Add(telemetrySession);
        }

        private void RemoveTelemetrySession(TelemetrySession telemetrySession)
        {
            // Handlers are detached before StopListening, so events raised while stopping no
            // longer reach this job. The offset entry is cleared so that a later session for the
            // product measures it anew.
            telemetrySession.Connected -= OnTelemetrySessionConnected;
            telemetrySession.Disconnected -= OnTelemetrySessionDisconnected;
            telemetrySession.DataReceived -= OnTelemetrySessionDataReceived;


            //Remove Product & TimeSpan(between production and reception time) Id from dictionary to stop calculation
            TimeSpan? productionAndReceptionTimeSpanDifference;
            _productId2ProductionAndReceptionTimeSpanDifference.TryRemove(telemetrySession.ProductId, out productionAndReceptionTimeSpanDifference);

            telemetrySession.StopListening();
            _telemetrySessions.Remove(telemetrySession);
        }
    }
}
