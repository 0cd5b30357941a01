/*
 * Gives xUnit tests a running server process. The constructor optionally resets the user databases
 * and copies the server build output to a unique temporary folder. It then rewrites that copy's
 * LaunchSettings.json with a free loopback port and an optional client id, starts it with dotnet,
 * and blocks until api/health answers OK. Tests use Client, LoginAsync and Authorized for plain or
 * bearer-token requests, and Dispose stops the process tree and deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using Allanor.WaveManager.Data.Services.DatabaseManagerServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Tests.Data;

namespace Allanor.WaveManager.Tests.Server;

/// <summary>
/// Starts the built server program (003) on a free loopback port, against fresh user databases of
/// the PostgreSQL cluster of `. .ci/services`. The program reads LaunchSettings.json beside its
/// binaries, so they are copied to a temporary folder whose settings name the port.
/// </summary>
public sealed class ServerHostFixture : IDisposable
{
    /// <summary>
    /// Credentials the tests use to register and log in the first administrator.
    /// </summary>
    public const string ADMIN = "admin@example.com";
    public const string PASSWORD = "Passw0rd!x";

    private readonly Process _process;
    private readonly string _folder;
    public HttpClient Client { get; }

    public ServerHostFixture() : this(null)
    {
    }

    /// <summary>
    /// With a client id, the server reads the databases of that client as they are (those the worker of
    /// WorkerHostFixture fills); none is recreated.
    /// </summary>
    internal ServerHostFixture(string? clientId)
    {
        DatabaseCollection.SetCommandTimeoutIfUnset();
        if (clientId == null)
        {
            // Dropping the global databases before recreating all of them gives each fixture empty
            // user data; with a client id both steps are skipped.
            DatabaseManager databaseManager = new DatabaseManager(LaunchSettingService.GetClientId());
            databaseManager.RemoveGlobalDatabases();
            databaseManager.CreateOrUpdateAllDatabases();
        }

        _folder = Path.Combine(Path.GetTempPath(), "wm-server-" + Guid.NewGuid().ToString("N")[..8]);
        CopyFolder(GetServerOutputFolder(), _folder);
        int port = GetFreePort();
        string settingsPath = Path.Combine(_folder, "LaunchSettings.json");
        JsonNode settings = JsonNode.Parse(File.ReadAllText(settingsPath))!;
        // The null-forgiving chain throws if any level of the Kestrel endpoint path is absent from
        // the copied settings.
        settings["Kestrel"]!["Allanor.WaveManager.Server"]!["Endpoints"]!["Http"]!["Url"] = $"http://127.0.0.1:{port}";
        if (clientId != null)
            settings["ClientId"] = clientId;
        File.WriteAllText(settingsPath, settings.ToJsonString());

        ProcessStartInfo startInfo = new ProcessStartInfo("dotnet", "Allanor.WaveManager.Server.dll")
        {
            WorkingDirectory = _folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        startInfo.Environment["WMAAS_DATABASE_COMMAND_TIMEOUT"] = Environment.GetEnvironmentVariable("WMAAS_DATABASE_COMMAND_TIMEOUT");
        // As the dotnet run profile: the client's files are served from the build's static web assets.
        startInfo.Environment["ASPNETCORE_ENVIRONMENT"] = "Development";
        _process = Process.Start(startInfo)!;
        // With both streams redirected, the empty handlers plus asynchronous reads keep draining
        // the child's output so it never blocks on a full pipe.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/"), Timeout = TimeSpan.FromSeconds(60) };
        // The constructor returns only once the server answers, or throws after the deadline.
        WaitUntilAnswering();
    }

    public async Task<UserLoginResponseDTO> LoginAsync(string userName, string password)
    {
        HttpResponseMessage response = await Client.PostAsJsonAsync("api/user/login", new UserLoginRequestDTO { UserName = userName, Password = password });
        return (await response.Content.ReadFromJsonAsync<UserLoginResponseDTO>())!;
    }

    public HttpRequestMessage Authorized(HttpMethod method, string url, string accessToken, object? body = null)
    {
        HttpRequestMessage request = new HttpRequestMessage(method, url);
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        if (body != null)
            request.Content = JsonContent.Create(body, body.GetType());
        return request;
    }

    private void WaitUntilAnswering()
    {
        DateTime deadline = DateTime.UtcNow.AddSeconds(90);
        // Polls every 500 ms for up to 90 seconds and stops early if the process exits; connection
        // errors while the server starts are swallowed and retried.
        while (DateTime.UtcNow < deadline && !_process.HasExited)
        {
            try
            {
                if (Client.GetAsync("api/health").Result.StatusCode == HttpStatusCode.OK)
                    return;
            }
            catch (Exception)
            {
            }
            Thread.Sleep(500);
        }
        throw new InvalidOperationException("The server program did not start.");
    }

    private static string GetServerOutputFolder()
    {
        // tests/bin/<configuration>/<framework>/ -> 003_.../src/bin/<configuration>/<framework>/
        DirectoryInfo testOutput = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // Four parents up from the framework folder reach the folder holding both the tests and
        // the server project. The configuration and framework names are reused so the matching
        // build is copied.
        DirectoryInfo root = testOutput.Parent!.Parent!.Parent!.Parent!;
        return Path.Combine(root.FullName, "003_AllanorWaveManagerServer", "src", "bin", testOutput.Parent!.Name, testOutput.Name);
    }

    private static void CopyFolder(string source, string destination)
    {
        // Subdirectories are created first by swapping the source prefix in each path, then files
        // are copied with overwrite. The destination is created separately so a source without
        // subdirectories still works.
        foreach (string directory in Directory.GetDirectories(source, "*", SearchOption.AllDirectories))
            Directory.CreateDirectory(directory.Replace(source, destination));
        Directory.CreateDirectory(destination);
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            File.Copy(file, file.Replace(source, destination), true);
    }

    private static int GetFreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The listener is stopped so the server can bind the port it reported.
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        Client.Dispose();
        // Kill(true) also ends child processes. The wait is capped at ten seconds, and a folder
        // still in use is left behind without failing disposal.
        if (!_process.HasExited)
            _process.Kill(true);
        _process.WaitForExit(10000);
        try { Directory.Delete(_folder, true); } catch (Exception) { }
    }
}
