/*
 * Connects over TCP to a product's telemetry port and splits the incoming byte stream into whole
 * frames. StartListening connects and reads on a thread-pool task, appending every read to a
 * shared buffer that HandleReceivedData scans for frame headers. Each complete frame is raised
 * through DataReceived, while Connected and Disconnected report the link state with an error code.
 * StopListening closes the client and empties the buffer, which lets StartListening connect again.
 * RestartListening and a port change chain the two. Initialize must run before listening starts,
 * because the error paths log through the logger it fetches.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry;
using Microsoft.Extensions.Logging;
using System.Net.Sockets;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetrySession
    {
        public delegate void ConnectedHandler(TelemetrySession telemetrySession);
        public delegate void DataReceivedHandler(TelemetrySession telemetrySession, byte[] receivedData);
        public delegate void DisconnectedHandler(TelemetrySession telemetrySession, int errorCode, string errorMessage);

        public event ConnectedHandler Connected;
        public event DataReceivedHandler DataReceived;
        public event DisconnectedHandler Disconnected;


        public string ProductId { get; set; }
        public string ProductIPAddress { get; set; }
        public int ProductTelemetryServerPort { get; set; }
        private bool _isConnected { get; set; }
        /// <summary>
        /// With these keepalive settings, a dead link with no traffic is detected after roughly 5 +
        /// 2 × 5 = 15 seconds.
        /// </summary>
        public const int TcpKeepAliveTime_s = 5;
        public const int TcpKeepAliveInterval_s = 5;  // Interval between keepalive messages (5 seconds)
        public const int TcpKeepAliveRetryCount = 2;  // Number of failed attempts before disconnection



        private ILogger<TelemetrySession> _logger;

        private TcpClient _tcpClient;

        /// <summary>
        /// Holds bytes received but not yet raised as a frame. It carries a partial frame over to
        /// the next read and is emptied by StopListening.
        /// </summary>
        private byte[] _totalTelemetryDataBuffer = new byte[0];

        public TelemetrySession(string productId, string productIPAddress, int productTelemetryServerPort)
        {
            ProductId = productId;
            ProductIPAddress = productIPAddress;
            ProductTelemetryServerPort = productTelemetryServerPort;
        }

        /// <summary>
        /// Must be called before StartListening or StopListening can reach an error path, since
        /// those paths log through _logger.
        /// </summary>
        public void Initialize(IServiceScope scopeSrvce)
        {
            _logger = scopeSrvce.ServiceProvider.GetService<ILogger<TelemetrySession>>();
        }

        /// <summary>
        /// async void, so the caller returns at the first await and never sees exceptions; every
        /// failure becomes a Disconnected event inside the task. While a client already exists this
        /// does nothing, so a second call without StopListening is ignored.
        /// </summary>
        public async void StartListening()
        {

            await Task.Run(() =>
            {
                try
                {
                    if (_tcpClient == null)
                    {
                        _tcpClient = new TcpClient();

                        _tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);

                        // Configure the keepalive parameters (the interval is in seconds)
                        _tcpClient.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, TcpKeepAliveTime_s); // Inactivity time before sending keepalive packets
                        _tcpClient.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, TcpKeepAliveInterval_s); // Interval between keepalive packets
                        _tcpClient.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveRetryCount, TcpKeepAliveRetryCount); // Number of retries before considering the connection as broken


                        // A failed connect throws a SocketException, which is handled below with
                        // the socket's own error code.
                        _tcpClient.Connect(ProductIPAddress, ProductTelemetryServerPort);
                        if (_tcpClient.Connected)
                        {
                            _isConnected = true;

                            Connected?.Invoke(this);

                            NetworkStream stream = _tcpClient.GetStream();

                            bool telemetryListeningIsInProgress = true;
                            while (telemetryListeningIsInProgress)
                            {
                                // Allocated per read at the socket's receive buffer size. Only the
                                // first bytesAvailable bytes are meaningful.
                                byte[] receiveBuffer = new byte[_tcpClient.ReceiveBufferSize];

                                // Blocks until data arrives. A return of 0 means the product
                                // closed the connection, which ends the loop.
                                int bytesAvailable = stream.Read(receiveBuffer);
                                if (bytesAvailable > 0)
                                {
                                    // Both branches grow the buffer and place the new bytes after
                                    // any partial frame left from earlier reads.
                                    if (_totalTelemetryDataBuffer.Any())
                                    {
                                        int totalLength = _totalTelemetryDataBuffer.Length;

                                        Array.Resize(ref _totalTelemetryDataBuffer, totalLength + bytesAvailable);
                                        Array.Copy(receiveBuffer, 0, _totalTelemetryDataBuffer, totalLength, bytesAvailable);
                                    }
                                    else
                                    {
                                        Array.Resize(ref _totalTelemetryDataBuffer, bytesAvailable);
                                        Array.Copy(receiveBuffer, _totalTelemetryDataBuffer, bytesAvailable);
                                    }

                                    HandleReceivedData();
                                }

                                // Also stops once StopListening has set _tcpClient to null.
                                telemetryListeningIsInProgress = _tcpClient != null && _tcpClient.Connected && bytesAvailable > 0;
                            }

                            // ON ARRIVE ICI QUAND ON FERMER LE DIALOGUE !!!
                            // 10053 An established connection was aborted by the software in your host machine.
                            HandleDisconnection(10053, $"Connection to the {ProductIPAddress}:{ProductTelemetryServerPort} host is interrupted.");
                        }
                        else
                        {
                            HandleDisconnection(10065, $"Cannot connect the {ProductIPAddress}:{ProductTelemetryServerPort} host.");
                        }
                    }
                }
                catch (SocketException sockEx)
                {
                    ///10053 An established connection was aborted by the software in your host machine
                    ///10060 Network or host no longer reachable                       
                    _logger.LogError($"SocketException, error: {sockEx.Message} Error code : {sockEx.ErrorCode}");

                    // Passes the socket's own error code to subscribers instead of a fixed one.
                    HandleDisconnection(sockEx.ErrorCode, "Telemetry connection error.");
                }
                catch (ObjectDisposedException disEx)
                {
                    //ON ANY NETWORK DISCONNECTION, 10053 (SocketException->int ErrorCode or ArgumentException->uint i) is systematically received
                    int errorCode = 10053;

                    _logger.LogError("ObjectDisposedException, error: " + disEx.Message);

                    HandleDisconnection(errorCode, "Telemetry session error.");
                }
                catch (Exception ex)
                {
                    //ON ANY NETWORK DISCONNECTION, 10053 (SocketException->int ErrorCode or ArgumentException->uint i) is systematically received
                    int errorCode = 10053;

                    _logger.LogError($"Exception during listening the telemetry messages, error: {ex.Message} type {ex.GetType()}");

                    HandleDisconnection(errorCode, "Telemetry session error.");
                }
                finally
                {
                    // Runs on every exit path, including after Disconnected has been raised.
                    _isConnected = false;
                }
            });
        }

        /// <summary>
        /// Closing the client typically makes a blocked read in StartListening fail, so the
        /// listening task raises Disconnected through its catch blocks.
        /// </summary>
        public void StopListening()
        {
            try
            {
                if (_tcpClient != null)
                {

                    _tcpClient.Close();
                    _tcpClient = null;
                    // Discards any partial frame, so a new connection starts with an empty buffer.
                    _totalTelemetryDataBuffer = new byte[0];
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot stop the telemetry listener, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Stop must come first: it nulls _tcpClient, and without that StartListening would do
        /// nothing.
        /// </summary>
        public void RestartListening()
        {
            StopListening();
            StartListening();
        }

        public void SetListeningTelemetryServerPort(int productTelemetryServerPort)
        {
            // Passing the same port does nothing, even when the session is not currently
            // listening.
            if (ProductTelemetryServerPort != productTelemetryServerPort)
            {
                this.ProductTelemetryServerPort = productTelemetryServerPort;

                RestartListening();
            }
        }

        private void HandleDisconnection(int errorCode, string errorMessage)
        {
            _isConnected = false;
            Disconnected?.Invoke(this, errorCode, errorMessage);
        }

        private void HandleReceivedData()
        {
            // Frames must start with FF C0 80 00 and be at least 7 bytes long to hold the header.
            // Leading bytes that are not a frame header are dropped up to the next header.
            DropBytesBeforeFrameHeader();
            // Each pass needs at least 7 bytes so that GetNextTelemetryTlvLength can read bytes 5
            // and 6.
            while (_totalTelemetryDataBuffer.Length >= 7 && _totalTelemetryDataBuffer[0].ToString("X2") == "FF" && _totalTelemetryDataBuffer[1].ToString("X2") == "C0" && _totalTelemetryDataBuffer[2].ToString("X2") == "80" && _totalTelemetryDataBuffer[3].ToString("X2") == "00")
            {
                int telemetryPackageLength = GetNextTelemetryTlvLength();

                // An incomplete frame stays in the buffer and is completed by a later read.
                if (_totalTelemetryDataBuffer.Length >= telemetryPackageLength)
                {
                    byte[] telemetryPackage = new byte[telemetryPackageLength];

                    Array.Copy(_totalTelemetryDataBuffer, telemetryPackage, telemetryPackageLength);

                    var data = _totalTelemetryDataBuffer.Take(telemetryPackageLength).ToArray();

                    // Subscribers receive exactly telemetryPackageLength bytes, header included.
                    DataReceived?.Invoke(this, data);

                    _totalTelemetryDataBuffer = _totalTelemetryDataBuffer.Skip(telemetryPackageLength).ToArray();
                    // Skips any bytes between frames so the loop condition finds the next header
                    // at index 0.
                    DropBytesBeforeFrameHeader();
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Example: a 10-byte buffer with no header stops at index 7 and keeps the last 3 bytes,
        /// since a header may be split across reads. Buffers shorter than 4 bytes are left as they
        /// are.
        /// </summary>
        private void DropBytesBeforeFrameHeader()
        {
            byte[] buffer = _totalTelemetryDataBuffer;
            int index = 0;
            while (index + 3 < buffer.Length && !(buffer[index] == 0xFF && buffer[index + 1] == 0xC0 && buffer[index + 2] == 0x80 && buffer[index + 3] == 0x00))
            {
                index++;
            }
            if (index > 0)
            {
                _totalTelemetryDataBuffer = buffer.Skip(index).ToArray();
            }
        }

        /// <summary>
        /// Reads bytes 5 and 6 as a big-endian 16-bit body length; byte 4 takes no part in it.
        /// Example: 0x01 0x2C gives 300 + 7 = 307, and the largest possible frame is 65535 + 7 =
        /// 65542 bytes.
        /// </summary>
        private int GetNextTelemetryTlvLength()
        {
            byte[] lengthBuffer = new byte[4];

            lengthBuffer[0] = 0x00;
            lengthBuffer[1] = 0x00;
            lengthBuffer[2] = _totalTelemetryDataBuffer[5];
            lengthBuffer[3] = _totalTelemetryDataBuffer[6];

            // Reversed on little-endian hosts so that ToInt32 reads the bytes in network order.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(lengthBuffer);
            }

            // additional 7 bytes for type and length
            return BitConverter.ToInt32(lengthBuffer, 0) + 7; 
        }
    }
}
