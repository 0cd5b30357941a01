// Device stand-in: answers UDAP discovery (method 1), IP address fetching (2) and IP address update (3) on UDP 17784.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace DeviceStandIn
{
    public class UdapResponder
    {
        // UCP methods and argument codes of the frames the worker sends and parses.
        private const int METHOD_DISCOVER = 1, METHOD_GET_IP = 2, METHOD_SET_IP = 3;
        private const byte ARG_MAC = 1, ARG_NAME = 2, ARG_TYPE_NAME = 3, ARG_DHCP = 4, ARG_IP = 5, ARG_MASK = 6, ARG_GATEWAY = 7,
            ARG_PRODUCT_CODE = 9, ARG_ERROR_CODE = 11, ARG_HASH_CODE = 12, ARG_USERNAME = 13, ARG_PASSWORD = 14, ARG_SERIAL_NUMBER = 76;
        // Error codes of an IP address update answer, as the worker's UdapIPAddressUpdateResponse names them.
        public const byte SUCCESS = 0, INVALID_PASSWORD = 1, EMPTY_PASSWORD = 2;

        private readonly List<Device> _devices;
        private readonly UdpClient _udp;
        private readonly Dictionary<Device, byte[]> _challenges = new();

        public UdapResponder(List<Device> devices, string listenAddress, int port)
        {
            _devices = devices;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Parse(listenAddress), port)) { EnableBroadcast = true };
        }

        /// <summary>The bound port (port 0 lets the system choose one).</summary>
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
                    Handle(received.Buffer, received.RemoteEndPoint);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"UDAP: bad frame from {received.RemoteEndPoint}: {ex.Message}");
                }
            }
        }

        private void Handle(byte[] frame, IPEndPoint sender)
        {
            // UDAP header: destination(8) source(8) sequence(2) type(2); then UCP: flags(1) class(4) method(2).
            if (frame.Length < 27 || frame[20] != 1)
                return; // not a request
            byte[] destination = frame[0..8], source = frame[8..16];
            int method = frame[25] << 8 | frame[26];
            bool toMac = destination[1] == 1;
            foreach (var device in _devices)
            {
                if (toMac && !destination.AsSpan(2, 6).SequenceEqual(device.Settings.MacBytes))
                    continue;
                var arguments = new List<byte>();
                switch (method)
                {
                    case METHOD_DISCOVER:
                        Add(arguments, ARG_MAC, device.Settings.MacBytes);
                        Add(arguments, ARG_NAME, Encoding.UTF8.GetBytes(device.Settings.Name));
                        Add(arguments, ARG_TYPE_NAME, Encoding.UTF8.GetBytes(device.Settings.DeviceTypeName));
                        AddAddressing(arguments, device);
                        Add(arguments, ARG_PRODUCT_CODE, new[] { (byte)(device.Settings.Code >> 8), (byte)device.Settings.Code });
                        Add(arguments, ARG_SERIAL_NUMBER, Encoding.UTF8.GetBytes(device.Settings.SerialNumber));
                        break;
                    case METHOD_GET_IP:
                        if (!toMac) continue;
                        AddAddressing(arguments, device);
                        break;
                    case METHOD_SET_IP:
                        if (!toMac) continue;
                        SetAddress(arguments, device, frame.AsSpan(27).ToArray());
                        break;
                    default:
                        continue;
                }
                var reply = new List<byte>();
                // Destination: UDP encoding (00 02), the requester's IPv4 and port, as carried in its source field.
                reply.AddRange(new byte[] { 0, 2 });
                reply.AddRange(source.AsSpan(2, 6).ToArray());
                // Source: Ethernet encoding (00 01) and the device MAC.
                reply.AddRange(new byte[] { 0, 1 });
                reply.AddRange(device.Settings.MacBytes);
                reply.AddRange(frame.AsSpan(16, 4).ToArray());
                reply.Add(0); // response flag
                reply.AddRange(frame.AsSpan(21, 6).ToArray()); // interface class and method
                reply.AddRange(arguments);
                _udp.Send(reply.ToArray(), reply.Count, sender);
                Console.WriteLine($"UDAP: {device.Settings.ProductId} answered method {method} to {sender}");
            }
        }

        private static void Add(List<byte> arguments, byte code, byte[] data)
        {
            arguments.Add(code);
            arguments.Add((byte)data.Length);
            arguments.AddRange(data);
        }

        private static void AddAddressing(List<byte> arguments, Device device)
        {
            Add(arguments, ARG_DHCP, new[] { (byte)(device.Settings.Dhcp ? 1 : 0) });
            Add(arguments, ARG_IP, IPAddress.Parse(device.Settings.IPAddress).GetAddressBytes());
            Add(arguments, ARG_MASK, IPAddress.Parse(device.Settings.IPMask).GetAddressBytes());
            Add(arguments, ARG_GATEWAY, IPAddress.Parse(device.Settings.IPGateway).GetAddressBytes());
        }

        /// <summary>Body: IPv4(4) mask(4) gateway(4) DHCP(1), then user name (13) and password (14) arguments.</summary>
        private void SetAddress(List<byte> arguments, Device device, byte[] body)
        {
            string user = null;
            byte[] password = null;
            for (int pos = 13; pos + 1 < body.Length && body[pos] != 0; pos += 2 + body[pos + 1])
            {
                var data = body.AsSpan(pos + 2, Math.Min(body[pos + 1], body.Length - pos - 2)).ToArray();
                if (body[pos] == ARG_USERNAME) user = Encoding.UTF8.GetString(data);
                if (body[pos] == ARG_PASSWORD) password = data;
            }
            if (device.Settings.UdapPassword != null)
            {
                if (string.IsNullOrEmpty(user))
                {
                    // Anonymous changes refused: hand out a challenge the admin password is hashed with.
                    _challenges[device] = RandomNumberGenerator.GetBytes(16);
                    Add(arguments, ARG_ERROR_CODE, new[] { EMPTY_PASSWORD });
                    Add(arguments, ARG_HASH_CODE, _challenges[device]);
                    return;
                }
                byte[] expected = _challenges.TryGetValue(device, out var challenge)
                    ? MD5.HashData(Encoding.UTF8.GetBytes(device.Settings.UdapPassword).Concat(challenge).ToArray())
                    : Encoding.UTF8.GetBytes(device.Settings.UdapPassword);
                if (password == null || !password.SequenceEqual(expected))
                {
                    Add(arguments, ARG_ERROR_CODE, new[] { INVALID_PASSWORD });
                    return;
                }
            }
            device.Settings.IPAddress = new IPAddress(body[0..4]).ToString();
            device.Settings.IPMask = new IPAddress(body[4..8]).ToString();
            device.Settings.IPGateway = new IPAddress(body[8..12]).ToString();
            device.Settings.Dhcp = body[12] != 0;
            Add(arguments, ARG_ERROR_CODE, new[] { SUCCESS });
            Console.WriteLine($"UDAP: {device.Settings.ProductId} now at {device.Settings.IPAddress} (DHCP {device.Settings.Dhcp})");
        }
    }
}
