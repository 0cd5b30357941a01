using System.Net.NetworkInformation;
using System.Net.Sockets;
using DeviceStandIn;
using Xunit;

namespace Allanor.WaveManager.Tests.Worker;

[CollectionDefinition(nameof(WorkerHostCollection), DisableParallelization = true)]
public class WorkerHostCollection : ICollectionFixture<WorkerHostFixture>
{
}

/// <summary>
/// The worker started without argument (databases installed, web host on its Kestrel URL, operational
/// services started), beside two access points played by the device stand-in on 127.0.0.1.
/// </summary>
public sealed class WorkerHostFixture : IDisposable
{
    private readonly CancellationTokenSource _stop = new();

    public WorkerProcess Worker { get; }

    public HttpClient Http { get; } = new() { BaseAddress = new Uri(WorkerProcess.URL), Timeout = TimeSpan.FromMinutes(3) };

    public List<Device> Devices { get; } =
    [
        new(new DeviceSettings { ProductId = "001a2b3c4d01", MACAddress = "00:1A:2B:3C:4D:01", Name = "AP-1", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1", FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0001", IPAddress = "127.0.0.1" }),
        new(new DeviceSettings { ProductId = "001a2b3c4d02", MACAddress = "00:1A:2B:3C:4D:02", Name = "AP-2", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1", FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0002", IPAddress = "127.0.0.3" }),
        // The SNMP range discovery skips addresses reached through the loopback interface, so this one plays on the
        // machine's own network address.
        new(new DeviceSettings { ProductId = "001a2b3c4d03", MACAddress = "00:1A:2B:3C:4D:03", Name = "AP-3", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1", FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0003", IPAddress = NetworkAddress }),
    ];

    public static string NetworkAddress { get; } = NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
        .First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();

    public WorkerHostFixture()
    {
        _ = new UdapResponder(Devices, "0.0.0.0", 17784).RunAsync(_stop.Token);
        foreach (Device device in Devices)
            _ = new SnmpAgent(device).RunAsync(_stop.Token);

        Worker = new WorkerProcess();
        if (!Worker.WaitForOutput("Application started", TimeSpan.FromMinutes(2)) || !Worker.WaitForOutput("Le client MQTT est connecté.", TimeSpan.FromSeconds(30)))
            throw new InvalidOperationException("The worker did not start:" + Environment.NewLine + Worker.Output);
    }

    public void Dispose()
    {
        Worker.Dispose();
        _stop.Cancel();
        Devices.ForEach(device => device.StopAsync().Wait());
        Http.Dispose();
    }
}
