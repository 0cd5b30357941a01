/*
 * Declares a SignalR hub with no methods beyond the base Hub.
 */
using Microsoft.AspNetCore.SignalR;
namespace Allanor.WaveManager.Server.Hubs
{
    public class AlertHub : Hub
    {
        public AlertHub()
        {
        }
    }
}
