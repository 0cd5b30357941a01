/*
 * Sends UDAP requests over UDP broadcast to network products and reads their replies. Each public
 * operation opens a broadcast socket bound to one local interface and port, builds a request frame
 * through UdapEngine, and sends it to the broadcast address on port 17784. Except for LED
 * tracking, it then reads replies until one matches or the socket times out. Replies are decoded
 * by UdapEngine.setBytes and filtered by UCP method number, destination address and, for IP
 * operations, source MAC. Their TLV arguments are mapped onto response objects by the
 * FromUdapArguements helpers. The class keeps no per-call state in fields: each operation creates
 * its socket and closes it in a finally block.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.LedTracking;
using DocumentFormat.OpenXml;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Udap
{
   

    public static class UdapRequestHandler
    {
        static object lockobj = new object();
        /// <summary>
        /// Alternate destination address that discovery and IP fetching accept in a reply besides
        /// the local interface IP. The SetIPAddress reply filter does not accept it.
        /// </summary>
        static string EmergencyUpgrageProductUdapDistination = "127.0.1.1";
        /// <summary>
        /// Linux socket-level option numbers passed to SetRawSocketOption in
        /// GetUdapBroadcastBindedSocket to tie the socket to one interface by name.
        /// </summary>
        public static int SOL_SOCKET = 1;
        public static int SO_BINDTODEVICE = 25;

        #region Discovery

        /// <summary>
        /// Broadcasts one discovery request and collects every valid reply until a receive times
        /// out. No exception escapes: failures are logged, and the response then has
        /// IsResponseReceived false and whatever items were gathered. A product that answers twice
        /// is added twice, because items are not de-duplicated.
        /// </summary>
        public static UdapLocalDiscoveryResponse GetDiscoveredProducts(ILogger logger, UdapLocalDiscoveryRequest udapDiscoveryRequest)
        {
            UdapLocalDiscoveryResponse discoverryResponse = new UdapLocalDiscoveryResponse();
            discoverryResponse.IsResponseReceived = false;
            System.Net.Sockets.Socket socket = null;
            try
            {
                // If socket setup throws (for example a bad IP string or a port already in use),
                // the outer catch logs it and an empty response is returned.
                socket = GetUdapBroadcastBindedSocket(udapDiscoveryRequest.InterfaceIPAddress, udapDiscoveryRequest.InterfaceName, udapDiscoveryRequest.ListeningPort, udapDiscoveryRequest.Timeout);

                //STEP 1 : Sending Discovery request
                int sentResult = 0;
                byte[] arr1 = GetMACDiscoveryFrame(logger, udapDiscoveryRequest.InterfaceIPAddress, udapDiscoveryRequest.ListeningPort);
                if (socket != null)
                {
                    try
                    {
                        // A send failure is only logged, so the loop below still waits a full
                        // timeout and then returns an empty result.
                        sentResult = socket.SendTo(arr1, new IPEndPoint(IPAddress.Broadcast, 17784));
                    }
                    catch (SocketException e)
                    {
                        logger.LogError(e.ToString());
                    }

                }

                //STEP 2 : Listening Discovery response

                // listen loop
                byte[] received = new byte[1501];
                int receiveResponse;
                UdapLocalDiscoveryItem discoveryItem;

                // The loop leaves only through a break in the catch. ReceiveTimeout applies to
                // each Receive call separately, so products that keep replying can stretch the
                // total wait well beyond one timeout.
                while (socket != null)
                {
                    try
                    {
                        receiveResponse = socket.Receive(received);
                        if (receiveResponse > 0)
                        {
                            // Frames that are not valid discovery replies for this interface yield
                            // null and are skipped without ending the loop.
                            discoveryItem = GetUdapLocalDiscoveryItemFromUdapResponse(logger, udapDiscoveryRequest.InterfaceIPAddress, udapDiscoveryRequest.InterfaceName, received);
                            if (discoveryItem != null)
                            {
                                discoverryResponse.IsResponseReceived = true;
                                discoverryResponse.UdapLocalDiscoveryItems.Add(discoveryItem);
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        // A timeout is the normal end of listening and is only logged at debug
                        // level. Any other socket error also ends the loop but keeps the items
                        // collected so far.
                        if (ex.ErrorCode == 10060 || ex.ErrorCode == 110)
                            //exit the loop in WSAETIMEDOUT error (end of processing)
                            logger.LogDebug($"SocketException after discovery timeout, error: {ex.Message} Error code : {ex.ErrorCode}");
                        else
                            //Exit the loop in other situtation also and logging the exception with error
                            logger.LogError($"SocketException during discovery process, error: {ex.Message} Error code : {ex.ErrorCode}");

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.ToString());
            }
            finally
            {
                // Closing on every path releases the bound port, so a later call can bind the same
                // listening port again.
                if (socket != null)
                {
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                }
            }

            return discoverryResponse;
        }

        /// <summary>
        /// Builds the discovery request. The destination is RAW with an empty address and the
        /// broadcast flag set. The source is the local IP and listening port, which makes replies
        /// come back to the port the socket is bound to. Convert.ToUInt16 throws OverflowException
        /// for a port outside 0 to 65535.
        /// </summary>
        public static byte[] GetMACDiscoveryFrame(ILogger logger, string sourcrIPAddress, int listeningPort)
        {
            byte[] retVal;
            UdapEngine engine = new UdapEngine(logger);
            engine.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.RAW, "", 0, true);
            engine.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            engine.UdapDatagram.setSequenceNumber(0);
            engine.UdapDatagram.setType(49153);

            // Convert.ToByte(true) yields 1.
            engine.UcpDatagram.Flags = Convert.ToByte(true);
            engine.UcpDatagram.InterfaceClassNumber = 65537;
            engine.UcpDatagram.MethodeNumber = 1; //MAC_DiscoveryReq = 1,

            retVal = engine.getBytes();

            return retVal;
        }

        /// <summary>
        /// Decodes one datagram. It returns an item only when the UCP method is 1, the destination
        /// is this interface's IP or the alternate address, and both the source MAC and the device
        /// name are non-empty. Otherwise it returns null. Example: MAC "00:11:22:33:44:55" gives Id
        /// "001122334455".
        /// </summary>
        public static UdapLocalDiscoveryItem? GetUdapLocalDiscoveryItemFromUdapResponse(ILogger logger, string localInterfaceIPAddress, string localInterfaceName, byte[] receivedData)
        {
            UdapLocalDiscoveryItem? retVal = null;
            UdapEngine engine = new UdapEngine(logger);
            engine.setBytes(receivedData);

            if (engine.UcpDatagram.MethodeNumber == 1)
            {//Discovery response name

                if (engine.UdapDatagram.AdresseDestination == localInterfaceIPAddress || engine.UdapDatagram.AdresseDestination == EmergencyUpgrageProductUdapDistination)
                {
                    if (engine.UdapDatagram.MACAdresseSource != "" && engine.UcpDatagram.getDeviceName() != "")
                    {
                        retVal = new UdapLocalDiscoveryItem();
                        retVal.Id = engine.UdapDatagram.MACAdresseSource.Replace(":", "").Replace(" ", "");
                        retVal.MACAddress = engine.UdapDatagram.MACAdresseSource;
                        retVal.Description = engine.UcpDatagram.getDeviceName(); //UCP Discovery response name

                        // Only the firmware, type and product-code fields are copied from the
                        // arguments. Description stays the UCP device name, not the 0x0002
                        // argument.
                        UdapLocalDiscoveryItem? tmp = GetUdapLocalDiscoveryItemFromUdapArguements(engine.UcpDatagram.Arguments);
                        if (tmp != null)
                        {
                            retVal.FirmwareId = tmp.FirmwareId;
                            retVal.FirmwareName = tmp.FirmwareName;
                            retVal.FirmwareVersion = tmp.FirmwareVersion;
                            retVal.FirmwareExtension = tmp.FirmwareExtension;
                            retVal.DeviceTypeName = tmp.DeviceTypeName;
                            retVal.ProductCode = tmp.ProductCode;
                        }
                        retVal.InterfaceIPAddress = localInterfaceIPAddress;
                        retVal.InterfaceName = localInterfaceName;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Walks the TLV list, ignoring unknown codes. A code that appears twice overwrites the
        /// earlier value. A null list gives null, but an empty list gives an item with nothing set.
        /// </summary>
        public static UdapLocalDiscoveryItem? GetUdapLocalDiscoveryItemFromUdapArguements(List<Tlv> arguments)
        {
            if (arguments == null)
                return null;

            UdapLocalDiscoveryItem retVal = new UdapLocalDiscoveryItem();
            DeviceTypeNameParser firmware;
            foreach (var arg in arguments)
            {
                switch (arg.Code)
                {
                    case 0x0002:
                        retVal.Description = Encoding.UTF8.GetString(arg.Data);
                        break;
                    case 0x0003: //Firmware name sent in format, for exemple : WAVE4EZ-v0.0.4a-base
                        firmware = new DeviceTypeNameParser();
                        firmware.SplitInfo(Encoding.UTF8.GetString(arg.Data));
                        // If the parsed model is blank, all four firmware fields are left unset.
                        if (!string.IsNullOrEmpty(firmware.Model.Trim()))
                        {
                            retVal.FirmwareId = firmware.FirmwareId;
                            retVal.FirmwareName = firmware.Model;
                            retVal.FirmwareVersion = firmware.FirmwareVersion;
                            retVal.FirmwareExtension = firmware.Extension;
                        }
                        break;
                    case 0x0008:
                        retVal.DeviceTypeName = Encoding.UTF8.GetString(arg.Data);
                        break;
                    case 0x0009:
                        // This reverses arg.Data in place, changing the caller's TLV. Example:
                        // bytes 01 02 become 02 01, and ToInt16 on a little-endian machine reads
                        // 0x0102 = 258.
                        if (BitConverter.IsLittleEndian) //Convert the littleendian to network endian
                            Array.Reverse(arg.Data);
                        retVal.ProductCode = BitConverter.ToInt16(arg.Data, 0);
                        break;
                }
            }

            return retVal;
        }

        #endregion Discovery

        #region Get IP Address

        /// <summary>
        /// Sends a fetch request aimed at one MAC and stops at the first reply that has method 2,
        /// this interface's IP or the alternate address as destination, and a source MAC equal to
        /// the request's MAC. The MAC comparison is ordinal string equality, so format and case
        /// must match what UdapEngine produces. On timeout or error, IsResponseReceived stays
        /// false.
        /// </summary>
        public static UdapIPAddressFetchingResponse GetIPAddress(ILogger logger, UdapIPAddressFetchingRequest udapIPAddressFetchingRequest)
        {
            UdapIPAddressFetchingResponse retVal = new UdapIPAddressFetchingResponse();
            retVal.MACAddress = udapIPAddressFetchingRequest.MACAddress;
            System.Net.Sockets.Socket socket = null;
            try
            {
                socket = GetUdapBroadcastBindedSocket(udapIPAddressFetchingRequest.InterfaceIPAddress, udapIPAddressFetchingRequest.InterfaceName, udapIPAddressFetchingRequest.ListeningPort, udapIPAddressFetchingRequest.Timeout);

                //STEP 1 : Sending Get IP Address request
                int sentResult = 0;
                byte[] arr1 = GetIPDiscoveryFrame(logger, udapIPAddressFetchingRequest.InterfaceIPAddress, udapIPAddressFetchingRequest.ListeningPort, udapIPAddressFetchingRequest.MACAddress);
                if (socket != null)
                {
                    try
                    {
                        sentResult = socket.SendTo(arr1, new IPEndPoint(IPAddress.Broadcast, 17784));
                    }
                    catch (SocketException e)
                    {
                        logger.LogError(e.ToString());
                    }

                }

                //STEP 2 : Listening Get Ip address response

                // listen loop
                byte[] received = new byte[1501];
                int receiveResponse;

                while (socket != null)
                {
                    try
                    {
                        receiveResponse = socket.Receive(received);
                        if (receiveResponse > 0)
                        {
                            // A fresh engine is created for each datagram, so no decoded field
                            // carries over from an earlier reply.
                            UdapEngine engine = new UdapEngine(logger);
                            engine.setBytes(received);
                            if (engine.UcpDatagram.MethodeNumber == 2)
                            {
                                if (engine.UdapDatagram.AdresseDestination == udapIPAddressFetchingRequest.InterfaceIPAddress || engine.UdapDatagram.AdresseDestination == EmergencyUpgrageProductUdapDistination)
                                {
                                    if (engine.UdapDatagram.MACAdresseSource == udapIPAddressFetchingRequest.MACAddress)
                                    {
                                        // tmp is null only when Arguments is null. In that case
                                        // the loop keeps listening instead of stopping.
                                        UdapIPAddressFetchingResponse? tmp = GetUdapIPAddressFetchingResponseFromUdapArguements(engine.UcpDatagram.Arguments);
                                        if (tmp != null)
                                        {
                                            retVal.IPAddress = tmp.IPAddress;
                                            retVal.IPGateway = tmp.IPGateway;
                                            retVal.IPMask = tmp.IPMask;
                                            retVal.IsDhcpEnabled = tmp.IsDhcpEnabled;
                                            retVal.IsResponseReceived = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        // Here both the timeout and any other socket error end the loop with
                        // IsResponseReceived still false.
                        if (ex.ErrorCode == 10060 || ex.ErrorCode == 110)
                            //exit the loop in WSAETIMEDOUT error (end of processing)
                            logger.LogError($"SocketException after fetching ip address timeout, error: {ex.Message} Error code : {ex.ErrorCode}");
                        else
                            //Exit the loop in other situtation also and logging the exception with error
                            logger.LogError($"SocketException during fetching ip addres, error: {ex.Message} Error code : {ex.ErrorCode}");

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.ToString());
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Each address field goes to IPAddress(byte[]), which accepts only 4 or 16 bytes. Any
        /// other length throws ArgumentException. The SocketException handler does not catch it, so
        /// it reaches the outer catch in GetIPAddress, ends listening and leaves the result
        /// unfilled.
        /// </summary>
        public static UdapIPAddressFetchingResponse? GetUdapIPAddressFetchingResponseFromUdapArguements(List<Tlv> arguments)
        {
            if (arguments == null)
                return null;

            UdapIPAddressFetchingResponse retVal = new UdapIPAddressFetchingResponse();
            foreach (var arg in arguments)
            {
                switch (arg.Code)
                {
                    case 0x0005: //IP Address
                        retVal.IPAddress = new IPAddress(arg.Data).ToString();
                        break;
                    case 0x0007: //Gateway
                        retVal.IPGateway = new IPAddress(arg.Data).ToString();
                        break;
                    case 0x0006: //Mask
                        retVal.IPMask = new IPAddress(arg.Data).ToString();
                        break;
                    case 0x0004: //Dhcp enabled
                        // Any non-zero first byte means DHCP is enabled. An empty Data array
                        // throws IndexOutOfRangeException.
                        retVal.IsDhcpEnabled = Convert.ToBoolean(arg.Data[0]);
                        break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same header as the discovery frame, except the destination is the target MAC with
        /// Ethernet encoding, port 0 and the broadcast flag off.
        /// </summary>
        public static byte[] GetIPDiscoveryFrame(ILogger logger, string sourcrIPAddress, int listeningPort, string destinationMACAddress)
        {
            byte[] retVal;
            UdapEngine engine = new UdapEngine(logger);
            engine.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.Ethernet, destinationMACAddress, 0, false);
            engine.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            engine.UdapDatagram.setSequenceNumber(0);
            engine.UdapDatagram.setType(49153);

            engine.UcpDatagram.Flags = Convert.ToByte(true);
            engine.UcpDatagram.InterfaceClassNumber = 65537;
            engine.UcpDatagram.MethodeNumber = 2; //MAC_GetIPReq = 2,

            retVal = engine.getBytes();

            return retVal;
        }
        #endregion 

        #region Set IP Address

        /// <summary>
        /// ErrorCode starts at -1. A matching reply sets the product's code, unless the reply has
        /// no arguments. A timeout with no matching reply sets 0 while IsResponseReceived stays
        /// false. Other socket errors and exceptions leave -1.
        /// </summary>
        public static UdapIPAddressUpdateResponse SetIPAddress(ILogger logger, UdapIPAddressUpdateRequest udapIPAddressUpdateRequest)
        {
            UdapIPAddressUpdateResponse retVal = new UdapIPAddressUpdateResponse();
            System.Net.Sockets.Socket socket = null;
            retVal.ErrorCode = -1;
            try
            {
                socket = GetUdapBroadcastBindedSocket(udapIPAddressUpdateRequest.InterfaceIPAddress, udapIPAddressUpdateRequest.InterfaceName, udapIPAddressUpdateRequest.ListeningPort, udapIPAddressUpdateRequest.Timeout);

                //STEP 1 : Sending Set IP Address request
                int sentResult = 0;
                byte[] arr1 = GetIPUpdateFrame(logger, udapIPAddressUpdateRequest.InterfaceIPAddress, udapIPAddressUpdateRequest.ListeningPort, udapIPAddressUpdateRequest.MACAddress);
                // Arguments are appended after the header is built. The ref parameter lets the
                // helper replace arr1 with its resized copy.
                AddIPAddressRequestToUdapArguments(ref arr1, udapIPAddressUpdateRequest);
                if (socket != null)
                {
                    try
                    {
                        sentResult = socket.SendTo(arr1, new IPEndPoint(IPAddress.Broadcast, 17784));
                    }
                    catch (SocketException e)
                    {
                        logger.LogError(e.ToString());
                    }
                }

                //STEP 2 : Listening Set Ip address response

                // listen loop
                byte[] received = new byte[1501];
                int receiveResponse;

                while (socket != null)
                {
                    try
                    {
                        receiveResponse = socket.Receive(received);
                        if (receiveResponse > 0)
                        {
                            UdapEngine engine = new UdapEngine(logger);
                            engine.setBytes(received);
                            if (engine.UcpDatagram.MethodeNumber == 3) //update response
                            {
                                // Unlike discovery and fetching, this filter needs both the
                                // interface IP and the product MAC. The alternate destination
                                // address is not accepted here.
                                if (engine.UdapDatagram.AdresseDestination == udapIPAddressUpdateRequest.InterfaceIPAddress && engine.UdapDatagram.MACAdresseSource == udapIPAddressUpdateRequest.MACAddress)
                                {
                                    UdapIPAddressUpdateResponse? tmp = GetUdapIPAddressUpdateResponseFromUdapArguements(engine.UcpDatagram.Arguments);
                                    if (tmp != null)
                                    {
                                        retVal.ErrorCode = tmp.ErrorCode;
                                        retVal.HashCode = tmp.HashCode;
                                        retVal.IsResponseReceived = true;
                                    }
                                    // In emergency-upgrade mode, the product's reported code is
                                    // overridden with 0.
                                    if (udapIPAddressUpdateRequest.IsProductInEmergencyUpgrade)
                                        retVal.ErrorCode = 0; //means OK

                                    // The loop stops at the first reply passing the filter, even
                                    // if it carried no arguments.
                                    break;
                                }
                            }
                        }
                    }
                    catch (SocketException ex)
                    {
                        if (ex.ErrorCode == 10060 || ex.ErrorCode == 110)
                        {
                            //exit the loop in WSAETIMEDOUT error (end of processing)
                            logger.LogDebug($"SocketException after updating ip address timeout, error: {ex.Message} Error code : {ex.ErrorCode}");
                            // Callers can tell this timeout case from a real reply only by
                            // IsResponseReceived, since both can give ErrorCode 0.
                            retVal.ErrorCode = 0; //means OK
                        }
                        else
                            //Exit the loop in other situtation also and logging the exception with error
                            logger.LogError($"SocketException during updating ip addres, error: {ex.Message} Error code : {ex.ErrorCode}");

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.ToString());
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Differs from the fetch frame in method number 3 and destination port 17784 instead of 0.
        /// </summary>
        public static byte[] GetIPUpdateFrame(ILogger logger, string sourcrIPAddress, int listeningPort, string productMACAddress)
        {
            byte[] retVal;
            UdapEngine engine = new UdapEngine(logger);
            engine.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.Ethernet, productMACAddress, 17784, false);
            engine.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            engine.UdapDatagram.setSequenceNumber(0);
            engine.UdapDatagram.setType(49153);

            engine.UcpDatagram.Flags = Convert.ToByte(true);
            engine.UcpDatagram.InterfaceClassNumber = 65537;
            engine.UcpDatagram.MethodeNumber = 0x03; //Update IPReq = 3,

            retVal = engine.getBytes();

            return retVal;
        }

        /// <summary>
        /// Appends 4 bytes of new IP, 4 of mask, 4 of gateway and 1 DHCP byte as plain bytes. Then
        /// it appends a user-name TLV (code 0x0D) and, only when a user name is present, a password
        /// TLV (code 0x0E). Each TLV is one code byte, one length byte, then the value. Example:
        /// user "admin" adds 0D 05 61 64 6D 69 6E.
        /// </summary>
        public static void AddIPAddressRequestToUdapArguments(ref byte[] buffer, UdapIPAddressUpdateRequest udapIPAddressRequest)
        {
            int offset = buffer.Length;

            //Static IP Adress
            Array.Resize(ref buffer, buffer.Length + 13);
            // NewIPAddress, IPMask and IPGateway must be non-null. Each loop copies exactly the
            // first four bytes that GetAddressBytes returns, in network order.
            var addressinBytes = udapIPAddressRequest.NewIPAddress.GetAddressBytes();
            for (int i = 0; i <= 3; i++)
            {
                buffer[offset] = addressinBytes[i];
                offset++;
            }

            //Mask
            addressinBytes = udapIPAddressRequest.IPMask.GetAddressBytes();
            for (int i = 0; i <= 3; i++)
            {
                buffer[offset] = addressinBytes[i];
                offset++;
            }
            //Gateway
            addressinBytes = udapIPAddressRequest.IPGateway.GetAddressBytes();
            for (int i = 0; i <= 3; i++)
            {
                buffer[offset] = addressinBytes[i];
                offset++;
            }

            //Is Dhcp enabled
            if (udapIPAddressRequest.IsDhcpEnabled)
                buffer[offset] = 1;
            else
                buffer[offset] = 0;
            offset++;


            // This reserves the two header bytes of the user TLV. offset still points at the first
            // of them.
            Array.Resize(ref buffer, buffer.Length + 2);

            //Add user name
            if (!string.IsNullOrEmpty(udapIPAddressRequest.UserName))
            {

                buffer[offset] = Convert.ToByte(0x000D);
                offset++;
                // The length byte is UserName.Length. Convert.ToByte throws OverflowException for
                // names longer than 255 characters.
                buffer[offset] = Convert.ToByte(udapIPAddressRequest.UserName.Length);
                offset++;
                if (Convert.ToBoolean(udapIPAddressRequest.UserName.Length))
                {
                    // The buffer grows to exactly fit the name after its two header bytes.
                    Array.Resize(ref buffer, offset + udapIPAddressRequest.UserName.Length);
                    byte[] userNameBytes = new byte[udapIPAddressRequest.UserName.Length];
                    userNameBytes = Encoding.UTF8.GetBytes(udapIPAddressRequest.UserName);
                    for (int i = 0; i <= udapIPAddressRequest.UserName.Length - 1; i++)
                    {
                        buffer[offset] = userNameBytes[i];
                        offset++;
                    }
                }
            }
            else
            {
                Array.Resize(ref buffer, offset + 2);

                buffer[offset] = Convert.ToByte(0x000D);
                offset++;
                // An empty or null user name sends a zero-length user TLV. Because of the check
                // below, it also sends no password TLV at all.
                buffer[offset] = 0; //User is 0 length
                offset++;
            }

            //Password MD5
            if (!string.IsNullOrEmpty(udapIPAddressRequest.UserName))
            {
                if (udapIPAddressRequest.Password != null)
                {
                    byte[] passwordBytes = Encoding.UTF8.GetBytes(udapIPAddressRequest.Password ?? "");
                    // With a HashCode, the value sent is the 16-byte MD5 of the password bytes
                    // followed by the HashCode bytes. Example: password "pw" with HashCode {0xAA,
                    // 0xBB} hashes 70 77 AA BB.
                    if (udapIPAddressRequest.HashCode != null)
                    {
                        byte[] hashedPasswordWithHashCodeBytes = new byte[passwordBytes.Length + udapIPAddressRequest.HashCode.Length];
                        for (int i = 0; i <= passwordBytes.Length - 1; i++)
                            hashedPasswordWithHashCodeBytes[i] = passwordBytes[i];
                        for (int i = 0; i <= udapIPAddressRequest.HashCode.Length - 1; i++)
                            hashedPasswordWithHashCodeBytes[passwordBytes.Length + i] = udapIPAddressRequest.HashCode[i];
                        var retValue = new MD5CryptoServiceProvider().ComputeHash(hashedPasswordWithHashCodeBytes);

                        Array.Resize(ref buffer, offset + 2);
                        buffer[offset] = Convert.ToByte(0x000E);
                        offset++;
                        buffer[offset] = Convert.ToByte(retValue.Length);
                        offset++;
                        if (Convert.ToBoolean(retValue.Length))
                        {
                            Array.Resize(ref buffer, offset + retValue.Length);
                            for (int i = 0; i <= retValue.Length - 1; i++)
                            {
                                buffer[offset] = retValue[i];
                                offset++;
                            }
                        }
                    }
                    else
                    {
                        // Without a HashCode, the password goes as plain UTF-8 bytes, and its
                        // length byte is the character count.
                        Array.Resize(ref buffer, offset + 2);
                        buffer[offset] = Convert.ToByte(0x000E);
                        offset++;
                        buffer[offset] = Convert.ToByte(udapIPAddressRequest.Password.Length);
                        offset++;
                        if (Convert.ToBoolean(udapIPAddressRequest.Password.Length))
                        {
                            Array.Resize(ref buffer, offset + udapIPAddressRequest.Password.Length);
                            for (int i = 0; i <= udapIPAddressRequest.Password.Length - 1; i++)
                            {
                                buffer[offset] = passwordBytes[i];
                                offset++;
                            }
                        }
                    }
                }
                else
                {
                    // A null password still sends a password TLV, with length 0.
                    Array.Resize(ref buffer, offset + 2);
                    buffer[offset] = Convert.ToByte(0x000E);
                    offset++;
                    buffer[offset] = Convert.ToByte(0); //Password size
                    offset++;
                }
            }
        }


        /// <summary>
        /// ErrorCode is taken from the first data byte, so it ranges 0 to 255. HashCode holds the
        /// same array object as the TLV data. As in the other helpers, a null list gives null.
        /// </summary>
        public static UdapIPAddressUpdateResponse? GetUdapIPAddressUpdateResponseFromUdapArguements(List<Tlv> arguments)
        {
            if (arguments == null)
                return null;

            UdapIPAddressUpdateResponse retVal = new UdapIPAddressUpdateResponse();
            foreach (var arg in arguments)
            {
                switch (arg.Code)
                {
                    case 0x000B: //Error code
                        retVal.ErrorCode = Convert.ToInt32(arg.Data[0]);
                        break;
                    case 0x000C: //Hash code
                        retVal.HashCode = arg.Data;
                        break;
                }
            }
            return retVal;
        }
        #endregion

        #region Ledtracking

        /// <summary>
        /// Sends a single identify frame and closes the socket without reading any reply. IsSent is
        /// true as soon as SendTo returns without throwing, so it does not confirm that the product
        /// received the frame. The timeout only bounds the send.
        /// </summary>
        public static LedTrackingUpdateResponse SetLedTrackingStatus(ILogger logger, LedTrackingUpdateRequest ledTrackingRequest)
        {
            LedTrackingUpdateResponse retVal = new LedTrackingUpdateResponse();
            retVal.ProductId = ledTrackingRequest.ProductId;
            System.Net.Sockets.Socket socket = null;
            try
            {
                socket = GetUdapBroadcastBindedSocket(ledTrackingRequest.ProductInterfaceIPAddress, ledTrackingRequest.ProductInterfaceName, ledTrackingRequest.ListeningPort, ledTrackingRequest.Timeout);

                //STEP 1 : Sending led tracking request
                int sentResult = 0;
                byte[] arr1 = GetLedTrackingFrame(logger, ledTrackingRequest.ProductInterfaceIPAddress, ledTrackingRequest.ListeningPort, ledTrackingRequest.ProductMACAddress);
                AddLedTrackingDurationToUdapArguments(ref arr1, ledTrackingRequest.Duration);
                if (socket != null)
                {
                    try
                    {
                        sentResult = socket.SendTo(arr1, new IPEndPoint(IPAddress.Broadcast, 17784));
                        retVal.IsSent = true;
                    }
                    catch (SocketException e)
                    {
                        logger.LogError(e.ToString());
                        retVal.IsSent = false;
                        retVal.ErrorMessge = e.Message;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex.ToString());
                retVal.IsSent = false;
                retVal.ErrorMessge = ex.Message;
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                    socket.Dispose();
                    socket = null;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same header as the IP update frame, but with method 0x0A.
        /// </summary>
        public static byte[] GetLedTrackingFrame(ILogger logger, string sourcrIPAddress, int listeningPort, string productMACAddress)
        {
            byte[] retVal;
            UdapEngine engine = new UdapEngine(logger);
            engine.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.Ethernet, productMACAddress, 17784, false);
            engine.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            engine.UdapDatagram.setSequenceNumber(0);
            engine.UdapDatagram.setType(49153);

            engine.UcpDatagram.Flags = Convert.ToByte(true);
            engine.UcpDatagram.InterfaceClassNumber = 65537;
            engine.UcpDatagram.MethodeNumber = 0x0A; //Identify = 10,

            retVal = engine.getBytes();

            return retVal;
        }

        /// <summary>
        /// Appends TLV 0x0F, which has length 4 and holds the duration as a big-endian 32-bit
        /// integer. Example: duration 30 adds 0F 04 00 00 00 1E. A negative duration is sent in
        /// two's complement.
        /// </summary>
        public static void AddLedTrackingDurationToUdapArguments(ref byte[] buffer, int duration)
        {
            int offset = buffer.Length;

            Array.Resize(ref buffer, offset + 6);

            buffer[offset] = Convert.ToByte(0x000F);
            offset++;

            buffer[offset] = 4; //Size is 4 bytes
            offset++;

            byte[] durationBytes = new byte[4];
            durationBytes = BitConverter.GetBytes(duration);

            if (BitConverter.IsLittleEndian) //Convert the littleendian to network endian
                Array.Reverse(durationBytes);

            for (int i = 0; i <= 3; i++)
            {
                buffer[offset] = durationBytes[i];
                offset++;
            }
        }
        #endregion


        /// <summary>
        /// Creates an IPv4 UDP socket ready to broadcast on one interface. The caller owns the
        /// returned socket and must close it. Failures throw, and each operation here catches them
        /// in its outer catch.
        /// </summary>
        public static Socket GetUdapBroadcastBindedSocket(string interfaceIPAddress, string interfaceName, int port, int timeout)
        {
            Socket retVal = new(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Without the Broadcast option, SendTo to IPAddress.Broadcast fails with a
            // SocketException.
            retVal.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

            // On Linux, the socket binds to IPAddress.Any, and SO_BINDTODEVICE limits sending and
            // receiving to the named interface. interfaceName must be a valid Linux interface
            // name, and setting this option usually needs elevated privileges.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var ifNameBytes = System.Text.Encoding.ASCII.GetBytes(interfaceName);
                retVal.SetRawSocketOption(SOL_SOCKET, SO_BINDTODEVICE, ifNameBytes);
                retVal.Bind(new IPEndPoint(IPAddress.Any, port));
            }
            else
            {
                // On other platforms, binding to the interface's IP selects the interface, and
                // interfaceName is not used.
                retVal.Bind(new IPEndPoint(IPAddress.Parse(interfaceIPAddress), port));
            }

            // Timeouts are in milliseconds. A value of 0 or -1 means no timeout, so the listen
            // loops would then block until some other socket error occurs.
            retVal.SendTimeout = timeout;
            retVal.ReceiveTimeout = timeout;

            return retVal;
        }
    }
}
