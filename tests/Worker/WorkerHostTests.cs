using System.Net.Http.Json;
using System.Text.Json;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Xunit;

namespace Allanor.WaveManager.Tests.Worker;

/// <summary>
/// The worker host started the README way, and one call per controller family that needs no device.
/// </summary>
[Collection(nameof(WorkerHostCollection))]
public class WorkerHostTests(WorkerHostFixture host)
{
    [Fact]
    public void Host_StartsEveryOperationalService()
    {
        string[] startLines = ["LicenseService is started", "MQTTService is started.", "Start CollectService", "Start ActionService", "Start UpdateService",
                               "AlarmService is started.", "NotificationService is started.", "Start BigDataService", "Initialize DiscoveryService", "DeploymentService is started."];
        Assert.True(host.Worker.WaitForOutput("DeploymentService is started.", TimeSpan.FromSeconds(30)), host.Worker.Output);
        Assert.All(startLines, line => Assert.Contains(line, host.Worker.Output));
    }

    [Fact]
    public async Task MqttClientService_ReportsTheBrokerConnection()
    {
        // The client reconnects by itself after a broker disconnection (a second worker on the broker takes over its client id).
        bool isConnected = false;
        for (int attempt = 0; attempt < 30 && !isConnected; attempt++, await Task.Delay(500))
            isConnected = (await host.Http.GetFromJsonAsync<JsonElement>("api/MqttClientService/MqttConnectionState")).GetProperty("isConnected").GetBoolean();
        Assert.True(isConnected);
    }

    [Fact]
    public async Task LicenseService_GivesThisMachineId()
    {
        Assert.Equal(UniqueMachineIdentifier.GetUniqueMachineId(), await host.Http.GetStringAsync("api/LicenseService/GetUniqueMachineId"));
    }

    [Fact]
    public async Task DatabaseService_ResetsTheDatabases()
    {
        var response = await host.Http.PostAsJsonAsync("api/DatabaseService/ResetDatabases", new { IsResetOperationalDataEnabled = true, IsResetBigDataEnabled = true });
        Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("isUpdated").GetBoolean());
    }

    [Fact]
    public async Task LocalFileManagement_GivesBackAnUploadedFile()
    {
        byte[] content = [1, 2, 3, 42];
        var upload = await host.Http.PutAsync("api/LocalFileManagement/upload/WORKERTEST/tests/file.bin", new ByteArrayContent(content));
        upload.EnsureSuccessStatusCode();
        Assert.Equal(content, await host.Http.GetByteArrayAsync("api/LocalFileManagement/download/WORKERTEST/tests/file.bin"));
    }
}
