/*
 * Starts the worker as a separate process through WorkerProcess and checks either its exit codes
 * or its HTTP and SignalR endpoints. The install and uninstall tests each chain two runs, where
 * the second run checks the database state the first one left. The host tests wait for the startup
 * log line before sending requests to WorkerProcess.URL. All tests share one client id, its
 * databases and one port.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices.LocalInterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace Allanor.WaveManager.Tests.Worker;

/// <summary>
/// Parallel runs would start two hosts on the same port and reset each other's databases, so the
/// collection runs one test at a time.
/// </summary>
[CollectionDefinition(nameof(WorkerProgramCollection), DisableParallelization = true)]
public class WorkerProgramCollection
{
}

/// <summary>
/// The command-line modes of the worker: each ends the process with the code the code names (0, or
/// 60 when a database fails the check).
/// </summary>
[Collection(nameof(WorkerProgramCollection))]
public class WorkerProgramTests
{
    [Fact]
    public void Install_CreatesDatabasesThatPassTheConnectionTest()
    {
        // The connection test depends on the databases that this install just created, so the
        // order of the two runs matters.
        Assert.Equal(0, WorkerProcess.Run("--install"));
        Assert.Equal(0, WorkerProcess.Run("--test-connection"));
    }

    [Fact]
    public void Uninstall_RemovesDatabases_SoTheConnectionTestFails()
    {
        Assert.Equal(0, WorkerProcess.Run("--uninstall"));
        Assert.Equal(60, WorkerProcess.Run("--test-connection"));
    }

    /// <summary>
    /// Runs its own host: the reset stops and restarts every operational service and empties the tables.
    /// </summary>
    [Fact]
    public async Task DatabaseService_ResetsTheDatabases()
    {
        using var worker = new WorkerProcess();
        // A request sent before this log line could reach no listener; the collected output
        // becomes the failure message if startup fails.
        Assert.True(worker.WaitForOutput("Application started", TimeSpan.FromMinutes(2)), worker.Output);
        using var http = new HttpClient { BaseAddress = new Uri(WorkerProcess.URL) };

        var response = await http.PostAsJsonAsync("api/DatabaseService/ResetDatabases", new { IsResetOperationalDataEnabled = true, IsResetBigDataEnabled = true });

        Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("isUpdated").GetBoolean());
    }

    [Fact]
    public async Task DatabaseService_ResetsOnlyTheRequestedData()
    {
        using var worker = new WorkerProcess();
        Assert.True(worker.WaitForOutput("Application started", TimeSpan.FromMinutes(2)), worker.Output);
        using var http = new HttpClient { BaseAddress = new Uri(WorkerProcess.URL) };
        var context = new ApplicationContext { AssociatedClientId = WorkerProcess.CLIENT_ID };
        // Rows written with the test client id land in the same databases the worker uses.
        new OperationalRepository(context).Insert(new Product { Id = "001a2b3c4d06", SerialNumber = "SN-0006" });
        long logId = new BigDataRepository(context).Insert(new Wmlog { ProductId = "001a2b3c4d06", CreationDateTime_Utc = DateTime.UtcNow, Description = "reset", UserName = "test" }).Id;
        // The server hears of the reset through the worker's inter-service hub.
        await using var hub = new HubConnectionBuilder().WithUrl(WorkerProcess.URL.TrimEnd('/') + InterServiceAlertHub.INTERSERVICE_ALERT_HUB_ENDPOINT).Build();
        // Only a signal whose id names the database reset completes this task; every other signal
        // is ignored.
        var signal = new TaskCompletionSource<DatabaseResetInterServiceSignal>();
        hub.On<string>(SignalRInterServiceSignalClient.INTERSERVICE_SIGNAL_METHOD_NAME, message =>
        {
            var signalMessage = JsonSerializer.Deserialize<InterServiceSignalMessage>(message)!;
            if (signalMessage.Id == nameof(DatabaseResetInterServiceSignal))
                signal.TrySetResult(JsonSerializer.Deserialize<DatabaseResetInterServiceSignal>(signalMessage.Payload)!);
        });
        // The hub must be connected before the reset request is sent, or the signal could be
        // missed.
        await hub.StartAsync();

        await http.PostAsJsonAsync("api/DatabaseService/ResetDatabases", new { IsResetOperationalDataEnabled = false, IsResetBigDataEnabled = true });

        // Only big data was requested, so the log row goes while the product row stays.
        Assert.False(new BigDataRepository(context).Any<Wmlog>(log => log.Id == logId));
        Assert.True(new OperationalRepository(context).Any<Product>(product => product.Id == "001a2b3c4d06"));
        // If no signal arrives within 30 seconds, WaitAsync throws a TimeoutException and the test
        // fails.
        var reset = await signal.Task.WaitAsync(TimeSpan.FromSeconds(30));
        Assert.True(reset.IsBigDataReset && !reset.IsOperationalDataReset);
    }
}
