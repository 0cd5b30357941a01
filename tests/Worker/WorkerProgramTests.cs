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
        Assert.Equal(0, WorkerProcess.Run("--install"));
    }
}
