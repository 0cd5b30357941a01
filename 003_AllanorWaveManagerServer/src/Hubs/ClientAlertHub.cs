using Allanor.WaveManager.Server.Services.AuthenticationServices;
using Allanor.WaveManager.Server.Services.SignalRServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace Allanor.WaveManager.Server.Hubs
{
    /// <summary>
    /// Hub the browser clients connect to. Each connection joins the group named after its
    /// associated client id, the group SignalRHandlerService sends client related signals to.
    /// </summary>
    [Authorize]
    public class ClientAlertHub : Hub
    {
        private readonly ISignalRConnectionTracker _signalRConnectionTracker;

        public ClientAlertHub(ISignalRConnectionTracker signalRConnectionTracker)
        {
            _signalRConnectionTracker = signalRConnectionTracker;
        }

        public override async Task OnConnectedAsync()
        {
            _signalRConnectionTracker.HandleConnection();
            string? associatedClientId = Context.User?.FindFirst(JwtService.ASSOCIATED_CLIENT_ID_CLAIM)?.Value;
            if (!string.IsNullOrEmpty(associatedClientId))
                await Groups.AddToGroupAsync(Context.ConnectionId, associatedClientId);
            await base.OnConnectedAsync();
        }

        public override async Task OnDisconnectedAsync(Exception? exception)
        {
            _signalRConnectionTracker.HandleDisconnection();
            await base.OnDisconnectedAsync(exception);
        }
    }
}
