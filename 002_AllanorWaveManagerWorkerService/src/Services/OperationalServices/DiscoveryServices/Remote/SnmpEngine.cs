/*
 * Reads and writes SNMP variables on a remote device through SharpSnmpLib, with every setting
 * taken from an SnmpRequestSetting. GetMultiple first connects a UDP socket only to learn which
 * local interface address routes to the device, then sends a synchronous Get.
 * CheckConfigurationStatus reads one OID and parses it as an integer status, and
 * SendVariablesViaSnmp sends an asynchronous Set. For v1/v2c each method sends the community
 * directly. For v3 each runs an engine discovery, sends the request built on that report, and
 * resends once if the agent answers with a not-in-time-window report. Most failures are logged to
 * the console and turned into an empty list, -1 or an ErrorMessage.
 */
using Microsoft.Extensions.Configuration;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using Microsoft.Win32;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices.Remote
{
    public class SnmpEngine
    {
        public const string OID_MAC_ADDRESS = "1.3.6.1.2.1.2.2.1.6.2";
        public const string OID_SERIAL_ID = "1.3.6.1.4.1.28097.2.2.0"; 
        public const string OID_CODE = "1.3.6.1.4.1.28097.3.0";
        public const string OID_SERIAL_NUMBER = "1.3.6.1.4.1.28097.12.0";
        public const string OID_SYSDESCR = "1.3.6.1.2.1.1.1.0"; 

        /// <summary>
        /// These status values are plain ints copied from CONFIG_APPLY and CONFIG_SAVE, the same
        /// type that CheckConfigurationStatus returns.
        /// </summary>
        public const string OID_ADMIN_SAVE = "1.3.6.1.4.1.28097.1.2.5.0";
        public const string OID_ADMIN_APPLY = "1.3.6.1.4.1.28097.1.2.6.0";
        public static int DisabledStatusValue = (int)CONFIG_APPLY.Disable;
        public static int EnabledStatusValue = (int)CONFIG_APPLY.Enable;
        public static int HasPendingForApplyConfigurationStatusValue = (int)CONFIG_APPLY.ApplyRequired;
        public static int SaveEnableStatusValue = (int)CONFIG_SAVE.Save;


        public const string OID_CLOUD_CHECK = "1.3.6.1.4.1.28097.10.14.1.0";
        public const string OID_CLOUD_TYPE = "1.3.6.1.4.1.28097.10.14.2.0";
        public const string OID_CLOUD_CLIENT_ID = "1.3.6.1.4.1.28097.10.14.3.1.0";
        public const string OID_CLOUD_SERVER_IPV4 = "1.3.6.1.4.1.28097.10.14.3.2.0";
        public const string OID_CLOUD_SERVER_PORT = "1.3.6.1.4.1.28097.10.14.3.3.0";

        public const string OID_G_ADDR_MODE = "1.3.6.1.4.1.28097.1.5.1.0";
        public const string OID_G_IP_ADDRESS = "1.3.6.1.4.1.28097.1.5.2.0";
        public const string OID_G_SUBNET_MASK = "1.3.6.1.4.1.28097.1.5.3.0";
        public const string OID_G_GATEWAY = "1.3.6.1.4.1.28097.1.5.4.0";

        public const string OID_N_MAC_ADDRESS = "1.3.6.1.4.1.28097.2.1.0";
        public const string OID_N_ADDR_MODE = "1.3.6.1.4.1.28097.8.1.1.1.3.3.108.97.110";
        public const string OID_N_IP_ADDRESS = "1.3.6.1.4.1.28097.8.1.1.1.4.3.108.97.110";
        public const string OID_N_SUBNET_MASK = "1.3.6.1.4.1.28097.8.1.1.1.5.3.108.97.110";
        public const string OID_N_GATEWAY = "1.3.6.1.4.1.28097.8.1.1.1.9.3.108.97.110";

        /// <summary>
        /// Gets all requestVariables from ipAddress in one Get request. Through interfaceIPAddress
        /// it also reports the local address the OS would send from. Every return path yields a
        /// list, and that list is empty on no route, a missing v3 user name, an unusable report or
        /// any caught exception. interfaceIPAddress stays null when no route is found, but it keeps
        /// its value if a later step fails.
        /// </summary>
        public static List<Variable>? GetMultiple(
             IPAddress ipAddress,
            List<Variable> requestVariables,
            SnmpRequestSetting snmpRequestSetting,
            out string interfaceIPAddress)
        {
            // The out parameter has to be assigned before anything can throw, so that every exit,
            // including the catch blocks, leaves it set.
            interfaceIPAddress = null;
            try
            {
                    // The same endpoint is used for the route probe and for every SNMP message
                    // below.
                    var receiver = new IPEndPoint(ipAddress, snmpRequestSetting.Port);
                    // Connecting a UDP socket sends no packet. It only makes the OS pick a route,
                    // so LocalEndPoint shows the source address. The socket is IPv4 only, so an
                    // IPv6 ipAddress fails here and ends in the catch blocks.
                    using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        socket.Connect(receiver);

                        // Obtenir l'adresse IP de l'interface réseau utilisée pour envoyer le message
                        var localEndPoint = socket.LocalEndPoint as IPEndPoint;
                        if (localEndPoint != null && !IPAddress.IsLoopback(localEndPoint.Address) && !(localEndPoint.Address.Equals(IPAddress.Any)))
                        {
                            interfaceIPAddress = localEndPoint.Address.ToString();
                        }
                        else
                        {
                            Console.WriteLine("No route to connect to destination");
                            return new List<Variable>();
                        }
                    }                    
                    // For v1/v2c the community string is the only credential. A timeout or any
                    // other failure in Messenger.Get lands in the catch blocks and yields an empty
                    // list.
                    if (snmpRequestSetting.VersionCode != VersionCode.V3)
                    {
                        return Messenger.Get(snmpRequestSetting.VersionCode, receiver, new OctetString(snmpRequestSetting.Community), requestVariables, snmpRequestSetting.Timeout_ms).ToList();
                    }

                    // v3 cannot run without a user name, so the method returns an empty list
                    // without sending anything.
                    if(string.IsNullOrEmpty(snmpRequestSetting.SecurityName))
                    {
                        Console.WriteLine("Username need to be specified for v3.");
                        return new List<Variable>();
                    }

                    // Discovery asks the agent for its engine ID, boots and time. The returned
                    // report is what lets the next message be built for that agent, and it waits
                    // up to Timeout_ms.
                    Discovery discovery = Messenger.GetNextDiscovery(SnmpType.GetRequestPdu);
                    ReportMessage report = discovery.GetResponse(snmpRequestSetting.Timeout_ms, receiver);

                    // prepare get request
                    ISnmpMessage request = new GetRequestMessage(
                        VersionCode.V3,
                        Messenger.NextMessageId,
                        Messenger.NextRequestId,
                        new OctetString(snmpRequestSetting.SecurityName),
                        new OctetString(string.Empty),
                        requestVariables,
                        snmpRequestSetting.PrivacyProvider,
                        Messenger.MaxMessageSize,
                        report);

                    // make request
                    var reply = request.GetResponse(snmpRequestSetting.Timeout_ms, receiver);

                    // deal with reports
                    if (reply is ReportMessage message)
                    {
                        // A report with no variables cannot be classified, so it is treated as a
                        // failure.
                        if (message.Pdu().Variables.Count == 0)
                        {
                            Console.WriteLine("wrong report message received");
                            return new List<Variable>();
                        }

                        // keep REPORT message contents but set flags for a second request message
                        // remove authentification and privacy information (workaround for use with Net-SNMP)
                        var update = message.Pdu().Variables[0].Id;
                        // Only a not-in-time-window report is retried. Any other report, for
                        // example an unknown user, is turned into text by GetErrorMessage, logged,
                        // and ends in an empty list.
                        if (!update.Equals(Messenger.NotInTimeWindow))
                        {
                            var error = Messenger.GetErrorMessage(update);
                            Console.WriteLine(error);
                            return new List<Variable>();
                        }

                        // The request is rebuilt on the agent's report so that it carries the time
                        // values the agent just sent, and it is resent once. Whatever that second
                        // reply holds goes straight to the return below.
                        request = new GetRequestMessage(
                            VersionCode.V3,
                            Messenger.NextMessageId,
                            Messenger.NextRequestId,
                            new OctetString(snmpRequestSetting.SecurityName),
                            new OctetString(string.Empty),
                            requestVariables,
                            snmpRequestSetting.PrivacyProvider,
                            Messenger.MaxMessageSize,
                            reply);

                        // get response to a second request message
                        reply = request.GetResponse(snmpRequestSetting.Timeout_ms, receiver);
                    }
                    else if (reply.Pdu().ErrorStatus.ToInt32() != 0)
                    {
                        // The ErrorException thrown here is caught by the general catch below, so
                        // the caller still receives an empty list and not an exception.
                        throw ErrorException.Create($"error ${reply.Pdu().ErrorStatus}", receiver.Address, reply);
                    }
                    return reply.Pdu().Variables.ToList();
            }
            catch (SnmpException e)
            {
                // The three catches behave the same way: each logs and returns an empty list. A
                // caller therefore cannot tell a failure from an agent that returned no variables.
                Console.WriteLine((e));
                return new List<Variable>();
            }
            catch (SocketException e)
            {
                Console.WriteLine((e));
                return new List<Variable>();
            }
            catch (Exception e)
            {
                Console.WriteLine((e));
                return new List<Variable>();
            }
        }

        /// <summary>
        /// Reads a single OID and returns its value parsed as an int. For example, data that prints
        /// as 3 returns 3, which is CONFIG_APPLY.ApplyRequired. It returns -1 on a missing v3 user
        /// name, a bad report, an ErrorException or a TaskCanceledException. An empty reply,
        /// unparsable data and any other exception are rethrown to the caller.
        /// </summary>
        public static async Task<int> CheckConfigurationStatus(
            SnmpRequestSetting snmpRequestSetting,
            IPEndPoint receiver,
            OctetString messageIdentifier,
            ObjectIdentifier oid)
        {
            try
            {
                // The one-second token is passed only to the v1/v2c GetAsync call. The v3 branch
                // uses the synchronous calls, which are bounded by Timeout_ms instead.
                using (var cancellationTokenSource = new CancellationTokenSource(1000)) // Timeout après 1 seconde
                {
                    CancellationToken cancellationToken = cancellationTokenSource.Token;

                    if (snmpRequestSetting.VersionCode != VersionCode.V3)
                    {
                        // messageIdentifier is passed in the community position, so it must hold
                        // the community string. snmpRequestSetting.Community is not read here.
                        var responses = await Messenger.GetAsync(
                            snmpRequestSetting.VersionCode,
                            receiver,
                            messageIdentifier,
                            new List<Variable> { new Variable(oid) },
                            cancellationToken);

                        // Only the first variable of the response is used. Any other variables are
                        // ignored.
                        if (responses.Count > 0)
                        {
                            // int.Parse needs the data to print as a plain number. Any other data
                            // throws a FormatException, which the general catch rethrows.
                            int configurationStatus = int.Parse(responses[0].Data.ToString());

                            return configurationStatus;
                        }
                        else
                        {
                            // This exception is caught by the general catch and rethrown, so an
                            // empty reply reaches the caller as an exception and not as -1.
                            throw new Exception("No response received for the SNMP Get request");
                        }
                    }
                    else
                    {
                        // v3 needs a user name, so the method returns -1 before any network
                        // traffic.
                        if (string.IsNullOrEmpty(snmpRequestSetting.SecurityName))
                        {
                            Console.WriteLine("User name need to be specified for v3.");
                            return -1;
                        }

                        // Synchronous engine discovery, bounded by Timeout_ms rather than by the
                        // one-second token.
                        Discovery discovery = Messenger.GetNextDiscovery(SnmpType.GetRequestPdu);
                        ReportMessage report = discovery.GetResponse(snmpRequestSetting.Timeout_ms, receiver);

                        // prepare get request
                        ISnmpMessage request = new GetRequestMessage(
                            VersionCode.V3,
                            Messenger.NextMessageId,
                            Messenger.NextRequestId,
                            new OctetString(snmpRequestSetting.SecurityName),
                            new OctetString(string.Empty),
                            new List<Variable> { new Variable(oid) },
                            snmpRequestSetting.PrivacyProvider,
                            Messenger.MaxMessageSize,
                            report);

                        // make request
                        var reply = request.GetResponse(snmpRequestSetting.Timeout_ms, receiver);

                        // deal with reports
                        if (reply is ReportMessage message)
                        {
                            if (message.Pdu().Variables.Count == 0)
                            {
                                Console.WriteLine("wrong report message received");
                                return -1;
                            }

                            // keep REPORT message contents but set flags for a second request message
                            // remove authentification and privacy information (workaround for use with Net-SNMP)
                            var update = message.Pdu().Variables[0].Id;
                            // Only a time-window report is retried. Any other report is logged and
                            // returns -1.
                            if (!update.Equals(Messenger.NotInTimeWindow))
                            {
                                var error = Messenger.GetErrorMessage(update);
                                Console.WriteLine(error);
                                return -1;
                            }

                            // The request is resent once, built on the agent's report so that its
                            // time values match the agent's.
                            request = new GetRequestMessage(
                                VersionCode.V3,
                                Messenger.NextMessageId,
                                Messenger.NextRequestId,
                                new OctetString(snmpRequestSetting.SecurityName),
                                new OctetString(string.Empty),
                                new List<Variable> { new Variable(oid) },
                                snmpRequestSetting.PrivacyProvider,
                                Messenger.MaxMessageSize,
                                reply);

                            // get response to a second request message
                            reply = request.GetResponse(snmpRequestSetting.Timeout_ms, receiver);
                        }
                        else if (reply.Pdu().ErrorStatus.ToInt32() != 0)
                        {
                            // This ErrorException is caught below and becomes -1.
                            throw ErrorException.Create($"error ${reply.Pdu().ErrorStatus}", receiver.Address, reply);
                        }

                        // The status is read from the first variable of the final reply, whether
                        // that reply came from the first request or the retry.
                        if (reply.Pdu().Variables.Count > 0)
                        {
                            int configurationStatus = int.Parse(reply.Pdu().Variables[0].Data.ToString());

                            return configurationStatus;
                        }
                        else
                        {
                            throw new Exception("No response received for the SNMP Get request");
                        }
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                // Cancellation of the v1/v2c request by the one-second token ends here as -1.
                Console.WriteLine("La requête SNMP a été annulée : " + ex.Message);
                return -1;
            }
            catch (ErrorException ex)
            {
                Console.WriteLine("SNMP Error: " + ex.Message);
                return -1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Une erreur s'est produite lors de la vérification de l'état de la configuration : " + ex.Message);
                // Other failures are logged and rethrown with their stack intact, so a caller must
                // handle exceptions as well as -1.
                throw;
            }
        }

        /// <summary>
        /// Writes requestVariables to the device with a Set and always returns an SnmpResponse
        /// instead of throwing. An empty ErrorMessage means success, and in that case Variables
        /// holds what the agent echoed back. Any failure fills ErrorMessage and leaves Variables
        /// empty.
        /// </summary>
        public static async Task<SnmpResponse> SendVariablesViaSnmp(
            SnmpRequestSetting snmpRequestSetting,
            IPEndPoint receiver,
            OctetString messageIdentifier,
            List<Variable> requestVariables)
        {
            // The response is created before the try block so that every catch block can fill in
            // ErrorMessage and return it.
            SnmpResponse snmpResponse = new SnmpResponse();

            try
            {

                // This source is cancelled after Timeout_ms, which bounds the whole set exchange.
                var cancellationTokenSource = new CancellationTokenSource(snmpRequestSetting.Timeout_ms);
                CancellationToken cancellationToken = cancellationTokenSource.Token;

                Console.WriteLine($"Sending SNMP SET request to {receiver} with variables:");

                // For v1/v2c, messageIdentifier is sent as the community. Whichever exception a
                // timeout raises, one of the catches below turns it into ErrorMessage.
                if (snmpRequestSetting.VersionCode != VersionCode.V3)
                {
                    IList<Variable> response = await Messenger.SetAsync(
                         snmpRequestSetting.VersionCode,
                        receiver,
                        messageIdentifier,
                        requestVariables,
                        cancellationToken);

                    Console.WriteLine("SNMP SET request sent successfully. Response:");

                    // The variables the agent returned are copied into a new list on the response.
                    snmpResponse.Variables = response.ToList();

                    return snmpResponse;
                }
                else
                {
                    // Without a user name a v3 Set cannot be built. The method reports this
                    // through ErrorMessage without sending anything.
                    if (string.IsNullOrEmpty(snmpRequestSetting.SecurityName))
                    {
                        Console.WriteLine("User name need to be specified for v3.");
                        snmpResponse.ErrorMessage = "User name need to be specified for v3";
                        return snmpResponse;
                    }

                    // Discovery is done for a SetRequestPdu and waits synchronously for up to
                    // Timeout_ms.
                    Discovery discovery = Messenger.GetNextDiscovery(SnmpType.SetRequestPdu);
                    ReportMessage report = discovery.GetResponse(snmpRequestSetting.Timeout_ms, receiver);

                    // prepare set request
                    ISnmpMessage request = new SetRequestMessage(
                        VersionCode.V3,
                        Messenger.NextMessageId,
                        Messenger.NextRequestId,
                        new OctetString(snmpRequestSetting.SecurityName),
                        new OctetString(string.Empty),
                        requestVariables,
                        snmpRequestSetting.PrivacyProvider,
                        Messenger.MaxMessageSize,
                        report);

                    // make request; the timeout restarts here so the discovery step does not use up the SET's time
                    cancellationTokenSource.CancelAfter(snmpRequestSetting.Timeout_ms);
                    var reply = await request.GetResponseAsync(receiver, cancellationToken);

                    // deal with reports
                    if (reply is ReportMessage message)
                    {
                        // A report with no variables cannot be classified, so it is returned as an
                        // error.
                        if (message.Pdu().Variables.Count == 0)
                        {
                            Console.WriteLine("wrong report message received");
                            snmpResponse.ErrorMessage = "Wrong report message received";
                            return snmpResponse;
                        }

                        // keep REPORT message contents but set flags for a second request message
                        // remove authentification and privacy information (workaround for use with Net-SNMP)
                        var update = message.Pdu().Variables[0].Id;
                        // Only a not-in-time-window report is retried. Any other report becomes
                        // ErrorMessage through GetErrorMessage.
                        if (!update.Equals(Messenger.NotInTimeWindow))
                        {
                            string error = Messenger.GetErrorMessage(update);
                            Console.WriteLine(error);
                            snmpResponse.ErrorMessage = error;
                            return snmpResponse;
                        }

                        // The Set is rebuilt on the agent's report and sent a second time, and
                        // there is no further retry.
                        request = new SetRequestMessage(
                            VersionCode.V3,
                            Messenger.NextMessageId,
                            Messenger.NextRequestId,
                            new OctetString(snmpRequestSetting.SecurityName),
                            new OctetString(string.Empty),
                            requestVariables,
                            snmpRequestSetting.PrivacyProvider,
                            Messenger.MaxMessageSize,
                            reply);

                        // get response to a second request message
                        cancellationTokenSource.CancelAfter(snmpRequestSetting.Timeout_ms);
                        reply = await request.GetResponseAsync(receiver, cancellationToken);

                        // If the retry also returns a report, its first variable is turned into a
                        // message. A report with no variables falls back to a fixed text.
                        if (reply is ReportMessage)
                        {
                            snmpResponse.ErrorMessage = reply.Pdu().Variables.Count > 0
                                ? Messenger.GetErrorMessage(reply.Pdu().Variables[0].Id)
                                : "Wrong report message received";
                            Console.WriteLine(snmpResponse.ErrorMessage);
                            return snmpResponse;
                        }
                    }
                    // This check applies both to the first reply and to the retried one. A status
                    // of 0 means no error. Any other value is cast to ErrorCode, so the message
                    // shows the enum name instead of the bare number.
                    if (reply.Pdu().ErrorStatus.ToInt32() != 0)
                    {
                        ErrorCode errorCode = (ErrorCode)reply.Pdu().ErrorStatus.ToInt32();

                        Console.WriteLine($"SNMP Error: {errorCode}");
                        snmpResponse.ErrorMessage = $"SNMP Error: {errorCode}";
                        return snmpResponse;
                    }

                    Console.WriteLine("SNMP SET request sent successfully. Response:");

                    // On success the agent's reply variables are returned with ErrorMessage left
                    // empty.
                    snmpResponse.Variables = reply.Pdu().Variables.ToList();

                    return snmpResponse;
                }
            }
            catch (TaskCanceledException ex)
            {
                // Cancellation by the token ends here, and its message is stored in ErrorMessage.
                Console.WriteLine("La requête SNMP a été annulée : " + ex.Message);
                snmpResponse.ErrorMessage = ex.Message;
                return snmpResponse;
            }
            catch (ErrorException ex)
            {
                Console.WriteLine("SNMP Message: " + ex.Message);
                snmpResponse.ErrorMessage = ex.Message;
                return snmpResponse;
            }
            catch (Exception ex)
            {
                // The last catch takes every remaining exception, which is why this method does
                // not throw to its caller.
                Console.WriteLine("Une erreur inattendue s'est produite : " + ex.Message);
                snmpResponse.ErrorMessage = ex.Message;
                return snmpResponse;
            }
        }

        /// <summary>
        /// Result of a Set. The constructor makes Variables an empty list and ErrorMessage an empty
        /// string, so an empty ErrorMessage signals success.
        /// </summary>
        public class SnmpResponse
        {
            public List<Variable> Variables { get; set; }
            public string ErrorMessage { get; set; }

            public SnmpResponse()
            {
                Variables = new List<Variable>();
                ErrorMessage = string.Empty;
            }
        }

        /// <summary>
        /// Members share values: Disable and Cloud_Type_Allanor are both 1, and Enable and
        /// Cloud_Type_Personnal are both 2. A value of 1 or 2 therefore cannot be told apart, and
        /// turning it back into a name may give either one.
        /// </summary>
        public enum CONFIG_SERVICE_CLOUD
        {
            Disable =1,
            Enable =2,
            Cloud_Type_Allanor = 1,
            Cloud_Type_Personnal = 2,
            ApplyRequired =3
        }
        /// <summary>
        /// Configuration apply states, numbered 1 to 3. They are mirrored as ints in the static
        /// status fields above.
        /// </summary>
        public enum CONFIG_APPLY
        {
            Disable = 1,
            Enable = 2,
            ApplyRequired = 3,
        }
        
        /// <summary>
        /// Configuration save states, numbered 1 to 3. Save is mirrored in SaveEnableStatusValue.
        /// </summary>
        public enum CONFIG_SAVE
        {
            Save = 1,
            SaveRequired = 2,
            SaveNotRequired = 3,
        }
    }
    
    /// <summary>
    /// SNMP parameters for one device. Within SnmpEngine, Community is read only by GetMultiple,
    /// and SecurityName and PrivacyProvider are read only on the v3 paths.
    /// </summary>
    public class SnmpRequestSetting
    {
        public int Port { get; set; }
        public VersionCode VersionCode { get; set; }
        public string Community { get; set; }
        public Levels Levels { get; set; }
        public string SecurityName { get; set; }
        public IPrivacyProvider PrivacyProvider { get; set; }
        /// <summary>
        /// Timeout_ms is in milliseconds. It bounds discovery and the synchronous requests, and in
        /// SendVariablesViaSnmp it also sets the cancellation delay.
        /// </summary>
        public int Timeout_ms { get; set; }
    }
}
