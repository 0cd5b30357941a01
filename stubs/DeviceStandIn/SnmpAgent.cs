// Device stand-in: SNMP agent (v1, v2c, v3 user-based) of one device, on its IPAddress:SnmpPort.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Lextm.SharpSnmpLib.Security;

namespace DeviceStandIn
{
    public class SnmpAgent
    {
        // Enterprise OIDs the worker reads and writes.
        public const string SYS_DESCR = "1.3.6.1.2.1.1.1.0", IF_PHYS_ADDRESS = "1.3.6.1.2.1.2.2.1.6.2",
            DEVICE_ID = "1.3.6.1.4.1.28097.2.2.0", MAC_ADDRESS = "1.3.6.1.4.1.28097.2.1.0", CODE = "1.3.6.1.4.1.28097.3.0", SERIAL_NUMBER = "1.3.6.1.4.1.28097.12.0",
            ADDR_MODE = "1.3.6.1.4.1.28097.1.5.1.0", IP_ADDRESS = "1.3.6.1.4.1.28097.1.5.2.0", IP_MASK = "1.3.6.1.4.1.28097.1.5.3.0", IP_GATEWAY = "1.3.6.1.4.1.28097.1.5.4.0",
            ADMIN_SAVE = "1.3.6.1.4.1.28097.1.2.5.0", ADMIN_APPLY = "1.3.6.1.4.1.28097.1.2.6.0",
            CLOUD_CHECK = "1.3.6.1.4.1.28097.10.14.1.0", CLOUD_TYPE = "1.3.6.1.4.1.28097.10.14.2.0", CLOUD_CLIENT_ID = "1.3.6.1.4.1.28097.10.14.3.1.0",
            CLOUD_SERVER_IPV4 = "1.3.6.1.4.1.28097.10.14.3.2.0", CLOUD_SERVER_PORT = "1.3.6.1.4.1.28097.10.14.3.3.0";
        // ADMIN_SAVE: 1 save, 2 save required, 3 nothing to save. ADMIN_APPLY: 1 disable, 2 enable (apply), 3 apply required.
        private const int SAVE = 1, SAVE_REQUIRED = 2, SAVE_NOT_REQUIRED = 3, APPLY_DISABLE = 1, APPLY_ENABLE = 2, APPLY_REQUIRED = 3;
        private static readonly string[] Writable = { CLOUD_CHECK, CLOUD_TYPE, CLOUD_CLIENT_ID, CLOUD_SERVER_IPV4, CLOUD_SERVER_PORT, ADMIN_SAVE, ADMIN_APPLY };

        private readonly Device _device;
        private readonly UdpClient _udp;
        private readonly IPrivacyProvider _user;
        private readonly SecurityParameters _engine;
        private readonly DateTime _started = DateTime.UtcNow;
        // Written values wait here until saved and applied.
        private readonly Dictionary<string, ISnmpData> _pending = new();
        private readonly Dictionary<string, ISnmpData> _cloud = new();
        private int _saveState = SAVE_NOT_REQUIRED, _applyState = APPLY_DISABLE;

        public SnmpAgent(Device device)
        {
            _device = device;
            var s = device.Settings;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(s.IPAddress), s.SnmpPort));
            IAuthenticationProvider auth = s.V3AuthPassphrase == null ? DefaultAuthenticationProvider.Instance : new SHA512AuthenticationProvider(new OctetString(s.V3AuthPassphrase));
            _user = s.V3PrivPassphrase == null ? new DefaultPrivacyProvider(auth) : new AESPrivacyProvider(new OctetString(s.V3PrivPassphrase), auth);
            // Engine ID: enterprise 28097 with the high bit set, format 4 (text), the product id.
            var engineId = new byte[] { 0x80, 0x00, 0x6D, 0xC1, 0x04 }.Concat(Encoding.ASCII.GetBytes(s.ProductId)).ToArray();
            _engine = new SecurityParameters { EngineId = new OctetString(engineId), EngineBoots = 1 };
            _cloud[CLOUD_CHECK] = new Integer32(s.ClientId == null ? 1 : 2);
            _cloud[CLOUD_TYPE] = new Integer32(2);
            _cloud[CLOUD_CLIENT_ID] = new OctetString(s.ClientId ?? "");
            _cloud[CLOUD_SERVER_IPV4] = new OctetString(s.BrokerHost ?? "");
            _cloud[CLOUD_SERVER_PORT] = new Integer32(s.BrokerPort);
        }

        /// <summary>The bound port (SnmpPort 0 lets the system choose one).</summary>
        public int Port => ((IPEndPoint)_udp.Client.LocalEndPoint).Port;

        public async Task RunAsync(CancellationToken token)
        {
            // The socket is closed when stopped, so the port is free again at once.
            using var closing = token.Register(_udp.Dispose);
            while (!token.IsCancellationRequested)
            {
                var received = await _udp.ReceiveAsync(token);
                try
                {
                    var reply = Answer(MessageFactory.ParseMessage(received.Buffer, _user));
                    if (reply != null)
                        await _udp.SendAsync(reply.ToBytes(), received.RemoteEndPoint, token);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"SNMP {_device.Settings.ProductId}: dropped message from {received.RemoteEndPoint}: {ex.Message}");
                }
            }
        }

        private ISnmpMessage Answer(ISnmpMessage request)
        {
            var message = (SnmpMessage)request;
            var pdu = request.Pdu();
            bool isSet = pdu.TypeCode == SnmpType.SetRequestPdu;
            if (pdu.TypeCode != SnmpType.GetRequestPdu && !isSet)
                return null;
            if (request.Version == VersionCode.V3)
            {
                _engine.EngineTime = (int)(DateTime.UtcNow - _started).TotalSeconds;
                ObjectIdentifier refused = null;
                if (!message.Parameters.EngineId.GetRaw().SequenceEqual(_engine.EngineId.GetRaw()))
                    refused = Messenger.UnknownEngineId;
                else if (message.Parameters.UserName.ToString() != _device.Settings.V3User)
                    refused = Messenger.UnknownSecurityName;
                else if ((message.Levels & (Levels.Authentication | Levels.Privacy)) != UserLevels(_user))
                    refused = Messenger.UnsupportedSecurityLevel;
                else if ((message.Levels & Levels.Authentication) != 0 && Math.Abs(message.Parameters.EngineTime - _engine.EngineTime) > 150)
                    refused = Messenger.NotInTimeWindow;
                if (refused != null)
                    return new ReportMessage(request, _engine, new Variable(refused, new Counter32(1)));
            }
            else
            {
                string community = message.Community.ToString();
                if (community != (isSet ? _device.Settings.WriteCommunity : _device.Settings.ReadCommunity))
                    return null; // wrong community: no answer, as agents do
            }
            bool v1 = request.Version == VersionCode.V1;
            var variables = pdu.Variables;
            for (int i = 0; i < variables.Count; i++)
            {
                string oid = variables[i].Id.ToString();
                var current = Read(oid);
                ErrorCode error = ErrorCode.NoError;
                if (current == null && (v1 || isSet))
                    error = v1 ? ErrorCode.NoSuchName : ErrorCode.NotWritable;
                else if (isSet && !Writable.Contains(oid))
                    error = v1 ? ErrorCode.NoSuchName : ErrorCode.NotWritable;
                else if (isSet && variables[i].Data.TypeCode != current.TypeCode)
                    error = v1 ? ErrorCode.BadValue : ErrorCode.WrongType;
                if (error != ErrorCode.NoError)
                    return new ResponseMessage(request, error, i + 1, variables, _engine);
            }
            if (isSet)
            {
                foreach (var variable in variables)
                    Write(variable.Id.ToString(), variable.Data);
                return new ResponseMessage(request, ErrorCode.NoError, 0, variables, _engine);
            }
            var values = variables.Select(v => new Variable(v.Id, Read(v.Id.ToString()) ?? new NoSuchData(SnmpType.NoSuchObject))).ToList();
            return new ResponseMessage(request, ErrorCode.NoError, 0, values, _engine);
        }

        private static Levels UserLevels(IPrivacyProvider user)
        {
            var levels = Levels.None;
            if (user.AuthenticationProvider is not DefaultAuthenticationProvider) levels |= Levels.Authentication;
            if (user is not DefaultPrivacyProvider) levels |= Levels.Privacy;
            return levels;
        }

        private ISnmpData Read(string oid)
        {
            var s = _device.Settings;
            switch (oid)
            {
                case SYS_DESCR: return new OctetString(s.DeviceTypeName);
                case IF_PHYS_ADDRESS:
                case MAC_ADDRESS: return new OctetString(s.MacBytes);
                case DEVICE_ID: return new OctetString(s.ProductId);
                case CODE: return new Integer32(s.Code);
                case SERIAL_NUMBER: return new OctetString(s.SerialNumber);
                case ADDR_MODE: return new Integer32(s.Dhcp ? 2 : 1);
                case IP_ADDRESS: return new IP(s.IPAddress);
                case IP_MASK: return new IP(s.IPMask);
                case IP_GATEWAY: return new IP(s.IPGateway);
                case ADMIN_SAVE: return new Integer32(_saveState);
                case ADMIN_APPLY: return new Integer32(_applyState);
                default: return _cloud.GetValueOrDefault(oid);
            }
        }

        private void Write(string oid, ISnmpData value)
        {
            int command = value is Integer32 integer ? integer.ToInt32() : 0;
            if (oid == ADMIN_SAVE && command == SAVE && _pending.Count > 0)
            {
                _saveState = SAVE_NOT_REQUIRED;
                _applyState = APPLY_REQUIRED;
            }
            else if (oid == ADMIN_APPLY && command == APPLY_ENABLE && _applyState == APPLY_REQUIRED)
            {
                foreach (var entry in _pending)
                    _cloud[entry.Key] = entry.Value;
                _pending.Clear();
                _applyState = APPLY_DISABLE;
                Console.WriteLine($"SNMP {_device.Settings.ProductId}: configuration applied");
                if (((Integer32)_cloud[CLOUD_CHECK]).ToInt32() == 2)
                    _device.Associate(_cloud[CLOUD_CLIENT_ID].ToString(), _cloud[CLOUD_SERVER_IPV4].ToString(), ((Integer32)_cloud[CLOUD_SERVER_PORT]).ToInt32());
            }
            else if (oid != ADMIN_SAVE && oid != ADMIN_APPLY)
            {
                _pending[oid] = value;
                _saveState = SAVE_REQUIRED;
            }
        }
    }
}
