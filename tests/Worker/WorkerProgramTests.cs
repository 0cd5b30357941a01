using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace Allanor.WaveManager.Tests.Worker;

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
        Assert.True(worker.WaitForOutput("Application started", TimeSpan.FromMinutes(2)), worker.Output);
        using var http = new HttpClient { BaseAddress = new Uri(WorkerProcess.URL) };

        var response = await http.PostAsJsonAsync("api/DatabaseService/ResetDatabases", new { IsResetOperationalDataEnabled = true, IsResetBigDataEnabled = true });

        Assert.True((await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("isUpdated").GetBoolean());
    }
}
