/*
 * Tests two communication parts in one process. The theory hosts InterServiceAlertHub in a local
 * web app at the URL the launch settings give for this assembly. It connects a receiving
 * SignalRInterServiceSignalClient, then sends through a second client sharing the same hub
 * context. It checks that the payload and client id reach the receiver's handler, for both values
 * of the sender's _isGeneric field. The fact checks that LocalFileManagementInterface lets a
 * failed write surface as an IOException.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.ClientManagerServices.LocalClientServices;
using Allanor.WaveManager.Communication.Services.InterServices.LocalInterServices;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Reflection;
using Xunit;

namespace Allanor.WaveManager.Tests.Communication;

public class InterServiceSignalTests
{
    /// <summary>Connects at once instead of waiting for the client's 15 s retry timer.</summary>
    private sealed class ConnectingSignalClient(IHubContext<InterServiceAlertHub> hubContext)
        : SignalRInterServiceSignalClient(NullLogger<SignalRInterServiceSignalClient>.Instance, hubContext)
    {
        /// <summary>
        /// Exposes the protected connect step so the test can await the connection before anything
        /// is sent.
        /// </summary>
        public Task ConnectAsync() => TryToConnectAsync();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task SignalSentThroughTheHubReachesTheOtherClientsHandler(bool isGenericSender)
    {
        // Read from the LaunchSettings.json that CommunicationLaunchSettings writes when the
        // assembly loads, before this first read.
        string url = LaunchSettingService.GetInterServiceRemoteEndpointUrl(CommunicationLaunchSettings.AssemblyName);
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        // A one-second shutdown timeout keeps StopAsync and disposal from waiting long on
        // connections still open.
        builder.WebHost.UseShutdownTimeout(TimeSpan.FromSeconds(1));
        builder.Logging.ClearProviders();
        builder.Services.AddSignalR();
        await using var app = builder.Build();
        app.MapHub<InterServiceAlertHub>(InterServiceAlertHub.INTERSERVICE_ALERT_HUB_ENDPOINT);
        await app.StartAsync();
        var hubContext = app.Services.GetRequiredService<IHubContext<InterServiceAlertHub>>();

        var receiver = new ConnectingSignalClient(hubContext);
        var received = new TaskCompletionSource<(string Payload, string ClientId)>();
        // The handler is registered before connecting so no signal can arrive unhandled;
        // TrySetResult lets a second delivery pass without throwing.
        receiver.RegisterSignalHandler<DatabaseResetInterServiceSignal>((payload, clientId) => received.TrySetResult((payload, clientId)));
        await receiver.ConnectAsync();

        var sender = new SignalRInterServiceSignalClient(NullLogger<SignalRInterServiceSignalClient>.Instance, hubContext);
        // Sends as the server process does, whose entry assembly is the generic one, or as another process.
        typeof(SignalRInterServiceSignalClient).GetField("_isGeneric", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(sender, isGenericSender);
        sender.SendToAll(new InterServiceSignalMessage { Id = nameof(DatabaseResetInterServiceSignal), Payload = "{\"IsBigDataReset\":true}", AssociatedClientId = "client-1" });

        // WaitAsync bounds the wait to ten seconds, so a lost signal fails with a TimeoutException
        // instead of hanging the run.
        var (payload, clientId) = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("{\"IsBigDataReset\":true}", payload);
        Assert.Equal("client-1", clientId);
        await app.StopAsync();
    }

    [Fact]
    public async Task FailedFileUploadIsNotReportedAsStored()
    {
        var files = new LocalFileManagementInterface(NullLogger<LocalFileManagementInterface>.Instance,
            new LocalClientManagerInterface(NullLogger<LocalClientManagerInterface>.Instance, null!, null!, null!, null!));
        string folder = $"tests/{Guid.NewGuid():N}";
        // The first upload creates the folder, with file.bin inside it.
        await files.UploadFileAsync(new MemoryStream([1]), folder + "/file.bin");

        // The key names the folder of the first file, so the file cannot be written.
        await Assert.ThrowsAsync<IOException>(() => files.UploadFileAsync(new MemoryStream([2]), folder));
    }
}
