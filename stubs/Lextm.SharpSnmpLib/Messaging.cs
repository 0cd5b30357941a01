// Stand-in for Lextm.SharpSnmpLib: SNMP v1/v2c/v3 messages over UDP.
using System.Net;
using System.Net.Sockets;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    public interface ISnmpPdu
    {
        SnmpType TypeCode { get; }
        Integer32 RequestId { get; }
        Integer32 ErrorStatus { get; }
        Integer32 ErrorIndex { get; }
        IList<Variable> Variables { get; }
    }

    public sealed class SnmpPdu : ISnmpPdu
    {
        public SnmpPdu(SnmpType typeCode, int requestId, int errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = typeCode;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32(errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = variables;
        }

        public SnmpType TypeCode { get; }
        public Integer32 RequestId { get; }
        public Integer32 ErrorStatus { get; }
        public Integer32 ErrorIndex { get; }
        public IList<Variable> Variables { get; }

        public byte[] ToBytes()
        {
            var bindings = Variables.Select(v => Ber.Sequence(Ber.Tlv(v.Id), Ber.Tlv(v.Data))).ToArray();
            return Ber.Tlv((int)TypeCode, Ber.Tlv(RequestId).Concat(Ber.Tlv(ErrorStatus)).Concat(Ber.Tlv(ErrorIndex)).Concat(Ber.Sequence(bindings)).ToArray());
        }

        public static SnmpPdu Parse(int tag, byte[] content)
        {
            var items = Ber.ReadAll(content);
            var variables = Ber.ReadAll(items[3].Content).Select(binding =>
            {
                var pair = Ber.ReadAll(binding.Content);
                return new Variable((ObjectIdentifier)Ber.Decode(pair[0].Tag, pair[0].Content), Ber.Decode(pair[1].Tag, pair[1].Content));
            }).ToList();
            return new SnmpPdu((SnmpType)tag, (int)Ber.DecodeInteger(items[0].Content), (int)Ber.DecodeInteger(items[1].Content), (int)Ber.DecodeInteger(items[2].Content), variables);
        }
    }

    /// <summary>msgSecurityParameters of the user-based security model.</summary>
    public sealed class SecurityParameters
    {
        public OctetString EngineId { get; set; } = OctetString.Empty;
        public int EngineBoots { get; set; }
        public int EngineTime { get; set; }
        public OctetString UserName { get; set; } = OctetString.Empty;
        public OctetString AuthenticationParameters { get; set; } = OctetString.Empty;
        public OctetString PrivacyParameters { get; set; } = OctetString.Empty;
    }

    public interface ISnmpMessage
    {
        VersionCode Version { get; }
        ISnmpPdu Pdu();
        byte[] ToBytes();
    }

    /// <summary>One SNMP message: community based (v1, v2c) or user based (v3).</summary>
    public abstract class SnmpMessage : ISnmpMessage
    {
        private readonly ISnmpPdu _pdu;

        protected SnmpMessage(VersionCode version, OctetString community, int messageId, int maxSize, Levels levels,
            SecurityParameters parameters, OctetString contextEngineId, OctetString contextName, ISnmpPdu pdu, IPrivacyProvider privacy)
        {
            Version = version;
            Community = community;
            MessageId = messageId;
            MaxSize = maxSize;
            Levels = levels;
            Parameters = parameters ?? new SecurityParameters();
            ContextEngineId = contextEngineId ?? OctetString.Empty;
            ContextName = contextName ?? OctetString.Empty;
            _pdu = pdu;
            Privacy = privacy ?? DefaultPrivacyProvider.DefaultPair;
        }

        public VersionCode Version { get; }
        public OctetString Community { get; }
        public int MessageId { get; }
        public int MaxSize { get; }
        public Levels Levels { get; }
        public SecurityParameters Parameters { get; }
        public OctetString ContextEngineId { get; }
        public OctetString ContextName { get; }
        public IPrivacyProvider Privacy { get; }

        public ISnmpPdu Pdu() => _pdu;

        private byte[] PduBytes() => ((SnmpPdu)_pdu).ToBytes();

        /// <summary>Levels a v3 request gets from its providers; reports are always asked for.</summary>
        internal static Levels LevelsOf(IPrivacyProvider privacy)
        {
            var levels = Levels.Reportable;
            if (privacy != null && privacy.AuthenticationProvider is not DefaultAuthenticationProvider)
                levels |= Levels.Authentication;
            if (privacy != null && privacy is not DefaultPrivacyProvider)
                levels |= Levels.Privacy;
            return levels;
        }

        public byte[] ToBytes()
        {
            if (Version != VersionCode.V3)
                return Ber.Sequence(Ber.Tlv(new Integer32((int)Version)), Ber.Tlv(Community), PduBytes());

            byte[] engineId = Parameters.EngineId.GetRaw();
            byte[] scoped = Ber.Sequence(Ber.Tlv(ContextEngineId), Ber.Tlv(ContextName), PduBytes());
            if ((Levels & Levels.Privacy) != 0)
            {
                scoped = Ber.Tlv(new OctetString(Privacy.Encrypt(scoped, engineId, Parameters.EngineBoots, Parameters.EngineTime, out byte[] salt)));
                Parameters.PrivacyParameters = new OctetString(salt);
            }
            bool authenticate = (Levels & Levels.Authentication) != 0;
            Parameters.AuthenticationParameters = new OctetString(new byte[authenticate ? Privacy.AuthenticationProvider.DigestLength : 0]);
            byte[] message = Encode(scoped);
            if (!authenticate)
                return message;
            Parameters.AuthenticationParameters = new OctetString(Privacy.AuthenticationProvider.ComputeHash(message, engineId));
            return Encode(scoped);
        }

        private byte[] Encode(byte[] scoped)
        {
            byte[] header = Ber.Sequence(Ber.Tlv(new Integer32(MessageId)), Ber.Tlv(new Integer32(MaxSize)),
                Ber.Tlv(new OctetString(new[] { (byte)Levels })), Ber.Tlv(new Integer32(3)));
            byte[] security = Ber.Sequence(Ber.Tlv(Parameters.EngineId), Ber.Tlv(new Integer32(Parameters.EngineBoots)), Ber.Tlv(new Integer32(Parameters.EngineTime)),
                Ber.Tlv(Parameters.UserName), Ber.Tlv(Parameters.AuthenticationParameters), Ber.Tlv(Parameters.PrivacyParameters));
            return Ber.Sequence(Ber.Tlv(new Integer32(3)), header, Ber.Tlv(new OctetString(security)), scoped);
        }
    }

    public sealed class GetRequestMessage : SnmpMessage
    {
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, 0, 0, Levels.None, null, null, null, new SnmpPdu(SnmpType.GetRequestPdu, requestId, 0, 0, variables), null) { }

        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(version, null, messageId, maxMessageSize, LevelsOf(privacy), Messenger.ParametersFrom(report, userName),
                  ((SnmpMessage)report).Parameters.EngineId, contextName, new SnmpPdu(SnmpType.GetRequestPdu, requestId, 0, 0, variables), privacy) { }

        internal GetRequestMessage(VersionCode version, OctetString community, int messageId, int maxSize, Levels levels, SecurityParameters parameters,
            OctetString contextEngineId, OctetString contextName, ISnmpPdu pdu, IPrivacyProvider privacy)
            : base(version, community, messageId, maxSize, levels, parameters, contextEngineId, contextName, pdu, privacy) { }
    }

    public sealed class SetRequestMessage : SnmpMessage
    {
        public SetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, 0, 0, Levels.None, null, null, null, new SnmpPdu(SnmpType.SetRequestPdu, requestId, 0, 0, variables), null) { }

        public SetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName,
            IList<Variable> variables, IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(version, null, messageId, maxMessageSize, LevelsOf(privacy), Messenger.ParametersFrom(report, userName),
                  ((SnmpMessage)report).Parameters.EngineId, contextName, new SnmpPdu(SnmpType.SetRequestPdu, requestId, 0, 0, variables), privacy) { }

        internal SetRequestMessage(VersionCode version, OctetString community, int messageId, int maxSize, Levels levels, SecurityParameters parameters,
            OctetString contextEngineId, OctetString contextName, ISnmpPdu pdu, IPrivacyProvider privacy)
            : base(version, community, messageId, maxSize, levels, parameters, contextEngineId, contextName, pdu, privacy) { }
    }

    public sealed class ResponseMessage : SnmpMessage
    {
        /// <summary>An agent's answer to a request: same version, community or user, ids and providers.</summary>
        public ResponseMessage(ISnmpMessage request, ErrorCode errorStatus, int errorIndex, IList<Variable> variables, SecurityParameters agentParameters = null)
            : this((SnmpMessage)request, SnmpType.ResponsePdu, errorStatus, errorIndex, variables, agentParameters) { }

        private ResponseMessage(SnmpMessage request, SnmpType type, ErrorCode errorStatus, int errorIndex, IList<Variable> variables, SecurityParameters agentParameters)
            : base(request.Version, request.Community, request.MessageId, request.MaxSize, request.Levels & ~Levels.Reportable,
                  Messenger.AgentParameters(request, agentParameters), agentParameters?.EngineId, request.ContextName,
                  new SnmpPdu(type, request.Pdu().RequestId.ToInt32(), (int)errorStatus, errorIndex, variables), request.Privacy) { }

        internal ResponseMessage(VersionCode version, OctetString community, int messageId, int maxSize, Levels levels, SecurityParameters parameters,
            OctetString contextEngineId, OctetString contextName, ISnmpPdu pdu, IPrivacyProvider privacy)
            : base(version, community, messageId, maxSize, levels, parameters, contextEngineId, contextName, pdu, privacy) { }
    }

    public sealed class ReportMessage : SnmpMessage
    {
        /// <summary>An agent's v3 report (one usmStats counter) to a request it does not accept, unauthenticated.</summary>
        public ReportMessage(ISnmpMessage request, SecurityParameters agentParameters, Variable counter)
            : base(VersionCode.V3, null, ((SnmpMessage)request).MessageId, ((SnmpMessage)request).MaxSize, Levels.None,
                  Messenger.AgentParameters((SnmpMessage)request, agentParameters), agentParameters.EngineId, OctetString.Empty,
                  new SnmpPdu(SnmpType.ReportPdu, request.Pdu().RequestId.ToInt32(), 0, 0, new List<Variable> { counter }), null) { }

        internal ReportMessage(VersionCode version, OctetString community, int messageId, int maxSize, Levels levels, SecurityParameters parameters,
            OctetString contextEngineId, OctetString contextName, ISnmpPdu pdu, IPrivacyProvider privacy)
            : base(version, community, messageId, maxSize, levels, parameters, contextEngineId, contextName, pdu, privacy) { }
    }

    public static class MessageFactory
    {
        /// <summary>Decodes one datagram. A v3 message is checked and decrypted with the given provider.</summary>
        public static ISnmpMessage ParseMessage(byte[] buffer, IPrivacyProvider privacy = null)
        {
            int pos = 0;
            var outer = Ber.Read(buffer, ref pos);
            if (outer.Tag != (int)SnmpType.Sequence)
                throw new SnmpException("not an SNMP message");
            var items = Ber.ReadAll(outer.Content);
            var version = (VersionCode)Ber.DecodeInteger(items[0].Content);
            if (version != VersionCode.V3)
            {
                var pdu = SnmpPdu.Parse(items[2].Tag, items[2].Content);
                return Create(version, new OctetString(items[1].Content), 0, 0, Levels.None, null, null, null, pdu, null);
            }

            privacy ??= DefaultPrivacyProvider.DefaultPair;
            var header = Ber.ReadAll(items[1].Content);
            var levels = (Levels)header[2].Content[0];
            int securityPos = 0;
            var security = Ber.ReadAll(Ber.Read(items[2].Content, ref securityPos).Content);
            var parameters = new SecurityParameters
            {
                EngineId = new OctetString(security[0].Content),
                EngineBoots = (int)Ber.DecodeInteger(security[1].Content),
                EngineTime = (int)Ber.DecodeInteger(security[2].Content),
                UserName = new OctetString(security[3].Content),
                AuthenticationParameters = new OctetString(security[4].Content),
                PrivacyParameters = new OctetString(security[5].Content),
            };
            if ((levels & Levels.Authentication) != 0)
                CheckDigest(buffer, parameters, privacy);

            byte[] scoped = items[3].Content;
            if ((levels & Levels.Privacy) != 0)
            {
                int scopedPos = 0;
                scoped = Ber.Read(privacy.Decrypt(items[3].Content, parameters.EngineId.GetRaw(), parameters.EngineBoots, parameters.EngineTime, parameters.PrivacyParameters.GetRaw()), ref scopedPos).Content;
            }
            var scope = Ber.ReadAll(scoped);
            return Create(version, null, (int)Ber.DecodeInteger(header[0].Content), (int)Ber.DecodeInteger(header[1].Content), levels, parameters,
                new OctetString(scope[0].Content), new OctetString(scope[1].Content), SnmpPdu.Parse(scope[2].Tag, scope[2].Content), privacy);
        }

        private static void CheckDigest(byte[] buffer, SecurityParameters parameters, IPrivacyProvider privacy)
        {
            byte[] digest = parameters.AuthenticationParameters.GetRaw();
            if (digest.Length != privacy.AuthenticationProvider.DigestLength || digest.Length == 0)
                throw new SnmpException("authentication parameters do not match the provider");
            // The digest is computed over the message with its own octets zeroed.
            int at = buffer.AsSpan().IndexOf(digest);
            var zeroed = (byte[])buffer.Clone();
            Array.Clear(zeroed, at, digest.Length);
            if (!privacy.AuthenticationProvider.ComputeHash(zeroed, parameters.EngineId.GetRaw()).SequenceEqual(digest))
                throw new SnmpException("wrong digest");
        }

        private static ISnmpMessage Create(VersionCode version, OctetString community, int messageId, int maxSize, Levels levels, SecurityParameters parameters,
            OctetString contextEngineId, OctetString contextName, ISnmpPdu pdu, IPrivacyProvider privacy)
        {
            switch (pdu.TypeCode)
            {
                case SnmpType.GetRequestPdu: return new GetRequestMessage(version, community, messageId, maxSize, levels, parameters, contextEngineId, contextName, pdu, privacy);
                case SnmpType.SetRequestPdu: return new SetRequestMessage(version, community, messageId, maxSize, levels, parameters, contextEngineId, contextName, pdu, privacy);
                case SnmpType.ResponsePdu: return new ResponseMessage(version, community, messageId, maxSize, levels, parameters, contextEngineId, contextName, pdu, privacy);
                case SnmpType.ReportPdu: return new ReportMessage(version, community, messageId, maxSize, levels, parameters, contextEngineId, contextName, pdu, privacy);
                default: throw new SnmpException($"unsupported PDU type {pdu.TypeCode}");
            }
        }
    }

    /// <summary>The first v3 exchange: an empty, unauthenticated request that makes the agent report its engine id, boots and time.</summary>
    public sealed class Discovery
    {
        private readonly GetRequestMessage _request;

        internal Discovery(int messageId, int requestId, int maxMessageSize, SnmpType type)
        {
            var pdu = new SnmpPdu(type, requestId, 0, 0, new List<Variable>());
            _request = new GetRequestMessage(VersionCode.V3, null, messageId, maxMessageSize, Levels.Reportable, new SecurityParameters(), OctetString.Empty, OctetString.Empty, pdu, null);
        }

        public ReportMessage GetResponse(int timeout, IPEndPoint receiver)
        {
            return _request.GetResponse(timeout, receiver) as ReportMessage ?? throw new SnmpException("discovery was not answered by a report");
        }
    }

    public sealed class ErrorException : SnmpException
    {
        private ErrorException(string message, IPAddress agent, ISnmpMessage body) : base(message)
        {
            Agent = agent;
            Body = body;
        }

        public IPAddress Agent { get; }
        public ISnmpMessage Body { get; }

        public static ErrorException Create(string message, IPAddress agent, ISnmpMessage body)
        {
            var pdu = body.Pdu();
            return new ErrorException($"{message}; agent {agent}; status {(ErrorCode)pdu.ErrorStatus.ToInt32()}; index {pdu.ErrorIndex}", agent, body);
        }
    }

    public static class SnmpMessageExtension
    {
        /// <summary>Sends the request and waits up to timeout ms for the reply with its id (SocketException on timeout).</summary>
        public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver)
        {
            using var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.ReceiveTimeout = timeout;
            socket.SendTo(request.ToBytes(), receiver);
            var buffer = new byte[65536];
            while (true)
            {
                int count = socket.Receive(buffer);
                var reply = Matching(request, buffer, count);
                if (reply != null)
                    return reply;
            }
        }

        public static async Task<ISnmpMessage> GetResponseAsync(this ISnmpMessage request, IPEndPoint receiver, CancellationToken token = default)
        {
            using var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            await socket.SendToAsync(request.ToBytes(), SocketFlags.None, receiver, token);
            var buffer = new byte[65536];
            try
            {
                while (true)
                {
                    int count = await socket.ReceiveAsync(buffer, SocketFlags.None, token);
                    var reply = Matching(request, buffer, count);
                    if (reply != null)
                        return reply;
                }
            }
            catch (OperationCanceledException e) when (e is not TaskCanceledException)
            {
                // Callers tell a cancelled request by TaskCanceledException.
                throw new TaskCanceledException(e.Message, e, token);
            }
        }

        /// <summary>The reply if the datagram answers the request (same message id in v3, same request id before).</summary>
        private static ISnmpMessage Matching(ISnmpMessage request, byte[] buffer, int count)
        {
            var sent = (SnmpMessage)request;
            var reply = (SnmpMessage)MessageFactory.ParseMessage(buffer.AsSpan(0, count).ToArray(), sent.Privacy);
            if (reply.Version != sent.Version)
                return null;
            if (sent.Version == VersionCode.V3)
                return reply.MessageId == sent.MessageId ? reply : null;
            return reply.Pdu().RequestId.ToInt32() == sent.Pdu().RequestId.ToInt32() ? reply : null;
        }
    }

    public static class Messenger
    {
        private static int _messageId = Random.Shared.Next(1, 0x10000);
        private static int _requestId = Random.Shared.Next(1, 0x10000);

        /// <summary>Largest UDP payload; the msgMaxSize a v3 request announces.</summary>
        public const int MaxMessageSize = 65507;

        // usmStats counters of RFC 3414, which an agent reports a refused v3 request with.
        public static readonly ObjectIdentifier UnsupportedSecurityLevel = new ObjectIdentifier("1.3.6.1.6.3.15.1.1.1.0");
        public static readonly ObjectIdentifier NotInTimeWindow = new ObjectIdentifier("1.3.6.1.6.3.15.1.1.2.0");
        public static readonly ObjectIdentifier UnknownSecurityName = new ObjectIdentifier("1.3.6.1.6.3.15.1.1.3.0");
        public static readonly ObjectIdentifier UnknownEngineId = new ObjectIdentifier("1.3.6.1.6.3.15.1.1.4.0");
        public static readonly ObjectIdentifier AuthenticationFailure = new ObjectIdentifier("1.3.6.1.6.3.15.1.1.5.0");
        public static readonly ObjectIdentifier DecryptionError = new ObjectIdentifier("1.3.6.1.6.3.15.1.1.6.0");

        public static int NextMessageId => Interlocked.Increment(ref _messageId);
        public static int NextRequestId => Interlocked.Increment(ref _requestId);

        public static Discovery GetNextDiscovery(SnmpType type) => new Discovery(NextMessageId, NextRequestId, MaxMessageSize, type);

        public static string GetErrorMessage(ObjectIdentifier id)
        {
            if (id == UnsupportedSecurityLevel) return "unsupported security level";
            if (id == NotInTimeWindow) return "not in time window";
            if (id == UnknownSecurityName) return "unknown security name";
            if (id == UnknownEngineId) return "unknown engine ID";
            if (id == AuthenticationFailure) return "authentication failure";
            if (id == DecryptionError) return "decryption error";
            return $"unknown error {id}";
        }

        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            return Checked(new GetRequestMessage(NextRequestId, version, community, variables).GetResponse(timeout, endpoint), endpoint);
        }

        public static async Task<IList<Variable>> GetAsync(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, CancellationToken token = default)
        {
            return Checked(await new GetRequestMessage(NextRequestId, version, community, variables).GetResponseAsync(endpoint, token), endpoint);
        }

        public static async Task<IList<Variable>> SetAsync(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, CancellationToken token = default)
        {
            return Checked(await new SetRequestMessage(NextRequestId, version, community, variables).GetResponseAsync(endpoint, token), endpoint);
        }

        private static IList<Variable> Checked(ISnmpMessage response, IPEndPoint endpoint)
        {
            if (response.Pdu().ErrorStatus.ToInt32() != 0)
                throw ErrorException.Create("error in response", endpoint.Address, response);
            return response.Pdu().Variables;
        }

        /// <summary>Security parameters of a v3 request: the agent's engine id, boots and time from its report.</summary>
        internal static SecurityParameters ParametersFrom(ISnmpMessage report, OctetString userName)
        {
            var reported = ((SnmpMessage)report).Parameters;
            return new SecurityParameters { EngineId = reported.EngineId, EngineBoots = reported.EngineBoots, EngineTime = reported.EngineTime, UserName = userName };
        }

        /// <summary>Security parameters of an agent's reply: its own engine values, the requester's user name.</summary>
        internal static SecurityParameters AgentParameters(SnmpMessage request, SecurityParameters agent)
        {
            if (request.Version != VersionCode.V3)
                return null;
            return new SecurityParameters { EngineId = agent.EngineId, EngineBoots = agent.EngineBoots, EngineTime = agent.EngineTime, UserName = request.Parameters.UserName };
        }
    }
}
