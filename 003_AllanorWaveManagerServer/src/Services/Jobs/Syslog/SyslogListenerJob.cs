/*
 * Receives UDP syslog datagrams on a configurable port and hands each one to SyslogService with
 * the sender's IP address and the text decoded as ASCII. Initialize must run before
 * StartListening, because the receive loop uses the logger and the service it resolves.
 * StartListening runs a blocking receive loop on a thread-pool task; StopListening clears
 * IsListeningStarted and closes the shared UdpClient, which makes the blocked Receive throw and
 * ends the loop. The catch blocks read IsListeningStarted to log a requested stop at debug level
 * and any other failure as an error.
 */
using Allanor.WaveManager.Server.Services.OperationalServices;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Allanor.WaveManager.Server.Services.Jobs.Syslog
{
    public class SyslogListenerJob
    {
        private SyslogService? _syslogService;
        private ILogger<SyslogListenerJob>? _logger;
        /// <summary>
        /// Read when the UdpClient is created, so a new port takes effect only at the next
        /// StartListening.
        /// </summary>
        private int _listeningPort;
        /// <summary>
        /// Shared between the receive loop and StopListening; while it is non-null a listener owns
        /// the socket, and StartListening does nothing.
        /// </summary>
        private UdpClient? _udpClient;

        /// <summary>
        /// Set true when a loop starts and false by StopListening or by the loop's own cleanup.
        /// </summary>
        public bool IsListeningStarted { get; set; }

        public SyslogListenerJob(int port)
        {
            _listeningPort = port;
        }

        public void Initialize(IServiceScope scopeSrvce)
        {
            //Run-time services
            _syslogService = scopeSrvce.ServiceProvider.GetService<SyslogService>();
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<SyslogListenerJob>>();
        }

        public void SetListeningPort(int port)
        {
            // Closes any running listener but does not restart it, so the caller must call
            // StartListening again to listen on the new port.
            if (IsListeningStarted)
            {
                // Launched and Not terminated
                StopListening();
            }
            _listeningPort = port;
        }

        /// <summary>
        /// Being async void, the call returns at the first await and the caller cannot observe when
        /// listening ends; every exception is caught inside the task.
        /// </summary>
        public async void StartListening()
        {
            await Task.Run(() =>
            {
                // Remembers the socket this call created, so the finally block releases it only if
                // no StopListening or newer start has replaced it.
                UdpClient? ownClient = null;
                try
                {
                    // A second call while a client exists skips the loop entirely and returns.
                    if (_udpClient == null)
                    {
                        IsListeningStarted = true;
                        _udpClient = ownClient = new UdpClient(_listeningPort);
                        // Receive overwrites this endpoint with each datagram's sender, which is
                        // where ProductIPAddress comes from.
                        IPEndPoint iPEndPoint = new IPEndPoint(IPAddress.Any, _listeningPort);

                        _logger.LogDebug("Start listening syslog messages");
                        while (_udpClient != null)
                        {
                            var receivedbytes = _udpClient.Receive(ref iPEndPoint);

                            SyslogListenerMessage syslogListenerMessage = new SyslogListenerMessage();
                            syslogListenerMessage.ProductIPAddress = iPEndPoint.Address.ToString();
                            // Encoding.ASCII turns any byte above 127 into '?', so non-ASCII
                            // message text is not preserved.
                            syslogListenerMessage.ReceivedData = Encoding.ASCII.GetString(receivedbytes);
                            _syslogService.AddSyslogListenerMessage(syslogListenerMessage);
                        }
                    }
                }
                catch (SocketException ex)
                {
                    // Error code 10004 while the flag is already false is treated as the expected
                    // result of StopListening closing the socket during Receive.
                    if (IsListeningStarted == false && ex.ErrorCode == 10004)
                    {
                        //When the listener is closed, during the rising of an exception we detect that it was deactivated before
                        _logger.LogDebug($"SocketException after stopping the syslog listener, error: {ex.Message} Error code : {ex.ErrorCode}");
                    }
                    else
                    {
                        _logger.LogError($"SocketException during listening the syslog messages, error: {ex.Message} Error code : {ex.ErrorCode}");
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    // Disposal after the flag was cleared means StopListening closed the client,
                    // so it is only logged at debug level.
                    if (IsListeningStarted == false)
                    {
                        //When the listener is closed, during the rising of an exception we detect that it was deactivated before
                        _logger.LogDebug("ObjectDisposedException after stopping the syslog listener, error: " + ex.Message);
                    }
                    else
                    {
                        _logger.LogError("ObjectDisposedException during listening the syslog messages, error: " + ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError($"Exception during listening the syslog messages, error: {ex.Message} type {ex.GetType()}");
                }
                finally
                {
                    // Release the socket when the loop ends without StopListening so a later start can bind again.
                    if (ownClient != null && _udpClient == ownClient)
                    {
                        // Runs when the loop ends for any reason other than StopListening, which
                        // would already have nulled the field, so the socket is closed only once.
                        ownClient.Close();
                        _udpClient = null;
                        IsListeningStarted = false;
                    }
                }
            });
        }

        public void StopListening()
        {
            try
            {
                // Cleared before closing so that the receive thread's exception handler already
                // sees false when Close interrupts Receive.
                IsListeningStarted = false;
                if (_udpClient != null)
                {
                    _udpClient.Close();
                    _udpClient = null;
                    _logger.LogDebug("Stop listening syslog messages!");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot stop the syslog listener, error: " + ex.Message);
            }
        }
    }
}
