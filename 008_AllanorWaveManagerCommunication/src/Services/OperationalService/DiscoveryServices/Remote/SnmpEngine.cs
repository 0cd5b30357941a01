/*
 * Reads and writes SNMP variables on a device through SharpSnmpLib, for v1/v2c with a community
 * string and for v3 with a security name, privacy provider and engine discovery. GetMultiple does
 * one blocking GET after checking that a route to the device exists. SendAssociationSnmpRequest
 * drives the write flow: it reads the apply OID through CheckConfigurationStatus and stops if that
 * read fails or shows a pending apply. Otherwise it sets the cloud OIDs through
 * SendVariablesViaSnmp and calls SaveAndApplyConfiguration, which sets save, waits two seconds and
 * then sets apply. Each v3 path runs discovery, sends the request, and retries once if the agent
 * reports NotInTimeWindow.
 */
using Allanor.WaveManager.Data.Models;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;
using System.Net;
using System.Net.Sockets;

namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Remote
{
    public class SnmpEngine
    {
        /// <summary>
        /// Result of a write step: Variables holds the bindings the agent returned, and
        /// ErrorMessage is empty on success. Callers treat a non-empty message or an empty or null
        /// variable list as failure.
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
        //####################################################
        // Admin Configuration SNMP OIDs
        //####################################################
        public enum CONFIG_SAVE
        {
            /// <summary>
            /// Integer values for OID_ADMIN_SAVE; this class only writes Save.
            /// </summary>
            Save = 1,
            SaveRequired = 2,
            SaveNotRequired = 3,
        }
        /// <summary>
        /// Values for OID_ADMIN_APPLY: the status read is compared with ApplyRequired (3), and
        /// Enable (2) is written to trigger an apply.
        /// </summary>
        public enum CONFIG_APPLY
        {
            Disable = 1,
            Enable = 2,
            ApplyRequired = 3
        }
        /// <summary>
        /// Scalar OIDs (instance .0) written by SaveAndApplyConfiguration in save-then-apply order;
        /// the apply OID is also read beforehand to check for pending changes.
        /// </summary>
        public const string OID_ADMIN_SAVE = "1.3.6.1.4.1.28097.1.2.5.0";
        public const string OID_ADMIN_APPLY = "1.3.6.1.4.1.28097.1.2.6.0";
        //####################################################
        // Cloud service Configuration
        // These OIDs are used to enable or disable the cloud service and to specify the cloud service type (Allanor or personal cloud).
        //####################################################
        public enum CONFIG_SERVICE_CLOUD
        {
            /// <summary>
            /// Members share values: Enable and Cloud_Type_Personnal are both 2, and Disable and
            /// Cloud_Type_Allanor are both 1. Only the OID a value is written to tells them apart:
            /// Enable goes to OID_CLOUD_CHECK and Cloud_Type_Personnal goes to OID_CLOUD_TYPE.
            /// </summary>
            Disable = 1,
            Enable = 2,
            Cloud_Type_Allanor = 1,
            Cloud_Type_Personnal = 2,
            ApplyRequired = 3
        }

        /// <summary>
        /// SendAssociationSnmpRequest sets all five in a single SET: the check, type and port as
        /// Integer32, and the client id and server address as octet strings.
        /// </summary>
        public const string OID_CLOUD_CHECK = "1.3.6.1.4.1.28097.10.14.1.0";
        public const string OID_CLOUD_TYPE = "1.3.6.1.4.1.28097.10.14.2.0";
        public const string OID_CLOUD_CLIENT_ID = "1.3.6.1.4.1.28097.10.14.3.1.0";
        public const string OID_CLOUD_SERVER_IPV4 = "1.3.6.1.4.1.28097.10.14.3.2.0";
        public const string OID_CLOUD_SERVER_PORT = "1.3.6.1.4.1.28097.10.14.3.3.0";
        //####################################################

        public static List<Variable>? GetMultiple(
             IPAddress ipAddress,
            List<Variable> requestVariables,
            SnmpRequestSetting snmpRequestSetting,
            out string interfaceIPAddress)
        {
            // Returns the values of requestVariables from one GET, or an empty list on any
            // failure, and reports through interfaceIPAddress which local address routes to the
            // device. The out value is assigned first so it is set on every return, including
            // after exceptions, and it stays null unless the route check below passes.
            interfaceIPAddress = null;
            try
            {
                    var receiver = new IPEndPoint(ipAddress, snmpRequestSetting.Port);
                    using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                    {
                        // Connecting a UDP socket sends no packet; it only makes the OS pick a
                        // route and a local address, which is read below before the socket is
                        // disposed.
                        socket.Connect(receiver);

                        // Obtenir l'adresse IP de l'interface réseau utilisée pour envoyer le message
                        var localEndPoint = socket.LocalEndPoint as IPEndPoint;
                        // A loopback local address toward a device that is not on loopback, or an
                        // unspecified one, means there is no usable route, so the request is skipped
                        // instead of timing out.
                        if (localEndPoint != null && (!IPAddress.IsLoopback(localEndPoint.Address) || IPAddress.IsLoopback(ipAddress)) && !(localEndPoint.Address.Equals(IPAddress.Any)))
                        {
                            interfaceIPAddress = localEndPoint.Address.ToString();
                        }
                        else
                        {
                            Console.WriteLine("No route to connect to destination");
                            // Like every failure path in this method, this returns an empty list
                            // rather than null.
                            return new List<Variable>();
                        }
                    }                    
                    // v1 and v2c need only the community string and a single blocking
                    // Messenger.Get bounded by Timeout_ms.
                    if (snmpRequestSetting.VersionCode != VersionCode.V3)
                    {
                        return Messenger.Get(snmpRequestSetting.VersionCode, receiver, new OctetString(snmpRequestSetting.Community), requestVariables, snmpRequestSetting.Timeout_ms).ToList();
                    }

                    // v3 needs a user name (SecurityName); the community is not used on this path.
                    if(string.IsNullOrEmpty(snmpRequestSetting.SecurityName))
                    {
                        Console.WriteLine("Username need to be specified for v3.");
                        return new List<Variable>();
                    }

                    // The discovery exchange returns a report carrying the agent's engine id, boot
                    // count and time, which the GET below must include to be accepted.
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
                        // A report with no variables carries no reason code, so it is treated as
                        // failure.
                        if (message.Pdu().Variables.Count == 0)
                        {
                            Console.WriteLine("wrong report message received");
                            return new List<Variable>();
                        }

                        // keep REPORT message contents but set flags for a second request message
                        // remove authentification and privacy information (workaround for use with Net-SNMP)
                        var update = message.Pdu().Variables[0].Id;
                        // Only NotInTimeWindow, which means the engine time sent was stale, earns
                        // a retry. Any other report OID is turned into a readable message, logged,
                        // and ends the call with an empty list.
                        if (!update.Equals(Messenger.NotInTimeWindow))
                        {
                            var error = Messenger.GetErrorMessage(update);
                            Console.WriteLine(error);
                            return new List<Variable>();
                        }

                        // The rebuilt request takes its engine values from the report just
                        // received; only one retry is made.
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
                        // Although this throws, the general catch below turns it into an empty
                        // list like every other failure.
                        throw ErrorException.Create($"error ${reply.Pdu().ErrorStatus}", receiver.Address, reply);
                    }
                    return reply.Pdu().Variables.ToList();
            }
            catch (SnmpException e)
            {
                // All three handlers do the same thing: log the exception and return an empty
                // list.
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
        /// Points a device at a personal cloud broker identified by clientId, iPVAdresse and
        /// brokerPort. On success it returns the SnmpResponse of the save-and-apply step; on any
        /// failure it returns an SnmpResponse whose ErrorMessage names the failing step.
        /// </summary>
        public static async Task<SnmpResponse> SendAssociationSnmpRequest(IPAddress ipAddress, SnmpRequestSetting snmpRequestSetting, string clientId, string iPVAdresse, int brokerPort)
        {
            SnmpResponse snmpResponse = new SnmpResponse();
            try
            {
                Console.Error.WriteLine($"Sending SNMP request to {ipAddress} with ClientId: {clientId}, IP: {iPVAdresse}, Port: {brokerPort}");
                var receiver = new IPEndPoint(ipAddress, snmpRequestSetting.Port);
                OctetString messageIdentifier;
                IPrivacyProvider privacyProvider;
                if (snmpRequestSetting.VersionCode == VersionCode.V3)
                {
                    // The report from this v3 discovery is not kept; each helper called below runs
                    // its own discovery before sending.
                    Messenger.GetNextDiscovery(SnmpType.GetRequestPdu).GetResponse(snmpRequestSetting.Timeout_ms, receiver);
                    messageIdentifier = new OctetString(snmpRequestSetting.SecurityName);
                    privacyProvider = snmpRequestSetting.PrivacyProvider;
                }
                else
                {
                    // An empty community stops the call before any traffic is sent.
                    if (string.IsNullOrEmpty(snmpRequestSetting.Community))
                    {
                        snmpResponse.ErrorMessage = "Community needs to be specified for non-v3 SNMP versions.";
                        return snmpResponse;
                    }
                    messageIdentifier = new OctetString(snmpRequestSetting.Community);
                    privacyProvider = DefaultPrivacyProvider.DefaultPair;
                }

                // Check configuration applyRequired
                int ret_val = await CheckConfigurationStatus(snmpRequestSetting, receiver, messageIdentifier, new ObjectIdentifier(OID_ADMIN_APPLY));
                // -1 is the status helper's failure value. ApplyRequired (3) blocks the
                // association, so nothing is written while the device reports a pending apply.
                if (ret_val == -1)
                {
                    snmpResponse.ErrorMessage = "Unable to assign product via SNMP: the configuration status could not be read";
                    return snmpResponse;
                }
                if (ret_val == (int)CONFIG_APPLY.ApplyRequired)
                {
                    snmpResponse.ErrorMessage = "Unable to assign product via SNMP: this product has a configuration pending application";
                    return snmpResponse;
                }
                // Define variables to send
                var setVariables = new List<Variable>
                {
                    new Variable(new ObjectIdentifier(OID_CLOUD_CHECK), new Integer32((int)CONFIG_SERVICE_CLOUD.Enable)),
                    new Variable(new ObjectIdentifier(OID_CLOUD_TYPE), new Integer32((int)CONFIG_SERVICE_CLOUD.Cloud_Type_Personnal)),
                    new Variable(new ObjectIdentifier(OID_CLOUD_CLIENT_ID), new OctetString(clientId)),
                    new Variable(new ObjectIdentifier(OID_CLOUD_SERVER_IPV4), new OctetString(iPVAdresse)),
                    new Variable(new ObjectIdentifier(OID_CLOUD_SERVER_PORT), new Integer32(brokerPort))
                };
                // Send variables via SNMP
                var varResponse = await SendVariablesViaSnmp(snmpRequestSetting, receiver, messageIdentifier, setVariables);
                // Check response
                if (varResponse.Variables == null || varResponse.Variables.Count == 0 || !string.IsNullOrEmpty(varResponse.ErrorMessage))
                {
                    // A null or empty variable list or a non-empty error counts as failure. The
                    // helper's message is appended so the caller sees the cause.
                    Console.WriteLine("Failed to activate cloud and to send configuration variables : " + varResponse.ErrorMessage);
                    snmpResponse.ErrorMessage = "Failed to activate cloud and to send configuration variables : " + varResponse.ErrorMessage + " ";
                    return snmpResponse;
                }
                // Save and apply configuration
                var saveAndApplyResponse = await SaveAndApplyConfiguration(receiver, snmpRequestSetting, messageIdentifier, new ObjectIdentifier(OID_ADMIN_SAVE), new ObjectIdentifier(OID_ADMIN_APPLY));
                // Both branches return the same object; they differ only in the success log line.
                if (!string.IsNullOrEmpty(saveAndApplyResponse.ErrorMessage))
                {
                    return saveAndApplyResponse;
                }
                Console.Error.WriteLine($"SNMP request to {ipAddress} succeeded.");
                return saveAndApplyResponse;
            }
            catch (SnmpException ex)
            {
                // The three handlers differ only in the prefix added to the message, which names
                // the kind of exception.
                snmpResponse.ErrorMessage = "SNMP Error: " + ex.Message;
                Console.Error.WriteLine(snmpResponse.ErrorMessage);
                return snmpResponse;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                snmpResponse.ErrorMessage = "Socket Error: " + ex.Message;
                Console.Error.WriteLine(snmpResponse.ErrorMessage);
                return snmpResponse;
            }
            catch (Exception ex)
            {
                snmpResponse.ErrorMessage = "Error: " + ex.Message;
                Console.Error.WriteLine(snmpResponse.ErrorMessage);
                return snmpResponse;
            }
        }
        /// <summary>
        /// Reads one integer OID and returns its value, or -1 for the failures it handles: no v3
        /// user, a bad report, cancellation or a non-zero error status. Other exceptions, including
        /// the "no response" ones thrown inside and int.Parse failures, are logged and rethrown.
        /// Example: an apply OID reading 3 returns 3, which the caller matches against
        /// ApplyRequired.
        /// </summary>
        public static async Task<int> CheckConfigurationStatus(
         SnmpRequestSetting snmpRequestSetting,
         IPEndPoint receiver,
         OctetString messageIdentifier,
         ObjectIdentifier oid)
        {
            try
            {
                // The fixed 1000 ms token does not depend on Timeout_ms and bounds only the v1/v2c
                // GetAsync; the v3 requests below use blocking calls with Timeout_ms.
                using (var cancellationTokenSource = new CancellationTokenSource(1000))
                {
                    var cancellationToken = cancellationTokenSource.Token;
                    IList<Variable> resultVariable;

                    try
                    {
                        if (snmpRequestSetting.VersionCode != VersionCode.V3)
                        {
                            resultVariable = await Messenger.GetAsync(
                                snmpRequestSetting.VersionCode,
                                receiver,
                                messageIdentifier,
                                new List<Variable> { new Variable(oid) },
                                cancellationToken);

                            if (resultVariable.Count > 0)
                            {
                                // The first variable's data is turned into text and parsed, so an
                                // Integer32 reading of 3 gives 3. A non-numeric value throws
                                // FormatException, which the outer catch logs and rethrows.
                                return int.Parse(resultVariable[0].Data.ToString());
                            }
                            // This plain Exception matches neither inner handler, so it reaches
                            // the outer catch and is rethrown rather than turned into -1.
                            throw new Exception("Aucune réponse reçue pour la requête SNMP Get.");
                        }

                        if (string.IsNullOrEmpty(snmpRequestSetting.SecurityName))
                        {
                            Console.WriteLine("User name need to be specified for v3.");
                            return -1;
                        }

                        // Same v3 pattern as GetMultiple: a discovery report first, then a GET
                        // built from it.
                        var report = Messenger
                            .GetNextDiscovery(SnmpType.GetRequestPdu)
                            .GetResponse(snmpRequestSetting.Timeout_ms, receiver);

                        var response = new GetRequestMessage(
                                VersionCode.V3,
                                Messenger.NextMessageId,
                                Messenger.NextRequestId,
                                new OctetString(snmpRequestSetting.SecurityName),
                                new OctetString(string.Empty),
                                new List<Variable> { new Variable(oid) },
                                snmpRequestSetting.PrivacyProvider,
                                Messenger.MaxMessageSize,
                                report)
                            .GetResponse(snmpRequestSetting.Timeout_ms, receiver);

                        if (response is ReportMessage)
                        {
                            if (response.Pdu().Variables.Count == 0)
                            {
                                Console.WriteLine("wrong report message received");
                                return -1;
                            }

                            // Only NotInTimeWindow leads to a single retry built from this
                            // report's refreshed engine values; any other report code is logged
                            // and gives -1.
                            var reportCode = response.Pdu().Variables[0].Id;
                            if (reportCode != Messenger.NotInTimeWindow)
                            {
                                Console.WriteLine(Messenger.GetErrorMessage(reportCode));
                                return -1;
                            }

                            // Second chance with updated discovery report
                            response = new GetRequestMessage(
                                    VersionCode.V3,
                                    Messenger.NextMessageId,
                                    Messenger.NextRequestId,
                                    new OctetString(snmpRequestSetting.SecurityName),
                                    new OctetString(string.Empty),
                                    new List<Variable> { new Variable(oid) },
                                    snmpRequestSetting.PrivacyProvider,
                                    Messenger.MaxMessageSize,
                                    response)
                                .GetResponse(snmpRequestSetting.Timeout_ms, receiver);
                        }
                        else if (response.Pdu().ErrorStatus.ToInt32() != 0)
                        {
                            // The ErrorException handler below catches this and returns -1.
                            throw ErrorException.Create(
                                "error in response",
                                receiver.Address,
                                response);
                        }

                        if (response.Pdu().Variables.Count > 0)
                        {
                            // Parsed the same way as the v1/v2c branch; an empty reply falls
                            // through to the throw below.
                            return int.Parse(response.Pdu().Variables[0].Data.ToString());
                        }

                        throw new Exception("Aucune réponse reçue pour la requête SNMP Get.");
                    }
                    catch (TaskCanceledException ex)
                    {
                        // Cancellation gives -1, the same failure value the caller checks for.
                        Console.WriteLine("La requête SNMP a été annulée : " + ex.Message);
                        return -1;
                    }
                    catch (ErrorException ex)
                    {
                        Console.WriteLine("SNMP Error: " + ex.Message);
                        return -1;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Une erreur s'est produite lors de la vérification de l'état de la configuration : " + ex.Message);
                // A bare throw keeps the original stack trace, and SendAssociationSnmpRequest's
                // general catch turns the exception into an error message.
                throw;
            }
        }
        /// <summary>
        /// Sends one SET carrying all the given variables and returns the bindings the agent sends
        /// back. No exception escapes: every failure is reported through ErrorMessage. For v3 it
        /// runs discovery, sends, retries once on NotInTimeWindow, and fails on any other report or
        /// on a non-zero error status.
        /// </summary>
        public static async Task<SnmpResponse> SendVariablesViaSnmp(SnmpRequestSetting snmpRequestSetting, IPEndPoint receiver, OctetString messageIdentifier, List<Variable> requestVariables)
        {
            SnmpResponse snmpResponse = new SnmpResponse();
            try
            {
                // This token bounds the v1/v2c SetAsync and each v3 SET with
                // snmpRequestSetting.Timeout_ms.
                using var cancellationTokenSource = new CancellationTokenSource(snmpRequestSetting.Timeout_ms);
                var ct = cancellationTokenSource.Token;

                Console.WriteLine($"Sending SNMP SET request to {receiver} with variables:");

                if (snmpRequestSetting.VersionCode != VersionCode.V3)
                {
                    // The v1/v2c result is stored as it comes back, so an empty list reaches
                    // callers as a failure through their own checks.
                    var requestVariablesResult = await Messenger.SetAsync(
                        snmpRequestSetting.VersionCode,
                        receiver,
                        messageIdentifier,
                        requestVariables,
                        ct);

                    Console.WriteLine("SNMP SET request sent successfully. Response:");
                    snmpResponse.Variables = requestVariablesResult.ToList();
                    return snmpResponse;
                }

                // Without a user name the v3 SET cannot be built, so the call returns with an
                // error message and no variables.
                if (string.IsNullOrEmpty(snmpRequestSetting.SecurityName))
                {
                    Console.WriteLine("User name need to be specified for v3.");
                    snmpResponse.ErrorMessage = "User name need to be specified for v3.";
                    return snmpResponse;
                }

                // Discovery here uses the SET PDU type and a blocking call limited by Timeout_ms;
                // it is not bound by the token.
                var report = Messenger.GetNextDiscovery(SnmpType.SetRequestPdu)
                                      .GetResponse(snmpRequestSetting.Timeout_ms, receiver);

                // The timeout restarts here so the discovery step does not use up the SET's time.
                cancellationTokenSource.CancelAfter(snmpRequestSetting.Timeout_ms);
                var response = await new SetRequestMessage(
                    VersionCode.V3,
                    Messenger.NextMessageId,
                    Messenger.NextRequestId,
                    new OctetString(snmpRequestSetting.SecurityName),
                    new OctetString(string.Empty),
                    requestVariables,
                    snmpRequestSetting.PrivacyProvider,
                    Messenger.MaxMessageSize,
                    report)
                    .GetResponseAsync(receiver, ct);

                // Same one-time NotInTimeWindow retry as the GET path. The retried reply is
                // checked like the first one before it is returned as success.
                if (response is ReportMessage)
                {
                    // A report with no variables has no reason code to read, so it is returned as
                    // a failure.
                    if (response.Pdu().Variables.Count == 0)
                    {
                        Console.WriteLine("wrong report message received");
                        snmpResponse.ErrorMessage = "wrong report message received";
                        return snmpResponse;
                    }

                    var reportCode = response.Pdu().Variables[0].Id;

                    // Any report other than NotInTimeWindow is final: its readable message becomes
                    // the error.
                    if (reportCode != Messenger.NotInTimeWindow)
                    {
                        var errorMessage = Messenger.GetErrorMessage(reportCode);
                        Console.WriteLine(errorMessage);
                        snmpResponse.ErrorMessage = errorMessage;
                        return snmpResponse;
                    }

                    // second chance with updated discovery report
                    cancellationTokenSource.CancelAfter(snmpRequestSetting.Timeout_ms);
                    response = await new SetRequestMessage(
                        VersionCode.V3,
                        Messenger.NextMessageId,
                        Messenger.NextRequestId,
                        new OctetString(snmpRequestSetting.SecurityName),
                        new OctetString(string.Empty),
                        requestVariables,
                        snmpRequestSetting.PrivacyProvider,
                        Messenger.MaxMessageSize,
                        response).GetResponseAsync(receiver, ct);

                    // A second report after the retry is final; its first variable's message is
                    // used when it has one.
                    if (response is ReportMessage)
                    {
                        snmpResponse.ErrorMessage = response.Pdu().Variables.Count > 0
                            ? Messenger.GetErrorMessage(response.Pdu().Variables[0].Id)
                            : "wrong report message received";
                        Console.WriteLine(snmpResponse.ErrorMessage);
                        return snmpResponse;
                    }
                }
                // Reached both by a first reply that was not a report and by a retried reply. A
                // non-zero status is cast to ErrorCode, so the message shows the enum name instead
                // of the number.
                if (response.Pdu().ErrorStatus.ToInt32() != 0)
                {
                    var errorCode = (ErrorCode)response.Pdu().ErrorStatus.ToInt32();
                    Console.WriteLine($"SNMP Error: {errorCode}");
                    snmpResponse.ErrorMessage = $"SNMP Error: {errorCode}";
                    return snmpResponse;
                }

                Console.WriteLine("SNMP SET request sent successfully. Response:");
                // Success returns the bindings from the agent's response PDU, which callers then
                // check for being non-empty.
                snmpResponse.Variables = response.Pdu().Variables.ToList();
                return snmpResponse;
            }
            catch (TaskCanceledException ex)
            {
                // The specific handlers come before the general one. Each one returns the same
                // shape with the exception message as ErrorMessage, so callers only need to look
                // at ErrorMessage and Variables.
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
                Console.WriteLine("Une erreur inattendue s'est produite : " + ex.Message);
                snmpResponse.ErrorMessage = ex.Message;
                return snmpResponse;
            }
        }

        /// <summary>
        /// Writes Save (1) to saveOid, waits two seconds, and then writes Enable (2) to applyOid.
        /// The apply is only attempted after a successful save, and on success the apply step's
        /// variables are returned.
        /// </summary>
        public static async Task<SnmpResponse> SaveAndApplyConfiguration(
    IPEndPoint receiver,
    SnmpRequestSetting snmpRequestSetting,
    OctetString messageIdentifier,
    ObjectIdentifier saveOid,
    ObjectIdentifier applyOid)
        {
            SnmpResponse snmpResponse = new SnmpResponse();
            try
            {
                // Save configuration
                Console.WriteLine("Attempting to save configuration...");
                var saveVariables = new List<Variable>
        {
            new Variable(saveOid, new Integer32((int)CONFIG_SAVE.Save))
        };
                var saveResponse = await SendVariablesViaSnmp(snmpRequestSetting, receiver, messageIdentifier, saveVariables);
                // Same failure test as in SendAssociationSnmpRequest; a failed save returns at
                // once and skips the apply.
                if (saveResponse.Variables == null || saveResponse.Variables.Count == 0 || !string.IsNullOrEmpty(saveResponse.ErrorMessage))
                {
                    Console.WriteLine("Échec de la sauvegarde de la configuration.");
                    snmpResponse.ErrorMessage = "Configuration save failed : " + saveResponse.ErrorMessage;
                    return snmpResponse;
                }
                // Wait for 2 seconds
                await Task.Delay(2000);
                // Apply configuration
                Console.WriteLine("Attempting to apply configuration...");
                // The fixed two-second pause before this SET does not depend on Timeout_ms.
                var applyVariables = new List<Variable>
        {
            new Variable(applyOid, new Integer32((int)CONFIG_APPLY.Enable))
        };
                var applyResponse = await SendVariablesViaSnmp(snmpRequestSetting, receiver, messageIdentifier, applyVariables);
                if (applyResponse.Variables == null || applyResponse.Variables.Count == 0 || !string.IsNullOrEmpty(applyResponse.ErrorMessage))
                {
                    Console.WriteLine("Échec de l'application de la configuration.");
                    snmpResponse.ErrorMessage = "Configuration application failed : " + applyResponse.ErrorMessage;
                    return snmpResponse;
                }
                Console.WriteLine("Configuration sauvegardée et appliquée avec succès.");
                // Only the apply step's bindings are returned; the save response is dropped once
                // it has been checked.
                snmpResponse.Variables = applyResponse.Variables;
                return snmpResponse;
            }
            catch (Exception ex)
            {
                // Any exception raised in this method is caught here and returned as ErrorMessage,
                // with no variables.
                Console.WriteLine("Erreur: " + ex.Message);
                snmpResponse.ErrorMessage = ex.Message;
                return snmpResponse;
            }
        }
    }
}
