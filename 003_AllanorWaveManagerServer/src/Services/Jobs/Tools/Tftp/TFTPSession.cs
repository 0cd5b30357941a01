/*
 * Uploads a file to a product over TFTP and, unless the product is in emergency upgrade, first
 * asks the product's web interface to enable its TFTP service (Transfer and Transfer2). Every Put
 * overload ends in Put(Stream...), which sends a write request to UDP port 69. It then loops: it
 * reads the opcode of the last reply, prepares the next DATA packet and sends it. The loop ends
 * when the short final block is acknowledged, an error arrives or BCancel is set. Progress and
 * outcome are reported through the events, and Put also returns false on failure. The shorter
 * overloads take mode, block size and timeout from the instance properties, and a 1468-byte block
 * size adopted in one Put stays in BlockSize for later calls.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Tftp
{
    public class TFTPSession
    {
        public event ConnectedHandler Connected;
        public event TransferringHandler Transferring;
        public event TransferFailedHandler TransferFailed;
        public event TransferFinishedHandler TransferFinished;
        public event TransferCanceledHandler TransferCanceled;
        public event DisconnectedHandler Disconnected;
        /// <summary>
        /// Counts acknowledged data blocks since the last Transferring event; it lives on the
        /// instance and is reset only by the constructor and after each event, so a count left from
        /// one Put carries into the next.
        /// </summary>
        private int _CptMaj;
        /// <summary>
        /// Reported as the error code when Put catches a socket or other exception, so callers can
        /// tell it apart from codes read out of a server error packet.
        /// </summary>
        public const int INTERNAL_TFTP_SESSION_ERROR = -1;

        /// <summary>
        /// Block size sent in every write request; once the server answers with an option
        /// acknowledgement, Put switches both its working size and the BlockSize property to it.
        /// </summary>
        private const int TAILLEBLOCK = 1468;

        /// <summary>
        /// Defaults are octet mode, 512-byte blocks and a 30-second timeout; Put multiplies the
        /// timeout by 1000 for the socket's ReceiveTimeout, so it is in seconds.
        /// </summary>
        public TFTPSession()
        {
            Mode = TFTPSession.Modes.OCTET;
            BlockSize = 512;
            TimeOut = 30;
            BCancel = false;
            _CptMaj = 0;
        }

        /// <summary>
        /// Block size
        /// </summary>
        public int BlockSize { get; set; }

        /// <summary>
        /// time to await when transfert data
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Product address to connect
        /// </summary>
        public IPAddress Host { get; set; }

        /// <summary>
        /// Transfert mode
        /// </summary>
        public Modes Mode { get; set; }

        /// <summary>
        /// Is transmission cancelled
        /// </summary>
        public bool BCancel { get; set; }
        #region Enums

        /// <summary>
        /// Values are the two-byte TFTP opcodes; Put also compares the second byte of a received
        /// packet with 5 to spot an error packet.
        /// </summary>
        public enum OpCodes : int
        {
            RRQ = 1,
            WRQ = 2,
            DATA = 3,
            ACK = 4,
            Error = 5,
            OACK = 6
        }

        public enum Modes
        {
            NETASCII,
            OCTET
        }


        #endregion

        #region Delegates

        public delegate void ConnectedHandler();
        public delegate void DisconnectedHandler();
        public delegate void TransferringHandler(Int64 BytesTransferred, Int64 BytesTotal);
        public delegate void TransferFailedHandler(Int16 ErrorCode, string ErrorMessage);
        public delegate void TransferCanceledHandler();
        public delegate void TransferFinishedHandler();
        #endregion

        /// <summary>
        /// Put parses every reply with the reader and frames the write request and each DATA packet
        /// with the builder.
        /// </summary>
        private PacketReader _packetReader = new PacketReader();
        private PacketBuilder _packetBuilder = new PacketBuilder();

        #region Method Wrappers

        /// <summary>
        /// Opens the file with shared read access; the stream overload closes it through the
        /// BinaryReader that wraps it.
        /// </summary>
        public Boolean Put(string LocalFile, string RemoteFile, System.Net.IPAddress Host,
            TFTPSession.Modes Mode, Int32 BlockSize, Int32 Timeout)
        {
            var fs = new FileStream(LocalFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            return Put(fs, RemoteFile, Host, Mode, BlockSize, Timeout);
        }

        /// <summary>
        /// Reads BytesTotal from fs.Length before the try, so a stream without Length throws to the
        /// caller; on completion and on the paths that return false, the BinaryReader around fs and
        /// the socket are closed before the events fire.
        /// </summary>
        public Boolean Put(Stream fs, string RemoteFile, System.Net.IPAddress Host,
            TFTPSession.Modes Mode, Int32 BlockSize, Int32 Timeout)
        {
            // High and low bytes of the current block number; a number is rebuilt as high * 256 +
            // low, so [1, 4] stands for block 260.
            var tftpBlockNumber = new Int32[2];
            Int32 tftpBlockSize = BlockSize;
            Int64 BytesTotal;
            Int64 BytesTransferred = 0;
            // Block number the next ACK must carry; it starts at 0 because a server that accepts
            // the write request without options acknowledges block 0.
            Int64 ExpectedBlockNumber = 0;
            // Guards the OACK branch so that a repeated option acknowledgement does not read a new
            // chunk from the stream.
            bool OPTION_ACKReceived = false;

            var RemoteFilestream = new System.IO.BinaryReader(fs);
            byte[] SendBlock;
            var OpCode = new OpCodes();

            System.Net.IPEndPoint remoteIpEndPoint = new IPEndPoint(Host, 69);
            // remoteIpEndPoint, senderEP and remoteDevice all refer to one IPEndPoint object, so
            // setting its Port later redirects every SendTo(remoteDevice).
            System.Net.IPEndPoint senderEP = remoteIpEndPoint;                        // create a mutable reference. This value will be overwritten
            System.Net.EndPoint remoteDevice = remoteIpEndPoint;                // create an EndPoint
            EndPoint Remote = remoteDevice;
            // Inside this method the name TFTPSession means this UDP socket, not the class.
            var TFTPSession = new Socket(remoteDevice.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

            BytesTotal = fs.Length;

            byte[] RecevedBlock;

            //'*****************************************
            //'add Request WRQ to the socket
            //'*****************************************
            SendBlock = _packetBuilder.Request(OpCodes.WRQ, RemoteFile, Mode, TAILLEBLOCK, BytesTotal, Timeout);

            // Receive buffer sized to the starting block size; the OACK branch replaces it with a
            // 1468-byte buffer.
            RecevedBlock = new byte[tftpBlockSize]; // Initialisation dans le DO WHILE

            try
            {
                TFTPSession.DontFragment = false;
                // A receive that waits longer than Timeout seconds throws a SocketException.
                TFTPSession.ReceiveTimeout = Timeout * 1000;
                TFTPSession.SendTo(SendBlock, Remote);
                // ReceiveFrom sets Remote to the sender, and the next line copies its port into
                // the shared endpoint because a TFTP server answers from a new port, which all
                // later packets must use.
                TFTPSession.ReceiveFrom(RecevedBlock, ref Remote);

                // Le port destinataire peut être différent
                // celui du destinataire

                remoteIpEndPoint.Port = ((IPEndPoint)Remote).Port;
                OPTION_ACKReceived = false;

                // *************************************
                // Do
                // add the file blocks to the socket
                // *************************************

                this.Connected?.Invoke();
                // Each pass handles the packet received last and leaves the next packet in
                // SendBlock; unless the pass returned, the bottom of the loop sends that packet
                // and waits for the next reply. The cancel check is the only break out of this
                // loop, and every other exit returns.
                while (true)
                {
                    // Cancellation is seen only at the top of a pass, so it waits until the
                    // current ReceiveFrom returns or times out.
                    if (this.BCancel)
                    {
                        TransferCanceled?.Invoke();
                        break;
                    }
                    OpCode = this._packetReader.ReadOpCode(RecevedBlock);
                    switch (OpCode)
                    {
                        // An ACK for another block, such as a duplicate, skips the inner branch,
                        // so the bottom of the loop resends the unchanged SendBlock: with block 7
                        // outstanding, an ACK 6 makes DATA 7 go out again.
                        case OpCodes.ACK:
                            // As an ACK has been sent, the block
                            // can be removed
                            if (this._packetReader.ReadNumBlock(RecevedBlock) == ExpectedBlockNumber)
                            {
                                // IncrementBock derives the next block number from the
                                // acknowledged packet, then up to tftpBlockSize bytes are read;
                                // ReadBytes returns fewer bytes, or none, at the end of the
                                // stream.
                                tftpBlockNumber = this._packetBuilder.IncrementBock(RecevedBlock, tftpBlockNumber);

                                SendBlock = RemoteFilestream.ReadBytes(tftpBlockSize);

                                BytesTransferred = BytesTransferred + SendBlock.Length;
                                _CptMaj += 1;

                                // Progress is reported on every 201st acknowledged block rather
                                // than on each one, because the counter must exceed 200.
                                if (_CptMaj > 200)
                                {
                                    Transferring?.Invoke(BytesTransferred, BytesTotal);
                                    _CptMaj = 0;
                                }

                                SendBlock = this._packetBuilder.Data(SendBlock, tftpBlockNumber[0], tftpBlockNumber[1]);

                                // A DATA packet carries a 4-byte header, so one shorter than block
                                // size + 4 holds a short or empty final chunk. With 1468-byte
                                // blocks, a last chunk of 100 bytes gives 104 bytes, below 1472. A
                                // file whose length is a multiple of the block size ends with an
                                // empty 4-byte packet.
                                if (SendBlock.Length < tftpBlockSize + 4)
                                {
                                    // 
                                    // *************************************
                                    // send last packet 
                                    // *************************************
                                    bool _TransferCompleted;
                                    // The final packet is sent and resent until CompareBlocks
                                    // accepts the reply against it; ExpectedBlockNumber is set
                                    // from the final block number before each send.
                                    do
                                    {
                                        try
                                        {
                                            ExpectedBlockNumber = tftpBlockNumber[0] * 256 + tftpBlockNumber[1];
                                            TFTPSession.SendTo(SendBlock, remoteDevice);
                                            TFTPSession.ReceiveFrom(RecevedBlock, ref Remote);

                                            // Le port destinataire peut être différent
                                            // celui du destinataire
                                            remoteIpEndPoint.Port = ((IPEndPoint)Remote).Port;

                                            // Byte 1 is the low byte of the opcode, and 5 marks a
                                            // TFTP error packet; the server's code and message are
                                            // passed to TransferFailed.
                                            if (RecevedBlock[1] == 5)
                                            {
                                                ErrorPacket TFTPError;
                                                TFTPError = this._packetReader.ReadError(RecevedBlock);

                                                TransferFailed?.Invoke(TFTPError.Code,TFTPError.Message);

                                                // Bien se déconnecter
                                                Disconnected?.Invoke();
                                                break;
                                            }
                                        }
                                        catch
                                        {
                                            // If this line is reached, the transfer has failed
                                            ErrorPacket E;
                                            // Any exception in this try, a receive timeout
                                            // included, ends the upload, and the reported code and
                                            // message are parsed by ReadError from the buffer
                                            // holding the last reply.
                                            E = this._packetReader.ReadError(RecevedBlock);
                                            RemoteFilestream.Close();

                                            TFTPSession.Close();
                                            TransferFailed?.Invoke(E.Code, E.Message);

                                            // Bien se déconnecter
                                            Disconnected?.Invoke();
                                            return false;
                                        }
                                            
                                        _TransferCompleted = this._packetReader.CompareBlocks(SendBlock, RecevedBlock);
                                    }
                                    while (!_TransferCompleted);
                                   
                                    // Reached when CompareBlocks accepted the reply or an error
                                    // packet broke the loop; only the non-error case closes the
                                    // stream and socket and reports success.
                                    if (RecevedBlock[1] != 5)
                                    {
                                        // Send the transfer completed infos
                                        try
                                        {
                                            // Close failures are ignored so TransferFinished and
                                            // Disconnected still fire.
                                            RemoteFilestream.Close();

                                            TFTPSession.Close();
                                        }
                                        catch
                                        {
                                        }
                                        
                                        TransferFinished?.Invoke();

                                        // Bien se déconnecter
                                        Disconnected?.Invoke();
                                        return true;
                                    }
                                }
                            }
                            break;

                        // ***********************************************
                        // An OPTION ACK has been received. So, send the
                        // new blocks with the new blocksize
                        // ***********************************************

                        case OpCodes.OACK:
                            // The server accepted the options, so the 1468-byte size becomes the
                            // working size, is kept in the BlockSize property for later Puts, and
                            // sizes a new receive buffer.
                            BlockSize = TAILLEBLOCK;
                            tftpBlockSize = BlockSize;
                            RecevedBlock = new byte[tftpBlockSize];

                            // Only the first OACK reads the opening chunk and frames it as block 1
                            // (high 0, low 1); a repeated OACK leaves SendBlock as it was, so the
                            // same DATA 1 is sent again.
                            if (!OPTION_ACKReceived)
                            {
                                SendBlock = RemoteFilestream.ReadBytes(tftpBlockSize);
                                OPTION_ACKReceived = true;
                                // BytesTransferred is set rather than added to, since this is the
                                // first chunk, and progress is reported at once for it.
                                BytesTransferred = SendBlock.Length;

                                Transferring?.Invoke(BytesTransferred, BytesTotal);

                                // Intialize blocknumber
                                tftpBlockNumber[0] = 0;
                                tftpBlockNumber[1] = 1;

                                SendBlock = this._packetBuilder.Data(SendBlock, tftpBlockNumber[0], tftpBlockNumber[1]);
                            }
                            break;

                        // An error packet ends the upload with the server's code and message,
                        // after the stream and socket are closed.
                        case OpCodes.Error:
                            ErrorPacket Err;
                            Err = this._packetReader.ReadError(RecevedBlock);

                            RemoteFilestream.Close();

                            TFTPSession.Close();

                            TransferFailed?.Invoke(Err.Code, Err.Message);

                            // Bien se déconnecter
                            Disconnected?.Invoke();
                            return false;
                    }

                    // Reached after every case that did not return, unknown opcodes included. The
                    // expected number is rebuilt from the current block bytes, so [0, 1] gives 1
                    // after an OACK, and SendBlock goes to the port learned from the last reply.
                    ExpectedBlockNumber = tftpBlockNumber[0] * 256 + tftpBlockNumber[1];

                    TFTPSession.SendTo(SendBlock, remoteDevice);
                    TFTPSession.ReceiveFrom(RecevedBlock, ref Remote);

                    // Le port destinataire peut être différent
                    // celui du destinataire
                    remoteIpEndPoint.Port = ((IPEndPoint)Remote).Port;
                }

                // Only a cancel reaches this point; closing is wrapped so that a failing Close
                // does not stop Disconnected.
                try
                {
                    RemoteFilestream.Close();
                    TFTPSession.Close();
                }
                catch
                {
                }
               
                // Bien se déconnecter
                Disconnected?.Invoke();
            }
            catch (System.Net.Sockets.SocketException E)
            {
                if (E.SocketErrorCode != SocketError.Success && E.SocketErrorCode != SocketError.Success)
                {
                    // Socket errors, including a receive that outlasts ReceiveTimeout outside the
                    // final-packet loop, are reported with INTERNAL_TFTP_SESSION_ERROR and the
                    // exception text.
                    RemoteFilestream.Close();
                    TFTPSession.Close();
                    TransferFailed?.Invoke(INTERNAL_TFTP_SESSION_ERROR, E.Message);

                    // Bien se déconnecter
                    Disconnected?.Invoke();
                    return false;
                }
            }
            catch (Exception E)
            {
                // Any other exception, such as a failure reading the stream, is reported the same
                // way.
                RemoteFilestream.Close();
                TFTPSession.Close();
                TransferFailed?.Invoke(INTERNAL_TFTP_SESSION_ERROR, E.Message);

                // Bien se déconnecter
                Disconnected?.Invoke();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the file names and host come from the options; mode, block size and timeout come
        /// from the session's properties.
        /// </summary>
        public Boolean Put(Object TransferOptions)
        {
            TransferOptions opt = (TransferOptions)TransferOptions;
            return Put(opt.LocalFilename, opt.RemoteFilename, opt.Host, Mode, BlockSize, TimeOut);
        }

        /// <summary>
        /// Uses the same name locally and remotely, and the Host property, which the constructor
        /// does not set.
        /// </summary>
        public Boolean Put(string File)
        {
            return Put(File, File, Host, Mode, BlockSize, TimeOut);
        }

        public Boolean Put(string File, System.Net.IPAddress Host)
        {
            return Put(File, File, Host, Mode, BlockSize, TimeOut);
        }

        public Boolean Put(string LocalFile, string RemoteFile, System.Net.IPAddress Host)
        {
            return Put(LocalFile, RemoteFile, Host, Mode, BlockSize, TimeOut);
        }

        /// <summary>
        /// Asks the product to enable its TFTP service unless it is in emergency upgrade, then
        /// uploads DataPath through Put; failures are caught and turned into a message in MsgError
        /// and a false result.
        /// </summary>
        public bool Transfer(TftpFirmwareUpdateRequest tftpFirmwareUpdateRequest, ref string MsgError)
        {
            string Token;           
            string TftpDeamonReply = "";
            bool UpdateResult = true;
            string MsgPAssword = "";
            
            try
                {
                    if (!tftpFirmwareUpdateRequest.IsProductInEmergencyUpgrade)
                    {
                        // The token is the MD5 digest of the UTF-8 password with "T" appended,
                        // converted by NetworkTools.ByteArrayToHex and sent as the pwd query
                        // parameter.
                        MsgPAssword = tftpFirmwareUpdateRequest.Password + "T";
                        byte[] Msg = System.Text.Encoding.UTF8.GetBytes(MsgPAssword);
                        byte[] CryptMsg = new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(Msg);
                        Token = Allanor.WaveManager.Server.Jobs.Tools.NetworkTools.ByteArrayToHex(ref CryptMsg);
                        // ServicePointManager settings are process-wide, so this affects every
                        // later WebRequest in the process.
                        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                        System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                        Uri requestUri;

                        // The scheme depends on whether TestHttps gets a successful answer over
                        // HTTPS.
                        if (TestHttps(tftpFirmwareUpdateRequest.ProductIPAddress))
                        {
                            requestUri = new Uri("https://" + tftpFirmwareUpdateRequest.ProductIPAddress + "/tftp_enable.cgi?pwd=" + Token);
                        }
                        else
                        {
                            requestUri = new Uri("http://" + tftpFirmwareUpdateRequest.ProductIPAddress + "/tftp_enable.cgi?pwd=" + Token);
                        }

                        var Client = System.Net.WebRequest.Create(requestUri) as HttpWebRequest;
                        // A 5-second timeout; expiry surfaces as a WebException with status
                        // Timeout, handled below.
                        Client.Timeout = 5000;
                        var rep = Client.GetResponse();
                        var Myresstream = rep.GetResponseStream();
                        var Myreader = new System.IO.StreamReader(Myresstream, System.Text.Encoding.UTF8);
                        // The reply body is kept for the check below, and the thread then waits 5
                        // seconds before closing the response.
                        TftpDeamonReply = Myreader.ReadToEnd();
                        Thread.Sleep(5000);
                        Myreader.Close();
                        rep.Close();
                        Client.Abort();
                        Client = null;
                    }

                    // ***********************
                    // Upgrade
                    // **********************
                    var ops = new TransferOptions();

                    // TFTP Error?
                    if (TftpDeamonReply != "")
                    {
                        // Any non-empty body from the enable request is treated as an error
                        // message; an emergency upgrade never sets it, so it goes straight to the
                        // upload.
                        MsgError = String.Format("Upgrade Error : {0}", TftpDeamonReply);
                        UpdateResult = false;
                    }
                    else
                    {
                        ops.LocalFilename = tftpFirmwareUpdateRequest.DataPath;
                        // The empty remote name is passed through to the write request.
                        ops.RemoteFilename = "";
                        // Parse throws FormatException on a malformed address, which the general
                        // catch turns into MsgError.
                        ops.Host = System.Net.IPAddress.Parse(tftpFirmwareUpdateRequest.ProductIPAddress);
                        ops.Action = TransferType.Put;
                        // Put gives details only through its events; here a false result just
                        // becomes a fixed message.
                        if (!Put(ops))
                        {
                            MsgError = String.Format("Upgrade Error : {0}", "TFTP Transfer Failed");
                            UpdateResult = false;
                        }
                    }

                }
                catch (System.Net.WebException webEx)
                {
                    // Connection failures and timeouts get readable text; other statuses are
                    // reported by their enum name.
                    switch (webEx.Status)
                    {
                        case WebExceptionStatus.ConnectFailure:                            
                            MsgError = String.Format("Upgrade Error : {0}", "Connection Failure");
                            break;
                        case WebExceptionStatus.Timeout:                            
                            MsgError = String.Format("Upgrade Error : {0}", "Time Out");
                            break;
                        default:                            
                            MsgError = String.Format("Upgrade Error : {0}", webEx.Status.ToString());
                            break;
                    }

                    UpdateResult = false;
                }
                catch (Exception ex)
                {                    
                    MsgError = String.Format("Upgrade Error : {0}", ex.Message);
                    UpdateResult = false;
                }
            
            return UpdateResult;
        }

        /// <summary>
        /// Enables TFTP on the product unless it is in emergency upgrade, then uploads DataPath
        /// through Put. It uses a lowercase hex SHA-256 token and an HttpClient with a 15-second
        /// timeout. When the enable request does not return a success status, it returns early with
        /// that status code.
        /// </summary>
        public bool Transfer2(TftpFirmwareUpdateRequest tftpFirmwareUpdateRequest, ref string MsgError)
        {
            string Token;
            string MsgPAssword = "";

            string TftpDeamonReply = "";
            bool UpdateResult = true;

            try
            {
                if (!tftpFirmwareUpdateRequest.IsProductInEmergencyUpgrade)
                {
                    MsgPAssword = tftpFirmwareUpdateRequest.Password + "T";

                    byte[] Msg = System.Text.Encoding.UTF8.GetBytes(MsgPAssword);

                    using (var sha256 = System.Security.Cryptography.SHA256.Create())
                    {
                        byte[] CryptMsg = sha256.ComputeHash(Msg);
                        
                        // BitConverter gives dash-separated uppercase pairs such as "A1-0F";
                        // removing the dashes and lowering the case yields "a10f".
                        Token = BitConverter.ToString(CryptMsg).Replace("-", "").ToLower();
                    }

                    string requestUrl = TestHttps(tftpFirmwareUpdateRequest.ProductIPAddress) 
                        ? $"https://{tftpFirmwareUpdateRequest.ProductIPAddress}/tftp_enable.cgi?pwd={Token}"
                        : $"http://{tftpFirmwareUpdateRequest.ProductIPAddress}/tftp_enable.cgi?pwd={Token}";

                    using (var client = new System.Net.Http.HttpClient())
                    {
                        client.Timeout = TimeSpan.FromSeconds(15); // Timeout du client 
                        // The async call is waited on synchronously, so the calling thread blocks
                        // for up to the 15-second timeout.
                        var response = client.GetAsync(requestUrl).GetAwaiter().GetResult();
                        
                        if (response.IsSuccessStatusCode)
                        {
                            TftpDeamonReply = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                            Thread.Sleep(5000);
                        }
                        else
                        {
                            // A non-success status ends here, without attempting the upload.
                            MsgError = $"Upgrade Error : {response.StatusCode}";
                            UpdateResult = false;
                            return UpdateResult;
                        }
                    }
                }

                var ops = new TransferOptions
                {
                    LocalFilename = tftpFirmwareUpdateRequest.DataPath,
                    RemoteFilename = "",
                    Host = System.Net.IPAddress.Parse(tftpFirmwareUpdateRequest.ProductIPAddress),
                    Action = TransferType.Put
                };
                if (!Put(ops))
                {
                    MsgError = "Upgrade Error : TFTP Transfer Failed";
                    UpdateResult = false;
                }
            }
            catch (TaskCanceledException)
            {
                // HttpClient reports its own timeout as a TaskCanceledException.
                MsgError = "Upgrade Error : Request Timeout";
                UpdateResult = false;
            }
            catch (System.Net.Http.HttpRequestException httpEx)
            {
                MsgError = $"Upgrade Error : {httpEx.Message}";
                UpdateResult = false;
            }
            catch (AggregateException aggEx)
            {
               MsgError = $"Upgrade Error : {aggEx.InnerExceptions[0].Message}";
               UpdateResult = false;
            }
            catch (Exception ex)
            {
                MsgError = $"Upgrade Error : {ex.Message}";
                UpdateResult = false;
            }

            return UpdateResult;
        }

        /// <summary>
        /// Sends a GET to the product's HTTPS root with a 2.5-second timeout and returns true on a
        /// successful response. A WebException returns false, and GetResponse also throws one for
        /// error status codes. Other exception types reach the caller's handler.
        /// </summary>
        private bool TestHttps(string productIPAddress)
        {
            try
            {
                // Sets the same process-wide TLS 1.2 protocol as Transfer, since Transfer2 calls
                // this probe without setting it itself.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => { return true; };

                var Client = System.Net.WebRequest.Create(new Uri("https://" + productIPAddress)) as HttpWebRequest;
                Client.Timeout = 2500;
                var rep = Client.GetResponse();
                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        #endregion
    }
}
