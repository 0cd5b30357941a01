using System.Net.NetworkInformation;
using System.Net.Sockets;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Shared.Enums;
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

    public long OldWmlogId { get; }

    public long RecentWmlogId { get; }

    public SmtpSink Smtp { get; } = new();

    public HttpClient Http { get; } = new() { Timeout = TimeSpan.FromMinutes(3) };

    private readonly Lazy<Allanor.WaveManager.Tests.Server.ServerHostFixture> _server = new(() => new(WorkerProcess.CLIENT_ID));

    /// <summary>The server program on the databases the worker fills, started when a test first asks for it.</summary>
    public Allanor.WaveManager.Tests.Server.ServerHostFixture Server => _server.Value;

    public List<Device> Devices { get; } =
    [
        new(new DeviceSettings { ProductId = "001a2b3c4d01", MACAddress = "00:1A:2B:3C:4D:01", Name = "AP-1", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1", FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0001", IPAddress = "127.0.0.1",
            WiFiScanItems = [System.Text.Json.JsonDocument.Parse("{\"Ssid\":\"lab\",\"Channel\":6}").RootElement],
            // The Wi-Fi, mesh, roaming, cellular, GNSS and syslog data of the licensed product.
            WirelessElements =
            [
                new() { Name = "radio0", Band = EBand.Band5, Channel = 36, Interfaces =
                [
                    new() { Name = "wlan0", Role = EWirelessRole.AccessPoint, Ssid = "lab", BSsid = "00:1A:2B:3C:4D:10", Clients = [new() { MACAddress = "00:03:93:11:22:33", Signal_dBm = -52 }] },
                    new() { Name = "mesh0", Role = EWirelessRole.Mesh, Ssid = "mesh", BSsid = "00:1A:2B:3C:4D:11", MeshLinks = [new() { MeshId = "mesh", DestinationMACAddress = "00:1A:2B:3C:4D:21", NextHopMACAddress = "00:1A:2B:3C:4D:21", Metric = 12 }] },
                ] },
                new() { Name = "radio1", Band = EBand.Band5, Channel = 44, Interfaces =
                    [new() { Name = "sta0", Role = EWirelessRole.Client, Ssid = "backhaul", BSsid = "00:1A:2B:3C:4D:20", Signal_dBm = -61, RoamingAccessPoints = ["00:1A:2B:3C:4D:20|Best|44|-61|78|-95|34|1200"] }] },
            ],
            Cellular = new() { Operator = "Orange F", Signal_dBm = -71, RSRP_dBm = -98, RSRQ_dB = -11, SINR_dB = 13 },
            Gnss = new() { Latitude = 48.8566, Longitude = 2.3522 },
            SyslogMessages = ["Security|Error|wlan0: authentication failed"] }),
        new(new DeviceSettings { ProductId = "001a2b3c4d02", MACAddress = "00:1A:2B:3C:4D:02", Name = "AP-2", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1", FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0002", IPAddress = "127.0.0.3" }),
        new(new DeviceSettings { ProductId = "001a2b3c4d04", MACAddress = "00:1A:2B:3C:4D:04", Name = "AP-4", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1", FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0004", IPAddress = "127.0.0.6" }),
        // The SNMP range discovery skips loopback addresses, so this one plays on the
        // machine's own network address.
        new(new DeviceSettings { ProductId = "001a2b3c4d03", MACAddress = "00:1A:2B:3C:4D:03", Name = "AP-3", Model = "WAP1", FirmwareId = "0101", FirmwareVersion = "3.2.1", FirmwareExtension = "S", Code = 12, SerialNumber = "SN-0003", IPAddress = NetworkAddress }),
    ];

    public static string NetworkAddress { get; } = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
        .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
        .First(a => a.AddressFamily == AddressFamily.InterNetwork).ToString();

    public WorkerHostFixture()
    {
        _ = new UdapResponder(Devices, "0.0.0.0", 17784).RunAsync(_stop.Token);
        foreach (Device device in Devices)
            _ = new SnmpAgent(device).RunAsync(_stop.Token);
        _ = Smtp.RunAsync(_stop.Token);

        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT")))
            Environment.SetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT", "60");
        // Fresh global databases too, so the server's first administrator can be registered.
        new DatabaseManager(WorkerProcess.CLIENT_ID).RemoveGlobalDatabases();
        Assert.Equal(0, WorkerProcess.Run("--install"));
        // A product stored before the start, with a log older than the storage depth, for the retention pass run at start.
        var context = new ApplicationContext { AssociatedClientId = WorkerProcess.CLIENT_ID };
        new OperationalRepository(context).Insert(new Product { Id = "001a2b3c4d05", SerialNumber = "SN-0005" });
        // An alarm on configuration changes of every product (alarm settings are read at start).
        new OperationalRepository(context).Insert(new AlarmSetting { Type = EAlarmType.ConfigurationChange, IsEnabled = true });
        new OperationalRepository(context).Insert(new NotificationSetting { IsNotificationEnabled = true, IsDesktopNotificationEnabled = true, IsEmailNotificationEnabled = true, SmtpEmailTo = "admin@localhost" });
        OldWmlogId = new BigDataRepository(context).Insert(new Wmlog
        {
            ProductId = "001a2b3c4d05", CreationDateTime_Utc = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc), Description = "old", Type = ELogType.Connectivity, Item = ELogItem.Connected, UserName = "test"
        }).Id;
        // A log within the storage depth but older than the current hour, for the archiving pass run at start.
        RecentWmlogId = new BigDataRepository(context).Insert(new Wmlog
        {
            ProductId = "001a2b3c4d05", CreationDateTime_Utc = DateTime.UtcNow.AddHours(-2), Description = "recent", Type = ELogType.Connectivity, Item = ELogItem.Connected, UserName = "test"
        }).Id;

        Worker = new WorkerProcess();
        Http.BaseAddress = new Uri(WorkerProcess.URL);
        if (!Worker.WaitForOutput("Application started", TimeSpan.FromMinutes(2)) || !Worker.WaitForOutput("Le client MQTT est connecté.", TimeSpan.FromSeconds(30)))
            throw new InvalidOperationException("The worker did not start:" + Environment.NewLine + Worker.Output);
    }

    public void Dispose()
    {
        if (_server.IsValueCreated)
            _server.Value.Dispose();
        Worker.Dispose();
        _stop.Cancel();
        Devices.ForEach(device => device.StopAsync().Wait());
        Http.Dispose();
        new DatabaseManager(WorkerProcess.CLIENT_ID).RemoveClientRelatedDatabases();
    }
}
