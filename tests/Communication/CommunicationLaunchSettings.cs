using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using Allanor.WaveManager.Communication.Services.InterServices.LocalInterServices;

namespace Allanor.WaveManager.Tests.Communication;

/// <summary>
/// Adds the settings these tests read through LaunchSettingService (inter-service URL of the test host, SMTP sink on
/// 127.0.0.1) to the LaunchSettings.json next to the test binaries, keeping sections that are already there. It runs
/// when the test assembly loads, before any test reads the settings, which LaunchSettingService loads once.
/// </summary>
internal static class CommunicationLaunchSettings
{
    public static readonly string AssemblyName = Assembly.GetEntryAssembly()?.GetName().Name ?? SignalRInterServiceSignalClient.GENERIC_ASSEMBLY_NAME;

    [ModuleInitializer]
    internal static void Write()
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LaunchSettings.json");
        JsonObject settings = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))!.AsObject() : new JsonObject();
        JsonObject services = settings["LocalInterService"] as JsonObject ?? (JsonObject)(settings["LocalInterService"] = new JsonObject());
        if (services[AssemblyName] is not null && settings["SmtpSettings"] is not null)
            return;
        services[AssemblyName] ??= new JsonObject { ["RemoteUrl"] = "http://127.0.0.1:55781" };
        settings["SmtpSettings"] ??= new JsonObject
        {
            ["MailServer"] = "127.0.0.1", ["MailPort"] = "55782", ["FromEmail"] = "wavemanager@localhost",
            ["SenderName"] = "wavemanager", ["Password"] = "secret", ["SslEnabled"] = "false",
        };
        File.WriteAllText(path, settings.ToJsonString());
    }
}
