/*
 * Finds devices on the local IPv4 network with a UDAP/UCP request and reply over UDP, and can push
 * a new IP configuration to one device chosen by MAC address. GetLocalDiscoveredItems runs
 * discovery in three steps: a method-1 request on every up interface in parallel, a method-2
 * request by MAC for replies that carried no IP address, then matching devices to interfaces and
 * removing duplicates. Each exchange binds a UDP socket, sends a frame built by a Get...Frame
 * method to UdapDestinationAddress on port 17784, and reads replies until a receive timeout or a
 * match. UdapEngine decodes each reply, and the ...FromUdapArguements methods map its TLV
 * arguments into result objects. Listening ports taken from GetFreePort stay in the shared
 * AssignedPorts list until UnassignPort removes them.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Local;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
{
    public static class LocalRequestHandler
    {
        /// <summary>
        /// Ports handed out by GetFreePort and not yet released, shared by all threads; read and
        /// write it only while holding FreePortLock, as GetFreePort and UnassignPort do.
        /// </summary>
        public static List<int> AssignedPorts = new List<int>();
        /// <summary>
        /// Guards AssignedPorts, so that two parallel discovery tasks cannot pick the same port
        /// between the scan and the Add.
        /// </summary>
        private static object FreePortLock = new object();
        /// <summary>
        /// Socket level and option number passed to SetRawSocketOption on Linux, so that a socket
        /// sends and receives only on the named interface.
        /// </summary>
        public static int SOL_SOCKET = 1;
        public static int SO_BINDTODEVICE = 25;
        /// <summary>
        /// Copied into every discovered item whose reply carried TLV arguments; the discovery
        /// exchange itself never uses it.
        /// </summary>
        public static int BrokerPort = 443;
        /// <summary>
        /// Accepted as a reply's destination address in addition to the listening interface's
        /// address, in both the method-1 and method-2 reply filters.
        /// </summary>
        private static string EmergencyUpgrageProductUdapDistination = "127.0.1.1";
        // Where UDAP requests are sent; WMAAS_UDAP_DESTINATION_ADDRESS (e.g. 127.0.0.1) overrides the broadcast address for runs and tests.
        public static IPAddress UdapDestinationAddress = IPAddress.TryParse(Environment.GetEnvironmentVariable("WMAAS_UDAP_DESTINATION_ADDRESS"), out var udapDestinationAddress) ? udapDestinationAddress : IPAddress.Broadcast;

        /// <summary>
        /// Returns every discovered device that ended with an IP address, at most once per IP-MAC
        /// pair. It blocks on the first phase, because the second phase reads what the first
        /// produced. On any exception it logs the error and returns whatever had passed the final
        /// filter so far, which is empty unless the exception came during that filter. Items still
        /// without an IP address after the second phase are dropped.
        /// </summary>
        public static async Task<List<LocalDiscoveredItem>> GetLocalDiscoveredItems(ILogger logger, DiscoverySetting discoverySetting)
        {
            // ConcurrentBag because the per-interface tasks add to it at the same time; it holds
            // raw replies, which may repeat a device seen on several interfaces.
            var localDiscoveredItems = new ConcurrentBag<LocalDiscoveredItem>();
            var filteredDiscoveredItems = new ConcurrentBag<LocalDiscoveredItem>();
            // Only touched on the calling thread after all tasks have finished, so a plain HashSet
            // is enough here.
            var addedItems = new HashSet<string>();
            try
            {
                // This is an iterator, so each of the two foreach loops over it queries the
                // network adapters again rather than reusing one snapshot.
                var upInterfaces = GetCurrentUpInterfaces();
                var tasks = new List<Task>();
                // Every port taken in either phase is recorded here so that all of them can be
                // released together at the end.
                var usedPorts = new ConcurrentBag<int>();
                foreach (var upInterface in upInterfaces)
                {
                    // Create and start a task for each upInterface
                    tasks.Add(Task.Run(() =>
                    {
                        // Such an interface gets no socket and no port, so nothing needs releasing
                        // for it.
                        if (string.IsNullOrWhiteSpace(upInterface.InterfaceIPAddress) || string.IsNullOrWhiteSpace(upInterface.InterfaceIPMask))
                        {
                            logger.LogWarning($"Skipping interface {upInterface.InterfaceName} due to null or empty IP address or subnet mask.");
                        }
                        else
                        {
                            // Each task takes its own port from GetFreePort; the lock inside makes
                            // these distinct even though the tasks start together.
                            var udapLocalDiscoveryRequest = new LocalDiscoveryRequest
                            {
                                Timeout_S = discoverySetting.UdapTimeout_S,
                                ListeningInterfaceName = upInterface.InterfaceName,
                                ListeningInterfaceIPAddress = upInterface.InterfaceIPAddress,
                                ListeningPort = GetFreePort(11000)
                            };
                            // Keep track
                            usedPorts.Add(udapLocalDiscoveryRequest.ListeningPort);

                            // Call the discovery method
                            var udapLocalDiscoveryResponse = GetUdapDiscoveredItems(logger, udapLocalDiscoveryRequest);

                            // Add discovered items to the shared collection if any
                            if (udapLocalDiscoveryResponse.IsResponseReceived)
                            {
                                // A single reply with IsResponseReceived true can carry several
                                // items, one per device that answered within the timeout.
                                udapLocalDiscoveryResponse.LocalDiscoveredItems.ForEach(udapLocalDiscoveredItem =>
                                {
                                    localDiscoveredItems.Add(udapLocalDiscoveredItem);
                                });
                            }
                        }
                    }));
                }
                // Wait for all discovery tasks to finish
                Task.WaitAll(tasks.ToArray());
                // Second phase: a device that answered without an IP argument is asked again by
                // its MAC address on the interface that heard it.
                var tasksUdp = new List<Task>();
                foreach (var udapLocalDiscoveredItem in localDiscoveredItems)
                {
                    // The items are shared object references, so the assignments below change the
                    // same objects the third phase reads.
                    if (udapLocalDiscoveredItem.IPAddress == null)
                    {
                        tasksUdp.Add(Task.Run(() =>
                        {
                            var udapLocalDiscoveryRequest = new LocalDiscoveryRequest
                            {
                                Timeout_S = discoverySetting.UdapTimeout_S,
                                ListeningInterfaceName = udapLocalDiscoveredItem.ListeningInterfaceName,
                                ListeningInterfaceIPAddress = udapLocalDiscoveredItem.ListeningInterfaceIPAddress,
                                ListeningPort = GetFreePort(11000),
                                MACAddress = udapLocalDiscoveredItem.MACAddress
                            };
                            // Keep track
                            usedPorts.Add(udapLocalDiscoveryRequest.ListeningPort);
                            // GetIPAddress blocks until a matching reply or the socket timeout,
                            // which is why each MAC lookup runs on its own task.
                            var udapIPAddressFetchingResponse = GetIPAddress(logger, udapLocalDiscoveryRequest);
                            if (udapIPAddressFetchingResponse.IsResponseReceived)
                            {
                                udapLocalDiscoveredItem.IPAddress = udapIPAddressFetchingResponse.IPAddress;
                                udapLocalDiscoveredItem.IPGateway = udapIPAddressFetchingResponse.IPGateway;
                                udapLocalDiscoveredItem.IPMask = udapIPAddressFetchingResponse.IPMask;
                                udapLocalDiscoveredItem.IsDhcpEnabled = udapIPAddressFetchingResponse.IsDhcpEnabled;
                            }
                            else
                            {
                                 logger.LogWarning($"No IP address received for MAC {udapLocalDiscoveredItem.MACAddress}");
                            }
                        }));
                    }
                }
                // The first phase blocks with WaitAll while this phase awaits, so the method only
                // becomes asynchronous from here on.
                await Task.WhenAll(tasksUdp);
                // Third phase: the outer loop runs once per interface and the inner loop over all
                // items, so an item is compared with every interface.
                foreach (var upInterface in upInterfaces)
                {
                    var discoveryInterfaceThirdsegment = GetThirdSegment(upInterface.InterfaceIPAddress);
                    foreach (var udapLocalDiscoveredItem in localDiscoveredItems)
                    {
                        if (udapLocalDiscoveredItem.IPAddress != null)
                        {
                            var discoveredItemThirdsegment = GetThirdSegment(udapLocalDiscoveredItem.IPAddress);
                            // When several interfaces match, each match overwrites the last, so
                            // the last matching interface in enumeration order wins.
                            if (discoveryInterfaceThirdsegment == discoveredItemThirdsegment)
                            {
                                udapLocalDiscoveredItem.ListeningInterfaceIPAddress = upInterface.InterfaceIPAddress;
                                udapLocalDiscoveredItem.ListeningInterfaceName = upInterface.InterfaceName;
                            }
                            string key = udapLocalDiscoveredItem.IPAddress + "-" + udapLocalDiscoveredItem.MACAddress;
                            if (addedItems.Add(key))
                            {
                                filteredDiscoveredItems.Add(udapLocalDiscoveredItem);
                            }
                        }
                    }
                }
                // The ports are released only after every socket has been closed, so a port freed
                // here cannot still be bound.
                foreach (var usedPort in usedPorts)
                {
                    UnassignPort(usedPort);
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the method then falls through to return the
                // filtered results gathered so far.
                logger.LogError("Error during discovering local products, error: " + ex.Message);
            }
            return filteredDiscoveredItems.ToList();
        }

        private static string GetThirdSegment(string ipAddress)
        {
            var segments = ipAddress.Split('.');
            // Return an empty string if the IP address doesn't have exactly 4 segments
            if (segments.Length != 4)
            {
                return string.Empty;
            }
            return segments[2];
        }

        /// <summary>
        /// Yields one tuple per IPv4 unicast address, so an adapter with two IPv4 addresses appears
        /// twice and gets two discovery sockets.
        /// </summary>
        private static IEnumerable<(string InterfaceName, string InterfaceIPAddress, string InterfaceIPMask)> GetCurrentUpInterfaces()
        {
            var networInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (var interfaceItem in networInterfaces)
            {
                // Adapters that are down or have no IPv4 stack are skipped before their IP
                // properties are read.
                if (interfaceItem.OperationalStatus == OperationalStatus.Up
                    && interfaceItem.Supports(NetworkInterfaceComponent.IPv4))
                {
                    var interfaceProperties = interfaceItem.GetIPProperties();
                    if (interfaceProperties.GetIPv4Properties() != null)
                    {
                        var unicastIPAddressInformationCollection = interfaceProperties.UnicastAddresses;
                        foreach (var unicastIPAddressInformation in unicastIPAddressInformationCollection)
                        {
                            // Loopback adapters are normally skipped, but they are included when
                            // UdapDestinationAddress is a loopback address, so that discovery can
                            // run against a local responder.
                            if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork
                                && (interfaceItem.NetworkInterfaceType != NetworkInterfaceType.Loopback || IPAddress.IsLoopback(UdapDestinationAddress)))
                            {
                                yield return (interfaceItem.Name, unicastIPAddressInformation.Address.ToString(),
                                    unicastIPAddressInformation.IPv4Mask.ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Send an udap(3) get dicovered items request and get all the net devices infos 
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="udapDiscoveryRequest"></param>
        /// <returns></returns>
        public static LocalDiscoveryResponse GetUdapDiscoveredItems(ILogger logger, LocalDiscoveryRequest udapDiscoveryRequest)
        {
            // Starts as "no response"; the flag becomes true only when at least one reply decodes
            // into an item.
            LocalDiscoveryResponse result = new LocalDiscoveryResponse();
            result.IsResponseReceived = false;
            Socket serverUDPSocket = null;
            try
            {
                // The socket is bound to the same port that the frame below announces as its
                // source, so device replies arrive on this socket.
                serverUDPSocket = GetUdapBroadcastBindedSocket(udapDiscoveryRequest.ListeningInterfaceIPAddress,
                    udapDiscoveryRequest.ListeningInterfaceName, udapDiscoveryRequest.ListeningPort,
                    udapDiscoveryRequest.Timeout_S);
                // Builds the method-1 request; the frame is sent once and every reply received
                // within the timeout is collected.
                var buffer = GetMACDiscoveryFrame(logger, udapDiscoveryRequest.ListeningInterfaceIPAddress,
                    udapDiscoveryRequest.ListeningPort);
                try
                {
                    serverUDPSocket.SendTo(buffer, new IPEndPoint(UdapDestinationAddress, 17784));
                }
                catch (SocketException e)
                {
                    logger.LogError(e.ToString());
                }
                int received;
                // Receive buffer of 1501 bytes; a longer datagram is not read in full.
                byte[] receivedData = new byte[1501];
                // No success condition exits this loop; it always ends on the SocketException that
                // Receive throws when the receive timeout expires or the socket fails.
                while (serverUDPSocket != null)
                {
                    try
                    {
                        received = serverUDPSocket.Receive(receivedData);
                        if (received > 0)
                        {
                            byte[] receivedDatagram = new byte[received];
                            // Only the received bytes are passed on, so leftover bytes from an
                            // earlier, longer datagram in the shared buffer are not parsed.
                            Array.Copy(receivedData, receivedDatagram, received);
                            var udap = GetLocalDiscoveredItemFromUdapResponse(logger, udapDiscoveryRequest.ListeningInterfaceIPAddress,
                                udapDiscoveryRequest.ListeningInterfaceName, receivedDatagram);
                            if (udap != null)
                            {
                                result.IsResponseReceived = true;
                                result.LocalDiscoveredItems.Add(udap);
                            }
                        }
                    }
                    catch (SocketException err)
                    {
                        // 10060 and 110 are the codes the log message treats as a timeout; a
                        // timeout is the normal end of collection, so it is logged at debug level
                        // and other socket errors as errors.
                        if (err.ErrorCode == 10060 || err.ErrorCode == 110)
                        {
                            logger.LogDebug($"SocketException after discovery timeout, error: {err.Message} Error code : {err.ErrorCode}");
                        }
                        else
                        {
                            logger.LogError($"SocketException during discovery process, error: {err.Message} Error code : {err.ErrorCode}");
                        }
                        // Any socket error ends collection, and the items gathered up to then are
                        // still returned.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e.ToString());
            }
            finally
            {
                // Runs on every path, so the bound port is free again before the caller releases
                // it from AssignedPorts.
                if (serverUDPSocket != null)
                {
                    serverUDPSocket.Close();
                    serverUDPSocket.Dispose();
                    serverUDPSocket = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Send an ipaddress request and get back the sent ip address in case the productis on the same network
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="udapIPAddressFetchingRequest"></param>
        /// <returns></returns>
        public static UdapIPAddressFetchingResponse GetIPAddress(ILogger logger, LocalDiscoveryRequest udapIPAddressFetchingRequest)
        {
            // IsResponseReceived stays at its default unless a matching reply is found, and
            // IPAddress then stays unset.
            UdapIPAddressFetchingResponse result = new UdapIPAddressFetchingResponse();
            // The MAC is echoed so that the caller can log or match the response even when no
            // reply arrived.
            result.MACAddress = udapIPAddressFetchingRequest.MACAddress;
            Socket serverUDPSocket = null;
            try
            {
                serverUDPSocket = GetUdapBroadcastBindedSocket(udapIPAddressFetchingRequest.ListeningInterfaceIPAddress,
                     udapIPAddressFetchingRequest.ListeningInterfaceName, udapIPAddressFetchingRequest.ListeningPort,
                    udapIPAddressFetchingRequest.Timeout_S);
                var buffer = GetIPDiscoveryFrame(logger, udapIPAddressFetchingRequest.ListeningInterfaceIPAddress,
                    udapIPAddressFetchingRequest.ListeningPort, udapIPAddressFetchingRequest.MACAddress);
                try
                {
                    serverUDPSocket.SendTo(buffer, new IPEndPoint(UdapDestinationAddress, 17784));
                }
                catch (SocketException e)
                {
                    logger.LogError(e.ToString());
                }
                byte[] receivedData = new byte[1501];
                while (serverUDPSocket != null)
                {
                    try
                    {
                        // Unlike discovery, the whole 1501-byte buffer is passed to
                        // UdapEngine.setBytes, not a copy trimmed to the received length.
                        int received = serverUDPSocket.Receive(receivedData);
                        if (received > 0)
                        {
                            var udapEngine = new UdapEngine(logger);
                            udapEngine.setBytes(receivedData);
                            // Three filters in turn: the reply must be method 2, addressed to this
                            // interface or to the alternate address, and sent from the requested
                            // MAC. Anything else is ignored and the loop waits for the next
                            // datagram.
                            if (udapEngine.UcpDatagram.MethodeNumber == 2)
                            {
                                if (udapEngine.UdapDatagram.AdresseDestination == udapIPAddressFetchingRequest.ListeningInterfaceIPAddress ||
                                    udapEngine.UdapDatagram.AdresseDestination == EmergencyUpgrageProductUdapDistination)
                                {
                                    if (udapEngine.UdapDatagram.MACAdresseSource == udapIPAddressFetchingRequest.MACAddress)
                                    {
                                        var udapIPAddressFetchingResponse = GetUdapIPAddressFetchingResponseFromUdapArguements(udapEngine.UcpDatagram.Arguments);
                                        if (udapIPAddressFetchingResponse != null)
                                        {
                                            result.IPAddress = udapIPAddressFetchingResponse.IPAddress;
                                            result.IPGateway = udapIPAddressFetchingResponse.IPGateway;
                                            result.IPMask = udapIPAddressFetchingResponse.IPMask;
                                            result.IsDhcpEnabled = udapIPAddressFetchingResponse.IsDhcpEnabled;
                                            result.IsResponseReceived = true;
                                            // Stops at the first accepted reply; later replies for
                                            // the same MAC are not read.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (SocketException err)
                    {
                        // Unlike discovery, a timeout here means the device did not answer, so
                        // both branches log at error level.
                        if (err.ErrorCode == 10060 || err.ErrorCode == 110)
                        {
                            logger.LogError($"SocketException after fetching ip address timeout, error: {err.Message} Error code : {err.ErrorCode}");
                        }
                        else
                        {
                            logger.LogError($"SocketException during fetching ip addres, error: {err.Message} Error code : {err.ErrorCode}");
                        }
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogError(e.ToString());
            }
            finally
            {
                if (serverUDPSocket != null)
                {
                    serverUDPSocket.Close();
                    serverUDPSocket.Dispose();
                    serverUDPSocket = null;
                }
            }
            return result;
        }

        /// <summary>
        /// return a udap ip address fetching request frame
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="sourcrIPAddress"></param>
        /// <param name="listeningPort"></param>
        /// <param name="destinationMACAddress"></param>
        /// <returns></returns>
        public static byte[] GetIPDiscoveryFrame(ILogger logger, string sourcrIPAddress, int listeningPort, string destinationMACAddress)
        {
            var result = new UdapEngine(logger);
            // The destination is the device's MAC with port 0, so only that device should act on
            // the request even when it is sent as a broadcast.
            result.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.Ethernet, destinationMACAddress, 0, false);
            result.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            result.UdapDatagram.setSequenceNumber(0); //used in client server request
            result.UdapDatagram.setType(UdapDatagram.UDAP_TYPE_UCP);
            // Convert.ToByte(true) is 1; the same flag value is used by all three frame builders.
            result.UcpDatagram.Flags = Convert.ToByte(true);
            result.UcpDatagram.InterfaceClassNumber = 0x00010001;
            result.UcpDatagram.MethodeNumber = 2;
            return result.getBytes();
        }

        /// <summary>
        /// get the argument tlv and extract the udap ip fetching item
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static UdapIPAddressFetchingResponse GetUdapIPAddressFetchingResponseFromUdapArguements(List<UdapTlv> arguments)
        {
            if (arguments == null)
            {
                return null;
            }
            var result = new UdapIPAddressFetchingResponse();
            foreach (var item in arguments)
            {
                switch (item.Code)
                {
                    case 5:
                        {
                            IPAddress iP = new IPAddress(item.Data);
                            result.IPAddress = iP.ToString();
                            break;
                        }
                    case 7:
                        {
                            IPAddress iP = new IPAddress(item.Data);
                            result.IPGateway = iP.ToString();
                            break;
                        }
                    case 6:
                        {
                            IPAddress iP = new IPAddress(item.Data);
                            result.IPMask = iP.ToString();
                            break;
                        }
                    case 4:
                        {
                            result.IsDhcpEnabled = Convert.ToBoolean(item.Data[0]);
                            break;
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// return a udap product discovery frame 
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="sourcrIPAddress"></param>
        /// <param name="listeningPort"></param>
        /// <returns></returns>
        public static byte[] GetMACDiscoveryFrame(ILogger logger, string sourcrIPAddress, int listeningPort)
        {
            var result = new UdapEngine(logger);
            // The destination is RAW with an empty address and the last argument true, where the
            // method-2 frame uses an Ethernet MAC with false, so this request addresses every
            // device.
            result.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.RAW, "", 0, true);
            result.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            result.UdapDatagram.setSequenceNumber(0); //used in client server request
            result.UdapDatagram.setType(UdapDatagram.UDAP_TYPE_UCP);
            result.UcpDatagram.Flags = Convert.ToByte(true);
            result.UcpDatagram.InterfaceClassNumber = 0x00010001;
            // Method 1 marks a discovery request; GetLocalDiscoveredItemFromUdapResponse accepts
            // only replies with this method number.
            result.UcpDatagram.MethodeNumber = 1;
            return result.getBytes();
        }


        /// <summary>
        /// very network specific get the AsisLocalDiscoveredItem from the decoded dupap pdu
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="localInterfaceIPAddress"></param>
        /// <param name="localInterfaceName"></param>
        /// <param name="receivedData"></param>
        /// <returns></returns>
        public static LocalDiscoveredItem GetLocalDiscoveredItemFromUdapResponse(ILogger logger, string localInterfaceIPAddress, string localInterfaceName, byte[] receivedData)
        {
            LocalDiscoveredItem result = null;
            var udapEngine = new UdapEngine(logger);
            udapEngine.setBytes(receivedData);
            // Returns null unless the reply is method 1, addressed to this interface or the
            // alternate address, and has both a source MAC and a device name.
            if (udapEngine.UcpDatagram.MethodeNumber == 1)
            {
                if (udapEngine.UdapDatagram.AdresseDestination == localInterfaceIPAddress ||
                    udapEngine.UdapDatagram.AdresseDestination == EmergencyUpgrageProductUdapDistination)
                {
                    if (udapEngine.UdapDatagram.MACAdresseSource != "" &&
                        udapEngine.UcpDatagram.getDeviceName() != "")
                    {
                        result = new LocalDiscoveredItem();
                        // Id is the MAC with colons and spaces removed and lower-cased:
                        // "00:1A:2B:3C:4D:5E" becomes "001a2b3c4d5e".
                        result.Id = udapEngine.UdapDatagram.MACAdresseSource.Replace(":", "").Replace(" ", "").ToLower();
                        result.MACAddress = udapEngine.UdapDatagram.MACAdresseSource;
                        result.Description = udapEngine.UcpDatagram.getDeviceName();
                        // The Description set above comes from getDeviceName and is kept; the TLV
                        // description (code 2) parsed in the arguments is not copied over.
                        LocalDiscoveredItem udapLocalDiscoveredItemFromUdapArgs = GetLocalDiscoveredItemFromUdapArguements(udapEngine.UcpDatagram.Arguments);
                        if (udapLocalDiscoveredItemFromUdapArgs != null)
                        {
                            result.Code = udapLocalDiscoveredItemFromUdapArgs.Code;
                            result.SerialNumber = udapLocalDiscoveredItemFromUdapArgs.SerialNumber;
                            result.IPAddress = udapLocalDiscoveredItemFromUdapArgs.IPAddress;
                            result.IPGateway = udapLocalDiscoveredItemFromUdapArgs.IPGateway;
                            result.IPMask = udapLocalDiscoveredItemFromUdapArgs.IPMask;
                            result.IsDhcpEnabled = udapLocalDiscoveredItemFromUdapArgs.IsDhcpEnabled;
                            result.FirmwareId = udapLocalDiscoveredItemFromUdapArgs.FirmwareId;
                            result.FirmwareName = udapLocalDiscoveredItemFromUdapArgs.FirmwareName;
                            result.FirmwareVersion = udapLocalDiscoveredItemFromUdapArgs.FirmwareVersion;
                            result.FirmwareExtension = udapLocalDiscoveredItemFromUdapArgs.FirmwareExtension;
                            // The interface fields and BrokerPort are filled only inside this
                            // branch, so an item from a reply without arguments has them unset.
                            result.ListeningInterfaceIPAddress = localInterfaceIPAddress;
                            result.ListeningInterfaceName = localInterfaceName;
                            result.BrokerPort = BrokerPort;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// get the argument tlv and extract the udap discovery item
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static LocalDiscoveredItem GetLocalDiscoveredItemFromUdapArguements(List<UdapTlv> arguments)
        {
            if (arguments == null)
            {
                return null;
            }
            // Each known TLV code sets one field, and a later TLV with the same code overwrites an
            // earlier one; unknown codes are ignored.
            var result = new LocalDiscoveredItem();
            foreach (var item in arguments)
            {
                switch (item.Code)
                {
                    case 2:
                        {
                            result.Description = Encoding.UTF8.GetString(item.Data);
                            break;
                        }
                    case 3:
                        {
                            // The firmware fields are taken only when the parser finds a non-blank
                            // model, so a malformed type string leaves all four unset.
                            var deviceParser = new DeviceTypeNameParser();
                            deviceParser.SplitInfo(Encoding.UTF8.GetString(item.Data));
                            if (!string.IsNullOrEmpty(deviceParser.Model.Trim()))
                            {
                                result.FirmwareId = deviceParser.FirmwareId;
                                result.FirmwareName = deviceParser.Model;
                                result.FirmwareVersion = deviceParser.FirmwareVersion;
                                result.FirmwareExtension = deviceParser.Extension;
                            }
                            break;
                        }
                    case 5:
                        {
                            IPAddress iP = new IPAddress(item.Data);
                            result.IPAddress = iP.ToString();
                            break;
                        }
                    case 7:
                        {
                            IPAddress iP = new IPAddress(item.Data);
                            result.IPGateway = iP.ToString();
                            break;
                        }
                    case 6:
                        {
                            IPAddress iP = new IPAddress(item.Data);
                            result.IPMask = iP.ToString();
                            break;
                        }
                    case 4:
                        {
                            // Only the first byte counts: any non-zero value means DHCP is on.
                            result.IsDhcpEnabled = Convert.ToBoolean(item.Data[0]);
                            break;
                        }
                    case 9:
                        {
                            // Reversal changes the TLV's own array in place. On a little-endian
                            // host, big-endian data 00 07 becomes 07 00, so Code is 7, the low
                            // byte.
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(item.Data);
                            }
                            result.Code = Convert.ToInt32(item.Data[0]);
                            break;
                        }
                    case 76:
                        {
                            result.SerialNumber = Encoding.UTF8.GetString(item.Data);
                            break;
                        }
                    default:
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// get a udap broadcast binded socket
        /// </summary>
        /// <param name="interfaceIPAddress"></param>
        /// <param name="interfaceName"></param>
        /// <param name="port"></param>
        /// <param name="timeout_S"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static Socket GetUdapBroadcastBindedSocket(string interfaceIPAddress, string interfaceName, int port, int timeout_S)
        {
            try
            {
                // The caller must close and dispose the returned socket; every caller here does so
                // in a finally block.
                Socket udp_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // Broadcast option
                udp_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                // On Linux the socket is tied to the interface by name and bound to the wildcard
                // address. Elsewhere it is bound to the interface's own IP address, so that
                // broadcasts leave and replies arrive on that interface.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // The interface name is sent as its ASCII bytes, with no terminating zero byte
                    // added.
                    udp_socket.SetRawSocketOption(SOL_SOCKET, SO_BINDTODEVICE, Encoding.ASCII.GetBytes(interfaceName));
                    udp_socket.Bind(new IPEndPoint(IPAddress.Any, port));
                }
                else
                {
                    // IPAddress.Parse throws FormatException for an empty or invalid address, and
                    // that exception reaches the caller.
                    udp_socket.Bind(new IPEndPoint(IPAddress.Parse(interfaceIPAddress), port));
                }
                //set the socket timeout
                udp_socket.SendTimeout = timeout_S * 1000;
                // Seconds are converted to the milliseconds that Socket expects: 3 s becomes 3000.
                // A value of 0 means no timeout in .NET, so Receive would then wait without limit.
                udp_socket.ReceiveTimeout = timeout_S * 1000;
                return udp_socket;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// get a free port to be bind on for udap used as listening port
        /// </summary>
        /// <param name="startingPort"></param>
        /// <returns></returns>
        public static int GetFreePort(int startingPort)
        {
            lock (FreePortLock)
            {
                // Scans from startingPort up to, but not including, startingPort + 999: from 11000
                // that is 11000 to 11998, which is 999 candidates.
                int firstAvailablePort = startingPort;
                // A port is free only if no active TCP or UDP listener on the machine uses it and
                // it is not already in AssignedPorts.
                int lastAvailablePort = startingPort + 999;
                IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
                IPEndPoint[] activeTcpListeners = ipGlobalProperties.GetActiveTcpListeners();
                IPEndPoint[] activeUdpListeners = ipGlobalProperties.GetActiveUdpListeners();
                List<int> tcpPorts = activeTcpListeners.Select(p => p.Port).ToList();
                List<int> udpPorts = activeUdpListeners.Select(p => p.Port).ToList();
                List<int> activePorts = tcpPorts.Concat(udpPorts).ToList();
                // Stays 0 when every candidate is taken, and 0 is then recorded and returned like
                // any other port.
                int result = 0;
                for (int port = firstAvailablePort; port < lastAvailablePort; port++)
                {
                    // The active-listener snapshot is taken inside the lock, but another process
                    // can still open the port before the caller binds it.
                    if (!activePorts.Contains(port) && !AssignedPorts.Contains(port))
                    {
                        result = port;
                        break;
                    }
                }
                // The port is reserved before the lock is released, so a parallel caller sees it
                // in AssignedPorts and moves on to the next port.
                AssignedPorts.Add(result);
                return result;
            }
        }

        public static void UnassignPort(int unusedPort)
        {
            lock (FreePortLock)
            {
                // List.Remove removes only the first occurrence, and does nothing if the port is
                // absent.
                AssignedPorts.Remove(unusedPort);
            }
        }

        /// <summary>
        /// Used to set the product ip address
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="udapIPAddressUpdateRequest"></param>
        public static UdapIPAddressUpdateResponse SendSetIPAddressRequest(ILogger logger, UdapIPAddressUpdateRequest udapIPAddressUpdateRequest)
        {
            UdapIPAddressUpdateResponse udapSetIPAddressResponse = new UdapIPAddressUpdateResponse();
            Socket serverUDPSocket = null;
            try
            {
                serverUDPSocket = GetUdapBroadcastBindedSocket(udapIPAddressUpdateRequest.InterfaceIPAddress,
                    udapIPAddressUpdateRequest.InterfaceName, udapIPAddressUpdateRequest.ListeningPort,
                    udapIPAddressUpdateRequest.Timeout_S);
                var buffer = GetIPUpdateFrame(logger, udapIPAddressUpdateRequest.InterfaceIPAddress,
                    udapIPAddressUpdateRequest.ListeningPort, udapIPAddressUpdateRequest.MACAddress);
                // The address block and the credential TLVs are appended after the serialized
                // frame, so they must come after getBytes.
                AddIPAddressRequestToUdapArguments(ref buffer, udapIPAddressUpdateRequest);
                try
                {
                    int sent = serverUDPSocket.SendTo(buffer, new IPEndPoint(UdapDestinationAddress, 17784));
                    logger.LogDebug($"Send update request : bytes number {sent} at {DateTime.Now.ToString()}");
                }
                catch (SocketException se)
                {
                    logger.LogError(se.ToString());
                }
                byte[] receivedData = new byte[1501];
                while (serverUDPSocket != null)
                {
                    // This loop has no inner catch, so a receive timeout throws straight to the
                    // SocketException handler below and ends the wait.
                    int received = serverUDPSocket.Receive(receivedData);
                    if (received > 0)
                    {
                        var udapEngine = new UdapEngine(logger);
                        udapEngine.setBytes(receivedData);
                        // All three must match: method 3, addressed to the request's interface IP,
                        // and sent from the target MAC; the alternate destination address is not
                        // accepted here.
                        if (udapEngine.UcpDatagram.MethodeNumber == 3 &&
                                udapEngine.UdapDatagram.AdresseDestination == udapIPAddressUpdateRequest.InterfaceIPAddress &&
                                udapEngine.UdapDatagram.MACAdresseSource == udapIPAddressUpdateRequest.MACAddress)
                        {
                            var udapSetIPAddressResponseFromUdapArguements = GetUdapIPAddressUpdateResponseFromUdapArguements(udapEngine.UcpDatagram.Arguments);
                            if (udapSetIPAddressResponseFromUdapArguements != null)
                            {
                                udapSetIPAddressResponse.ErrorCode = udapSetIPAddressResponseFromUdapArguements.ErrorCode;
                                udapSetIPAddressResponse.HashCode = udapSetIPAddressResponseFromUdapArguements.HashCode;
                                
                            }
                            // Either branch ends the loop after the first matching reply.
                            if (!udapIPAddressUpdateRequest.IsProductInEmergencyUpgrade)
                            {
                                break;
                            }
                            else
                            {
                                // The device should not answer because it is still in the emergency mode so it could not successfully decode the update request.
                                // The response payload is uselless so put in the response as success
                                udapSetIPAddressResponse.ErrorCode = 0;
                                break;
                            }
                        }
                    }
                }

            }
            catch (SocketException err)
            {
                // A timeout lands here too; the response then keeps its default ErrorCode and
                // HashCode.
                logger.LogError($"SocketException during updating ip address, error: {err.Message} Error code : {err.ErrorCode} at {DateTime.Now.ToString()}");
            }
            catch (Exception e)
            {
                logger.LogError(e.ToString());
            }
            finally
            {
                if (serverUDPSocket != null)
                {
                    serverUDPSocket.Close();
                    serverUDPSocket.Dispose();
                    serverUDPSocket = null;
                }
            }
            return udapSetIPAddressResponse;
        }

        /// <summary>
        /// return a udap ip address updating request frame
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="sourcrIPAddress"></param>
        /// <param name="listeningPort"></param>
        /// <param name="productMACAddress"></param>
        /// <returns></returns>
        public static byte[] GetIPUpdateFrame(ILogger logger, string sourcrIPAddress, int listeningPort, string productMACAddress)
        {
            var result = new UdapEngine(logger);
            // Unlike the method-2 frame, the MAC destination here carries port 17784 instead of 0.
            result.UdapDatagram.setDestinationAddress(UdapDatagram.AdrEncoding.Ethernet, productMACAddress, 17784, false);
            result.UdapDatagram.setSourceAddress(UdapDatagram.AdrEncoding.UDP, sourcrIPAddress, Convert.ToUInt16(listeningPort));
            result.UdapDatagram.setSequenceNumber(0); //used in client server request
            result.UdapDatagram.setType(UdapDatagram.UDAP_TYPE_UCP);
            result.UcpDatagram.Flags = Convert.ToByte(true);
            result.UcpDatagram.InterfaceClassNumber = 0x00010001;
            // Method 3 marks an address update; SendSetIPAddressRequest accepts only replies with
            // this method number.
            result.UcpDatagram.MethodeNumber = 3;

            return result.getBytes();
        }

        /// <summary>
        /// get the argument tlv and extract the udap setip address 
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public static UdapIPAddressUpdateResponse GetUdapIPAddressUpdateResponseFromUdapArguements(List<UdapTlv> arguments)
        {
            if (arguments == null)
            {
                return null;
            }
            var result = new UdapIPAddressUpdateResponse();
            foreach (var item in arguments)
            {
                switch (item.Code)
                {
                    case 11:
                        {
                            // Only the first byte of the TLV is read as the error code.
                            result.ErrorCode = Convert.ToInt32(item.Data[0]);
                            break;
                        }
                    case 12:
                        {
                            // The hash code is kept as the TLV's own byte array.
                            result.HashCode = item.Data;
                            break;
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// Add IP address update request to the udap frame the udap standard request with ip address update item
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="udapIPAddressRequest"></param>

        public static void AddIPAddressRequestToUdapArguments(ref byte[] buffer, UdapIPAddressUpdateRequest udapIPAddressRequest)
        {
            // Layout appended to the frame: 4 bytes new IP, 4 bytes mask, 4 bytes gateway, 1 DHCP
            // byte, then a username TLV (code 13) and, when a username is given, a password TLV
            // (code 14).
            var startingIndex = buffer.Length;
            // Thirteen bytes hold the three IPv4 addresses plus the DHCP flag byte.
            Array.Resize(ref buffer, buffer.Length + 13);

            int j;
            byte[] ipbyte = udapIPAddressRequest.NewIPAddress.GetAddressBytes();
            for (j = 0; j <= 3; j++)
            {
                buffer[startingIndex] = ipbyte[j];
                startingIndex++;
            }

            ipbyte = udapIPAddressRequest.IPMask.GetAddressBytes();
            for (j = 0; j <= 3; j++)
            {
                buffer[startingIndex] = ipbyte[j];
                startingIndex++;
            }

            ipbyte = udapIPAddressRequest.IPGateway.GetAddressBytes();
            for (j = 0; j <= 3; j++)
            {
                buffer[startingIndex] = ipbyte[j];
                startingIndex++;
            }
            // DHCP is a single byte, 1 or 0.
            if (udapIPAddressRequest.IsDhcpEnabled)
            {
                buffer[startingIndex] = 0x01;
            }
            else
            {
                buffer[startingIndex] = 0x00;
            }
            startingIndex++;

            //username
            if (!string.IsNullOrEmpty(udapIPAddressRequest.UserName))
            {
                // Two bytes are added for the TLV code and length; the value bytes are added by
                // the resize further down.
                Array.Resize(ref buffer, buffer.Length + 2);
                buffer[startingIndex] = Convert.ToByte(13);
                startingIndex++;
                // The length byte and the copy loop both use the string's character count;
                // Convert.ToByte throws OverflowException for a name longer than 255 characters.
                buffer[startingIndex] = Convert.ToByte(udapIPAddressRequest.UserName.Length);
                startingIndex++;
                if (Convert.ToBoolean(udapIPAddressRequest.UserName.Length))
                {
                    // Grows the buffer to exactly the end of the name, computed from the current
                    // write position.
                    Array.Resize(ref buffer, startingIndex + udapIPAddressRequest.UserName.Length);
                    byte[] bName = new byte[udapIPAddressRequest.UserName.Length];
                    bName = Encoding.UTF8.GetBytes(udapIPAddressRequest.UserName);
                    for (j = 0; j <= udapIPAddressRequest.UserName.Length - 1; j++)
                    {
                        buffer[startingIndex] = bName[j];
                        startingIndex++;
                    }
                }
            }
            else
            {
                // With no username an empty code-13 TLV (13, 0) is still written, and no password
                // TLV follows.
                Array.Resize(ref buffer, startingIndex + 2);
                buffer[startingIndex] = Convert.ToByte(13);
                startingIndex++;
                buffer[startingIndex] = Convert.ToByte(0x00);
                startingIndex++;
            }

            //password or magic number
            if (!string.IsNullOrEmpty(udapIPAddressRequest.UserName))
            {
                // A null password with a username present gives an empty code-14 TLV (14, 0).
                if (udapIPAddressRequest.Password != null)
                {
                    byte[] bPassword = Encoding.UTF8.GetBytes(udapIPAddressRequest.Password ?? "");
                    if (udapIPAddressRequest.HashCode != null)
                    {
                        // The input to MD5 is the UTF-8 password bytes followed by the HashCode
                        // bytes: password "ab" with hash code 01 02 hashes the four bytes 61 62 01
                        // 02.
                        byte[] password = new byte[bPassword.Length + udapIPAddressRequest.HashCode.Length];
                        for (j = 0; j <= bPassword.Length - 1; j++)
                        {
                            password[j] = bPassword[j];
                        }
                        for (j = 0; j <= udapIPAddressRequest.HashCode.Length - 1; j++)
                        {
                            password[bPassword.Length + j] = udapIPAddressRequest.HashCode[j];
                        }

                        // MD5 always gives 16 bytes, so this TLV is 14, 16, then the digest, 18
                        // bytes in all.
                        MD5CryptoServiceProvider md5Csp = new MD5CryptoServiceProvider();

                        byte[] md5Hash = md5Csp.ComputeHash(password);
                        Array.Resize(ref buffer, startingIndex + 2);
                        buffer[startingIndex] = Convert.ToByte(14);
                        startingIndex++;
                        buffer[startingIndex] = Convert.ToByte(md5Hash.Length);
                        startingIndex++;
                        if (Convert.ToBoolean(md5Hash.Length))
                        {
                            Array.Resize(ref buffer, startingIndex + md5Hash.Length);
                            for (j = 0; j <= md5Hash.Length - 1; j++)
                            {
                                buffer[startingIndex] = md5Hash[j];
                                startingIndex++;
                            }
                        }
                    }
                    else
                    {
                        // Without a hash code the password is sent as its plain UTF-8 bytes, with
                        // the length byte taken from the character count.
                        Array.Resize(ref buffer, startingIndex + 2);
                        buffer[startingIndex] = Convert.ToByte(14);
                        startingIndex++;
                        buffer[startingIndex] = Convert.ToByte(udapIPAddressRequest.Password.Length);
                        startingIndex++;
                        if (Convert.ToBoolean(udapIPAddressRequest.Password.Length))
                        {
                            Array.Resize(ref buffer, startingIndex + udapIPAddressRequest.Password.Length);
                            for (j = 0; j <= udapIPAddressRequest.Password.Length - 1; j++)
                            {
                                buffer[startingIndex] = bPassword[j];
                                startingIndex++;
                            }
                        }
                    }
                }
                else
                {
                    // Writes an empty code-14 TLV when a username is present but the password is
                    // null.
                    Array.Resize(ref buffer, startingIndex + 2);
                    buffer[startingIndex] = Convert.ToByte(14);
                    startingIndex++;
                    buffer[startingIndex] = Convert.ToByte(0x00);
                    startingIndex++;
                }
            }
        }
    }
}
