using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

namespace Allanor.WaveManager.Tests.Worker;

/// <summary>
/// Runs the built worker program (Program.Main) in its own process with the hosts of `. .ci/services`.
/// </summary>
public sealed class WorkerProcess : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();

    /// <summary>Client id of the test runs: their databases are named after it.</summary>
    public const string CLIENT_ID = "WORKERTEST";

    public const string URL = "http://127.0.0.1:5199/";

    private static readonly Lazy<string> _workerDirectory = new(PrepareWorkerDirectory);

    public static string WorkerDirectory => _workerDirectory.Value;

    /// <summary>
    /// Links the built worker (tests run from tests/bin/Configuration/tfm/, the worker builds into its own bin with
    /// the same names) into a folder of its own whose LaunchSettings.json names the test client id and URL, so the
    /// runs leave the databases and port of a worker started by hand alone.
    /// </summary>
    private static string PrepareWorkerDirectory()
    {
        var testDirectory = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string framework = testDirectory.Name, configuration = testDirectory.Parent!.Name;
        var root = testDirectory;
        while (!File.Exists(Path.Combine(root.FullName, "WaveManager.sln")))
            root = root.Parent!;
        string buildDirectory = Path.Combine(root.FullName, "002_AllanorWaveManagerWorkerService", "src", "bin", configuration, framework);

        string directory = Path.Combine(Path.GetTempPath(), "wm-worker-tests");
        if (Directory.Exists(directory))
            Directory.Delete(directory, true);
        Directory.CreateDirectory(directory);
        foreach (string entry in Directory.EnumerateFileSystemEntries(buildDirectory).Where(e => Path.GetFileName(e) != "LaunchSettings.json"))
        {
            string link = Path.Combine(directory, Path.GetFileName(entry));
            // The host resolves links of the program itself, so it and its json files are copied.
            if (Directory.Exists(entry))
                Directory.CreateSymbolicLink(link, entry);
            else if (Path.GetFileName(entry).StartsWith("Allanor.WaveManager.WorkerService."))
                File.Copy(entry, link);
            else
                File.CreateSymbolicLink(link, entry);
        }
        JsonObject settings = JsonNode.Parse(File.ReadAllText(Path.Combine(buildDirectory, "LaunchSettings.json")))!.AsObject();
        settings["ClientId"] = CLIENT_ID;
        settings["Kestrel"]!["Allanor.WaveManager.WorkerService"]!["Endpoints"]!["Http"]!["Url"] = URL.TrimEnd('/');
        File.WriteAllText(Path.Combine(directory, "LaunchSettings.json"), settings.ToJsonString());
        return directory;
    }

    public WorkerProcess(params string[] args)
    {
        var startInfo = new ProcessStartInfo("dotnet") { WorkingDirectory = WorkerDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        startInfo.ArgumentList.Add(Path.Combine(WorkerDirectory, "Allanor.WaveManager.WorkerService.dll"));
        foreach (string arg in args)
            startInfo.ArgumentList.Add(arg);
        // The connection strings are filled only when every WMAAS_DATABASE_* variable is set.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT")))
            startInfo.Environment["WMAAS_DATABASE_COMMAND_TIMEOUT"] = "60";
        startInfo.Environment["WMAAS_UDAP_DESTINATION_ADDRESS"] = "127.0.0.1";
        startInfo.Environment["Logging__LogLevel__Allanor"] = "Debug";
        _process = new Process { StartInfo = startInfo };
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.Start();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public string Output { get { lock (_output) return _output.ToString(); } }

    /// <summary>Runs the program with the given arguments to its end and returns its exit code.</summary>
    public static int Run(params string[] args)
    {
        using var worker = new WorkerProcess(args);
        Assert.True(worker._process.WaitForExit(TimeSpan.FromMinutes(3)), worker.Output);
        return worker._process.ExitCode;
    }

    public bool WaitForOutput(string text, TimeSpan timeout)
    {
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < timeout && !_process.HasExited)
        {
            if (Output.Contains(text))
                return true;
            Thread.Sleep(200);
        }
        return Output.Contains(text);
    }

    public void Dispose()
    {
        if (!_process.HasExited)
        {
            _process.Kill(entireProcessTree: true);
            _process.WaitForExit();
        }
        _process.Dispose();
    }
}
