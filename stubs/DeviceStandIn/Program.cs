// Device stand-in: plays the access points of devices.json (or the file given as first argument) until stopped.
using DeviceStandIn;

// Starts one UDAP responder and one SNMP agent per device, associates devices that have a
// ClientId, and waits until any of these tasks ends.
var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "devices.json");
var settings = StandInSettings.Load(path);
using var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Cancel();

var devices = settings.Devices.Select(s => new Device(s)).ToList();
var tasks = new List<Task> { new UdapResponder(devices, settings.UdapListenAddress, settings.UdapPort).RunAsync(stop.Token) };
foreach (var device in devices)
{
    tasks.Add(new SnmpAgent(device).RunAsync(stop.Token));
    if (device.Settings.ClientId != null)
        device.Associate(device.Settings.ClientId, device.Settings.BrokerHost ?? "127.0.0.1", device.Settings.BrokerPort);
    Console.WriteLine($"Device {device.Settings.ProductId} ({device.Settings.MACAddress}) SNMP on {device.Settings.IPAddress}:{device.Settings.SnmpPort}");
}
Console.WriteLine($"UDAP on {settings.UdapListenAddress}:{settings.UdapPort}");
try
{
    await Task.WhenAny(tasks);
    foreach (var task in tasks.Where(t => t.IsFaulted))
        Console.WriteLine(task.Exception?.InnerException?.Message);
}
catch (OperationCanceledException)
{
}
