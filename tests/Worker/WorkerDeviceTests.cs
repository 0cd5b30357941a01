using System.Net.Http.Json;
using System.Text.Json;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.Enums;
using Xunit;

namespace Allanor.WaveManager.Tests.Worker;

/// <summary>
/// Device jobs of the worker against the access points of the device stand-in. No licence can be had
/// here, so the jobs a licence gates end in the worker's refusal.
/// </summary>
[Collection(nameof(WorkerHostCollection))]
public class WorkerDeviceTests(WorkerHostFixture host)
{
    private async Task<JsonElement> PostAsync(string uri, object body)
    {
        var response = await host.Http.PostAsJsonAsync(uri, body);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    private async Task<JsonElement> DiscoverAsync() => await PostAsync("api/DiscoveryService/GetDiscoveredProducts", new { DiscoveryMode = 0 });

    [Fact]
    public async Task LocalDiscovery_FindsTheStandInProducts()
    {
        var ids = (await DiscoverAsync()).EnumerateArray().Select(p => p.GetProperty("id").GetString()).ToList();
        Assert.Contains("001a2b3c4d01", ids);
        Assert.Contains("001a2b3c4d02", ids);
    }

    [Fact]
    public async Task RangeDiscovery_FindsTheStandInProductBySnmp()
    {
        string address = WorkerHostFixture.NetworkAddress;
        JsonElement products = await PostAsync("api/DiscoveryService/GetDiscoveredProducts", new { DiscoveryMode = 1, StartIPAddress = address, EndIPAddress = address });

        Assert.Equal("SN-0003", Assert.Single(products.EnumerateArray()).GetProperty("serialNumber").GetString());
    }

    [Fact]
    public async Task AssociatedProduct_WithoutLicence_IsNotValidated_ButRemoved()
    {
        string address = WorkerHostFixture.NetworkAddress;
        JsonElement products = await PostAsync("api/DiscoveryService/GetDiscoveredProducts", new { DiscoveryMode = 1, StartIPAddress = address, EndIPAddress = address });
        await PostAsync("api/CollectService/AssociateDiscoveredProducts", new { DiscoveredProducts = products });

        JsonElement validation = await PostAsync("api/CollectService/ValidateMultipleCacheProducts", new { ItemIds = new[] { "001a2b3c4d03" } });
        JsonElement removal = await PostAsync("api/CollectService/RemoveMultipleCacheProducts", new { ItemIds = new[] { "001a2b3c4d03" } });

        Assert.Equal("Product not licensed", validation.GetProperty("responses")[0].GetProperty("errorMessage").GetString());
        Assert.True(removal.GetProperty("responses")[0].GetProperty("isUpdated").GetBoolean());
    }

    [Fact]
    public async Task Association_ConnectsTheProductToTheBroker()
    {
        JsonElement product = (await DiscoverAsync()).EnumerateArray().First(p => p.GetProperty("id").GetString() == "001a2b3c4d01");
        JsonElement result = await PostAsync("api/CollectService/AssociateDiscoveredProducts", new { DiscoveredProducts = new[] { product } });

        Assert.Equal(1, result.GetProperty("responses")[0].GetProperty("associationStatus").GetInt32());
        Assert.NotNull(host.Devices[0].Settings.ClientId);
    }

    [Fact]
    public async Task Action_ForAProductWithoutLicence_IsRefused()
    {
        JsonElement result = await PostAsync("api/ActionService/RunPingTest", new { SourceProductId = "001a2b3c4d01", TargetIPAddress = "127.0.0.1" });

        Assert.Equal(0, result.GetProperty("state").GetInt32());
        Assert.Contains("not reachable", result.GetProperty("errorMessage").GetString());
    }

    [Fact]
    public async Task Update_ForAProductWithoutLicence_IsRefused()
    {
        JsonElement product = (await DiscoverAsync()).EnumerateArray().First(p => p.GetProperty("id").GetString() == "001a2b3c4d01");
        await PostAsync("api/CollectService/AssociateDiscoveredProducts", new { DiscoveredProducts = new[] { product } });
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT")))
            Environment.SetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT", "60");
        var repository = new OperationalRepository(new ApplicationContext { AssociatedClientId = WorkerProcess.CLIENT_ID });
        SystemUpdate update = repository.Insert(new SystemUpdate
        {
            UpdateType = EUpdateType.SystemUpdate, ProductId = "001a2b3c4d01", UserName = "test", PredictedDateTime_Utc = DateTime.UtcNow,
            NextAttemptExecutionDateTime_Utc = DateTime.UtcNow, Data = new SystemUpdateData { Hostname = "ap-1" }
        });

        // The update service takes stored updates on its next pass (every 10 s).
        Update stored = null;
        for (int attempt = 0; attempt < 60 && stored?.Status != EUpdateStatus.InError; attempt++, await Task.Delay(500))
            stored = new OperationalRepository(new ApplicationContext { AssociatedClientId = WorkerProcess.CLIENT_ID }).GetById<SystemUpdate>(update.Id);
        Assert.Equal(EUpdateStatus.InError, stored.Status);
        Assert.Equal("Product non licensed", stored.StatusDetails);
    }

    [Fact]
    public async Task Retention_DeletesOldRecordsOfAProductWithoutLicence()
    {
        var repository = new BigDataRepository(new ApplicationContext { AssociatedClientId = WorkerProcess.CLIENT_ID });
        bool isStored = true;
        for (int attempt = 0; attempt < 60 && isStored; attempt++, await Task.Delay(500))
            isStored = repository.Any<Wmlog>(log => log.Id == host.OldWmlogId);
        Assert.False(isStored);
    }

    [Fact]
    public async Task IPAddressUpdate_ReachesTheStandIn()
    {
        JsonElement result = await PostAsync("api/UpdateService/IPAddress", new
        {
            RequestItems = new[] { new { Id = "001a2b3c4d02", Code = 12, IPAddress = "127.0.0.4", ListeningInterfaceIPAddress = "127.0.0.1", ListeningInterfaceName = "lo", MACAddress = "00:1A:2B:3C:4D:02" } },
            GateWay = "127.0.0.1", IsDhcpEnabled = false, Mask = "255.0.0.0"
        });

        Assert.True(result.GetProperty("createOperationResponses")[0].GetProperty("isCreated").GetBoolean());
        Assert.Equal("127.0.0.4", host.Devices[1].Settings.IPAddress);
    }
}
